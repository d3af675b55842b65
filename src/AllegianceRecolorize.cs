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
        var newColor = Ship.IsLocalEnemy ? EnemyColor : FriendlyColor;
        renderer.material.color = newColor;
    }
}
