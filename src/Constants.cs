using UnityEngine;

/// <summary>
/// Scene-wide settings and prefabs, reached through <see cref="Global"/>.
/// </summary>
[AddComponentMenu("Game/Constants")]
public class Constants : MonoBehaviour
{
	/// <summary>
	/// Every part prefab a ship file can name, found by prefab name.
	/// </summary>
	public ShipPart[] Parts;

	/// <summary>
	/// The ship that ships are built from or loaded into.
	/// </summary>
	public ShipManager EmptyShipPrefab;

	/// <summary>
	/// The person spawned on parts.
	/// </summary>
	public Person PersonPrefab;

	public int ServerPort = 25000;

	/// <summary>
	/// Cost of one person in the builder.
	/// </summary>
	public int PersonCost = 1;

	/// <summary>
	/// Most cockpits a ship may have.
	/// </summary>
	public int LimitBridges = 1;

	/// <summary>
	/// Most thrusters a ship may have.
	/// </summary>
	public int LimitThrusters = 10;

	/// <summary>
	/// Traffic one person's path adds, spread over the path's cells.
	/// </summary>
	public float TrafficIncreasePerPerson = 1f;

	/// <summary>
	/// Hit points lost per unit of the ship's share of a collision impulse.
	/// </summary>
	public float CollisionOperationalDamageFactor = 1f;

	/// <summary>
	/// Structure points lost per unit of the ship's share of a collision impulse.
	/// </summary>
	public float CollisionStructuralDamageFactor = 0.5f;

	/// <summary>
	/// The constants of the current scene; the first enabled one.
	/// </summary>
	public static Constants Global { get; private set; }

	public void OnEnable()
	{
		if (Global == null)
			Global = this;
	}

	public void OnDisable()
	{
		if (Global == this)
			Global = null;
	}

	/// <summary>
	/// Most parts of a type a ship may have; zero or less means no limit.
	/// </summary>
	public int GetPartLimit(PartLimitType type)
	{
		switch (type)
		{
			case PartLimitType.Bridge: return LimitBridges;
			case PartLimitType.Thruster: return LimitThrusters;
			default: return 0;
		}
	}

	public int GetCollisionOperationalDamage(float shipMass, float otherMass, Vector3 impactForceSum)
	{
		return Mathf.RoundToInt(GetCollisionShare(shipMass, otherMass, impactForceSum) * CollisionOperationalDamageFactor);
	}

	public int GetCollisionStructuralDamage(float shipMass, float otherMass, Vector3 impactForceSum)
	{
		return Mathf.RoundToInt(GetCollisionShare(shipMass, otherMass, impactForceSum) * CollisionStructuralDamageFactor);
	}

	/// <summary>
	/// The ship's share of the impulse: both bodies take the same impulse, and the lighter one is
	/// jolted more, so it takes the other's fraction of the total mass. For example, an impulse of
	/// 30 between masses 1 and 2 gives the lighter body 20 and the heavier 10.
	/// </summary>
	private static float GetCollisionShare(float shipMass, float otherMass, Vector3 impactForceSum)
	{
		return impactForceSum.magnitude * otherMass / (shipMass + otherMass);
	}
}
