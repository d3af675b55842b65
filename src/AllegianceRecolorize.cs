/*
 * Recolours the renderer's own material to the enemy or friendly colour, depending on whether the
 * ship is a local enemy.
 */
using UnityEngine;

[AddComponentMenu("Ship/Allegiance Recolorize")]
[RequireComponent(typeof(Renderer))]
public class AllegianceRecolorize : ShipPartComponent
{
    public Color FriendlyColor = Color.green;
    public Color EnemyColor = Color.red;

    public void UpdateAllegianceColor()
    {
        renderer.material.color = Ship.IsLocalEnemy ? EnemyColor : FriendlyColor;
    }
}
