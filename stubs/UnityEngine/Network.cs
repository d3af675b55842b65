// A stand-in for the Unity engine: networking with a single peer, so RPCs reach only this process.
using System;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Who an RPC is sent to.</summary>
	public enum RPCMode
	{
		Others = 1,
		All = 2,
	}

	/// <summary>The result of starting a server or connecting.</summary>
	public enum NetworkConnectionError
	{
		NoError = 0,
	}

	/// <summary>Why the connection to the server ended.</summary>
	public enum NetworkDisconnection
	{
	}

	/// <summary>Marks a method that can be called through <see cref="NetworkView.RPC(string, RPCMode, object[])"/>.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}

	/// <summary>A player taking part in the network game.</summary>
	public struct NetworkPlayer
	{
		private readonly int _index;

		internal NetworkPlayer(int index)
		{
			_index = index;
		}

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a._index == b._index; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a._index != b._index; }
		public override bool Equals(object other) { return other is NetworkPlayer && this == (NetworkPlayer)other; }
		public override int GetHashCode() { return _index.GetHashCode(); }
		public override string ToString() { return _index.ToString(); }
	}

	/// <summary>The network identity of a <see cref="NetworkView"/>; the default one is unassigned.</summary>
	public struct NetworkViewID
	{
		private readonly int _id;

		internal NetworkViewID(int id)
		{
			_id = id;
		}

		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a._id == b._id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a._id != b._id; }
		public override bool Equals(object other) { return other is NetworkViewID && this == (NetworkViewID)other; }
		public override int GetHashCode() { return _id.GetHashCode(); }
		public override string ToString() { return "AllocatedID: " + _id; }
	}

	/// <summary>What a receiver learns about an RPC or a state update.</summary>
	public struct NetworkMessageInfo
	{
		internal NetworkPlayer _sender;

		public NetworkPlayer sender { get { return _sender; } }
	}

	/// <summary>
	/// The values of one state update. With a single peer no state update is ever sent, so the
	/// stand-in never makes one: these members are only what the scripts' OnSerializeNetworkView name.
	/// </summary>
	public class BitStream
	{
		public bool isWriting { get { return false; } }
		public bool isReading { get { return !isWriting; } }

		public void Serialize(ref bool value) { }
		public void Serialize(ref int value) { }
		public void Serialize(ref float value) { }
		public void Serialize(ref Vector3 value) { }
		public void Serialize(ref Quaternion value) { }
	}

	/// <summary>The network layer: this process is the only peer.</summary>
	public static class Network
	{
		private static int _lastViewID;

		/// <summary>Whether this peer runs a server.</summary>
		public static bool isServer { get; private set; }

		/// <summary>Whether this peer is connected to a server; never, with one peer.</summary>
		public static bool isClient { get { return false; } }

		public static int maxConnections { get; set; }

		/// <summary>The players connected to this peer: none.</summary>
		public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }

		/// <summary>This peer's player.</summary>
		public static NetworkPlayer player { get { return new NetworkPlayer(0); } }

		/// <summary>Makes this peer the server.</summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			isServer = true;
			return NetworkConnectionError.NoError;
		}

		/// <summary>Closes the server.</summary>
		public static void Disconnect()
		{
			isServer = false;
		}

		/// <summary>A new view ID owned by this peer.</summary>
		public static NetworkViewID AllocateViewID()
		{
			return new NetworkViewID(++_lastViewID);
		}

		/// <summary>Destroys the object holding the view with that ID, at the end of the frame.</summary>
		public static void Destroy(NetworkViewID viewID)
		{
			foreach (NetworkView view in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				if (view.viewID == viewID && viewID != new NetworkViewID())
				{
					Object.Destroy(view.gameObject);
					return;
				}
			}
			Debug.LogError("Couldn't destroy object because the associated network view was not found: " + viewID);
		}

		/// <summary>Drops the buffered RPCs of a player; no other peer keeps any.</summary>
		public static void RemoveRPCs(NetworkPlayer player)
		{
		}

		/// <summary>Destroys the objects whose views the player owns: this peer owns every assigned view.</summary>
		public static void DestroyPlayerObjects(NetworkPlayer player)
		{
			foreach (NetworkView view in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				if (player == Network.player && view.viewID != new NetworkViewID())
					Object.Destroy(view.gameObject);
			}
		}
	}

	/// <summary>Gives an object a network identity and sends RPCs to it.</summary>
	public class NetworkView : Behaviour
	{
		public NetworkViewID viewID { get; set; }

		/// <summary>Whether this peer owns the view: always, with one peer.</summary>
		public bool isMine { get { return true; } }

		/// <summary>
		/// Calls the [RPC] method of that name on the scripts of this object on the peers
		/// <paramref name="mode"/> names; with one peer, only All reaches one (this one, at once).
		/// </summary>
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.All)
				Receive(name, args);
		}

		/// <summary>Sends an RPC to one other player; none is connected.</summary>
		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
		}

		private void Receive(string name, object[] args)
		{
			var info = new NetworkMessageInfo { _sender = Network.player };
			bool received = false;
			foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo method = FindRPC(script.GetType(), name);
				if (method == null)
					continue;
				received = true;
				object[] callArgs = args;
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == args.Length + 1 && parameters[args.Length].ParameterType == typeof(NetworkMessageInfo))
				{
					callArgs = new object[args.Length + 1];
					args.CopyTo(callArgs, 0);
					callArgs[args.Length] = info;
				}
				try
				{
					method.Invoke(script, callArgs);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
			if (!received)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
		}

		private static MethodInfo FindRPC(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.IsDefined(typeof(RPC), false))
						return m;
				}
			}
			return null;
		}
	}
}
