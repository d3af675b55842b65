/*
 * Base for behaviours attached to a ship part, with an optional overlay hook.
 */
using UnityEngine;

public abstract class ShipPartComponent : ShipComponent {

    public ShipPart Part;

    public virtual void DrawSelectionOverlay() {}
}
