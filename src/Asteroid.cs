using UnityEngine;

/// <summary>
/// An asteroid: a body on layer 12 that ships collide with; <see cref="GameUI"/> spawns them in test mode.
/// </summary>
[AddComponentMenu("Game/Asteroid")]
[RequireComponent(typeof(NetworkView))]
public class Asteroid : MonoBehaviour
{
}
