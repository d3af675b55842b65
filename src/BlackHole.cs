using UnityEngine;

/// <summary>
/// The black hole; the scene holds it inactive until <see cref="GameLogic"/> activates it.
/// </summary>
[AddComponentMenu("Game/Black Hole")]
public class BlackHole : MonoBehaviour
{
}
