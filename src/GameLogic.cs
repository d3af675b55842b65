using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling;
using UnityEngine;

/// <summary>
/// Game logic and setup.
/// </summary>
[AddComponentMenu("Game/Game Logic")]
public partial class GameLogic : OrderedBehavior
{
	public static string LoadShipAtFilepath = null;
	public static bool IsTestMode = false;

	/// <summary>
	/// The local ship.
	/// </summary>
	public ShipManager PlayerShip;

	/// <summary>
	/// The black hole.
	/// </summary>
	public BlackHole BlackHole;

	public float TimeUntilBlackHole = 180f;

	public float TimeUntilAsteroids = 300f;

	/// <summary>
	/// The parent gameobject of all asteroids.
	/// </summary>
	public GameObject Asteroids;

	/// <summary>
	/// The local player's allegiance.
	/// </summary>
	[NonSerialized]
	public int LocalAllegiance = 0;

	[NonSerialized]
	public int ShotsFired = 0;

	[NonSerialized]
	public float StartTime = 0f;

	[NonSerialized]
	public bool AutoFire = false;

	[NonSerialized]
	public int PathfindsThisFrame = 0;

	/// <summary>
	/// Only one <see cref="GameLogic"/> can be running throughout <see cref="Application"/>'s lifetime.
	/// </summary>
	public static GameLogic Current { get; private set; }

	public float TimeRemainingUntilBlackHole { get { return TimeUntilBlackHole - (Time.time - StartTime); } }
	public float TimeRemainingUntilAsteroids { get { return TimeUntilAsteroids - (Time.time - StartTime); } }

	public override void OnEnable()
	{
		base.OnEnable();

		if (Current == null)
		{
			Current = this;
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();

		if (Current == this)
		{
			Current = null;
		}
	}

	/// <summary>
	/// Starts the server.
	/// </summary>
	public void StartNetwork()
	{
		if (!Network.isClient && !Network.isServer)
		{
			Network.InitializeServer(0, Constants.Global.ServerPort, false);
		}

		Network.maxConnections = 0;
	}

	public void Start0()
	{
		this.StartTime = Time.time;
		this.ShotsFired = 0;

		if (NetworkPlayerSettings.Local != null)
		{
			this.LocalAllegiance = NetworkPlayerSettings.Local.Allegiance;
		}
	}

	public void Update0()
	{
		this.PathfindsThisFrame = 0;

		if (this.BlackHole != null)
		{
			if ((Time.time - this.StartTime) > this.TimeUntilBlackHole)
			{
				if (!this.BlackHole.gameObject.active)
				{
					networkView.RPC("ActivateBlackHoleRPC", RPCMode.All);
				}
			}
		}

		if (this.Asteroids != null)
		{
			if ((Time.time - this.StartTime) > this.TimeUntilAsteroids)
			{
				if (!this.Asteroids.active)
				{
					networkView.RPC("ActivateAsteroidsRPC", RPCMode.All);
				}
			}
		}
	}

	private bool _spawned = false;
	public void SpawnShip()
	{
		if (Network.isServer && !_spawned)
		{
			int playerNumber = 0;

			// Spawn local ship
			if (NetworkPlayerSettings.Local == null || !NetworkPlayerSettings.Local.IsObserver)
			{
				this.SpawnShipRPC(playerNumber++);
			}

			// Spawn RPC's
			foreach (NetworkPlayer player in Network.connections)
			{
				var settings = NetworkPlayerSettings.GetForPlayer(player);
				if (settings == null || !settings.IsObserver)
				{
					networkView.RPC("SpawnShipRPC", player, playerNumber++);
				}
			}

			_spawned = true;
		}
	}

	public void OnPlayerDisconnected(NetworkPlayer player)
	{
		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
	}

	public void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		SceneLoader.LoadHostDisconnectedError();
	}

	public void OnDestroy()
	{
		Network.Disconnect();
	}

	/// <summary>
	/// Loads the ship at filepath and creates it on the remote client.
	/// </summary>
	public ShipManager LoadLocalShipFromFile(string filepath, Vector3 pos, int allegiance)
	{
		AbsolutePath path = new AbsolutePath(filepath);

		ShipManager ship = (ShipManager)Instantiate(Constants.Global.EmptyShipPrefab);
		ship.Allegiance = allegiance;
		ship.LoadFromFile(path);
		pos.z = ship.transform.position.z;
		ship.transform.position = pos;

		// Allocate the IDs the same way the host client would when
		//  creating the ship part objects.
		NetworkViewID[] viewIDs = AllocateNetworkViewIDs(ship.gameObject);
		SetNetworkViewIDs(ship.gameObject, viewIDs);

		// Hard code in some fixes
		ship.UpdateAllegianceColors();

		// People standing on a part when the ship starts take its order.
		foreach (Person person in ship.People)
		{
			person.StartPerson();
		}

		// Send ship to clients
		if (Network.connections.Length > 0)
		{
			using (StreamReader file = new StreamReader(path))
			{
				char[] buf = new char[2048];
				int read;
				while ((read = file.Read(buf, 0, buf.Length)) > 0)
				{
					string shipStr = new string(buf, 0, read);
					networkView.RPC("ShipStringPacketRPC", RPCMode.Others, shipStr);
				}
			}

			foreach (NetworkViewID id in viewIDs)
			{
				networkView.RPC("ShipNvidRPC", RPCMode.Others, id);
			}

			networkView.RPC("FinishedShipPacketsRPC",
				RPCMode.Others,
				pos,
				allegiance);
		}

		return ship;
	}

	/// <summary>
	/// Loads local ship, finds the spawn point, loads the file into the spawn point, sends it, and returns it.
	/// </summary>
	/// <returns>The local ship.</returns>
	/// <param name="filepath">Filepath to .ship</param>
	/// <param name="playerNumber">Which player to spawn at. Locates the appropriate SpawnPoint.</param>
	/// <param name="allegiance">Allegiance, usually based on which player number. Not strictly based on playerNumber - allegiance could be 1 for all players if sorted into teams.</param>
	public ShipManager SpawnLocalShip(string filepath, int playerNumber, int allegiance)
	{
		Vector3 pos;
		SpawnPoint spawn = SpawnPoint.GetSpawnPoint(playerNumber);
		if (spawn != null)
		{
			pos = spawn.transform.position;
		}
		else
		{
			pos = Vector3.zero;
		}

		return this.LoadLocalShipFromFile(filepath, pos, allegiance);
	}

	/// <summary>
	/// Sorts and allocates NetworkViewIDs to all NetworkViews belonging to a Ship.
	/// </summary>
	private static void SetNetworkViewIDs(GameObject go, NetworkViewID[] ids)
	{
		// Sort view IDs so the client and the server both allocate them in the same order.
		NetworkView[] views = go.GetComponentsInChildren<NetworkView>();
		Array.Sort(views, (view1, view2) => view1.GetInstanceID().CompareTo(view2.GetInstanceID()));

		// Allocate NetworkViewID to NetworkView.
		for (int i = 0; i < views.Length; ++i)
		{
			views[i].viewID = ids[i];
		}
	}

	//
	// RPCs
	//

	/// <summary>
	/// Spawns a ship based on the static value in GameLogic.LoadShipAtFilepath.
	/// </summary>
	[RPC]
	private void SpawnShipRPC(int playerNumber)
	{
		if (LoadShipAtFilepath != null)
		{
			if (this.PlayerShip != null)
				Destroy(this.PlayerShip.gameObject);

			// Load and spawn the ship.
			this.PlayerShip = this.SpawnLocalShip(LoadShipAtFilepath, playerNumber, this.LocalAllegiance);
			LoadShipAtFilepath = null;

			// Move the camera to where the player is so that when the game starts, they don't
			//  start at the origin point and flash to the spawn point.
			Vector3 pos = this.PlayerShip.transform.position;
			pos.z = Camera.main.transform.position.z;
			Camera.main.transform.position = pos;
		}
	}

	private readonly Dictionary<NetworkPlayer, StringBuilder> _shipStrings = new Dictionary<NetworkPlayer, StringBuilder>();

	[RPC]
	private void ShipStringPacketRPC(string str, NetworkMessageInfo info)
	{
		if (_shipStrings.ContainsKey(info.sender))
		{
			_shipStrings[info.sender].Append(str);
		}
		else
		{
			_shipStrings.Add(info.sender, new StringBuilder(str));
		}
	}

	private readonly Dictionary<NetworkPlayer, List<NetworkViewID>> _shipNVIDs = new Dictionary<NetworkPlayer, List<NetworkViewID>>();

	[RPC]
	private void ShipNvidRPC(NetworkViewID id, NetworkMessageInfo info)
	{
		if (_shipNVIDs.ContainsKey(info.sender))
		{
			_shipNVIDs[info.sender].Add(id);
		}
		else
		{
			_shipNVIDs.Add(info.sender, new List<NetworkViewID> { id });
		}
	}

	[RPC]
	private void FinishedShipPacketsRPC(Vector3 pos, int allegiance, NetworkMessageInfo info)
	{
		string shipStr = _shipStrings[info.sender].ToString();
		NetworkViewID[] viewIDs = _shipNVIDs[info.sender].ToArray();

		_shipStrings.Remove(info.sender);
		_shipNVIDs.Remove(info.sender);

		ShipManager ship = (ShipManager)Instantiate(Constants.Global.EmptyShipPrefab);
		ship.Allegiance = allegiance;
		ship.LoadFromString(shipStr);
		pos.z = ship.transform.position.z;
		ship.transform.position = pos;
		SetNetworkViewIDs(ship.gameObject, viewIDs);

		ship.UpdateAllegianceColors();
		foreach (var part in ship.Parts)
		{
			part.UpdateMaterial();
		}
	}

	[RPC]
	private void ActivateBlackHoleRPC()
	{
		this.BlackHole.gameObject.SetActiveRecursively(true);
	}

	[RPC]
	private void ActivateAsteroidsRPC()
	{
		this.Asteroids.SetActiveRecursively(true);
	}
}
