/*
 * Registers the first enabled bridge as its ship's bridge, and on disable unregisters it only if
 * it is still the registered one.
 */
using UnityEngine;

[AddComponentMenu("Ship/Bridge")]
[RequireComponent(typeof(ShipPart))]
public class Bridge : ShipComponent
{
    public void OnEnable1()
    {
        if (Ship.Bridge == null)
        {
            Ship.Bridge = this;
        }
    }
    public override void OnDisable()
    {
        base.OnDisable();
        if (Ship.Bridge == this)
        {
            Ship.Bridge = null;
        }
    }
}
