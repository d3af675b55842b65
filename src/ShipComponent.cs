using UnityEngine;

/// <summary>
/// Represents an order-sensitive behavior associated with a ship.
/// </summary> 
public abstract class ShipComponent : OrderedBehavior
{
	/// <summary>
	/// Set at runtime, never serialized.
	/// </summary>
	[System.NonSerialized]
	public ShipManager Ship;
}
