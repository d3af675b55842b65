using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player's game settings, kept on every peer.
/// </summary>
[AddComponentMenu("Network/Network Player Settings")]
public class NetworkPlayerSettings : MonoBehaviour
{
	/// <summary>
	/// The player these settings belong to.
	/// </summary>
	public NetworkPlayer Player;

	public int Allegiance;

	/// <summary>
	/// An observer gets no ship.
	/// </summary>
	public bool IsObserver;

	private static readonly List<NetworkPlayerSettings> _all = new List<NetworkPlayerSettings>();

	/// <summary>
	/// The local player's settings, or null when there are none.
	/// </summary>
	public static NetworkPlayerSettings Local { get { return GetForPlayer(Network.player); } }

	public void OnEnable()
	{
		_all.Add(this);
	}

	public void OnDisable()
	{
		_all.Remove(this);
	}

	/// <summary>
	/// The settings of a player, or null when there are none.
	/// </summary>
	public static NetworkPlayerSettings GetForPlayer(NetworkPlayer player)
	{
		foreach (var settings in _all)
		{
			if (settings.Player == player)
				return settings;
		}
		return null;
	}
}
