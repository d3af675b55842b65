using UnityEngine;

/// <summary>
/// Game start and the per-frame updates of every ship's input and people.
/// </summary>
public partial class GameLogic
{
	/// <summary>
	/// Starts the server and spawns the ships, after <see cref="Start0"/> has read the local allegiance.
	/// </summary>
	public void Start1()
	{
		this.StartNetwork();
		this.SpawnShip();
	}

	/// <summary>
	/// Runs after <see cref="Update0"/> has reset the pathfinding count.
	/// </summary>
	public void Update1()
	{
		foreach (ShipManager ship in ShipManager.AllShips)
		{
			if (ship.PlayerInput != null)
			{
				ship.PlayerInput.UpdatePlayerInput();
			}
			if (ship.People != null)
			{
				ship.People.UpdatePeople();
			}
		}
	}

	public void LateUpdate1()
	{
		foreach (ShipManager ship in ShipManager.AllShips)
		{
			if (ship.People != null)
			{
				ship.People.LateUpdatePeople();
			}
		}
	}

	/// <summary>
	/// Allocates one new view ID per <see cref="NetworkView"/> in the ship, in the order
	/// <see cref="SetNetworkViewIDs"/> hands them out.
	/// </summary>
	private static NetworkViewID[] AllocateNetworkViewIDs(GameObject go)
	{
		NetworkView[] views = go.GetComponentsInChildren<NetworkView>();
		NetworkViewID[] ids = new NetworkViewID[views.Length];
		for (int i = 0; i < ids.Length; ++i)
		{
			ids[i] = Network.AllocateViewID();
		}
		return ids;
	}
}
