using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Retrieves spawn points during game setup.
/// </summary>
[AddComponentMenu("Game/Spawn Point")]
public class SpawnPoint : OrderedBehavior
{
	public int PlayerNumber;

	#region Statics

	/// <summary>
	/// Spawn points keyed by their player number.
	/// </summary>
	private static readonly Dictionary<int, SpawnPoint> _spawnPoints = new Dictionary<int, SpawnPoint>();

	/// <summary>
	/// Adds this SpawnPoint to a dictionary based on its player number.
	/// </summary>
	public void OnEnable0()
	{
		if (!_spawnPoints.ContainsKey(this.PlayerNumber)
			|| _spawnPoints[this.PlayerNumber] == null)
		{
			_spawnPoints[this.PlayerNumber] = this;
		}
	}
	
	public override void OnDisable()
	{
		if (_spawnPoints.ContainsKey(this.PlayerNumber)
			&& _spawnPoints[this.PlayerNumber] == this)
		{
			_spawnPoints.Remove(this.PlayerNumber);
		}

		base.OnDisable();
	}

    public void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "spawn" + PlayerNumber + ".png");
    }

	/// <summary>
	/// Get the spawn point by its player number.
	/// </summary>
	public static SpawnPoint GetSpawnPoint(int playerNumber)
	{
		if (_spawnPoints.ContainsKey(playerNumber))
		{
			return _spawnPoints[playerNumber];
		}
		else
		{
			return null;
		}
	}

	#endregion
}
