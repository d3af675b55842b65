// A stand-in for the Unity engine: components, behaviours and scripts.

namespace UnityEngine
{
	/// <summary>Something attached to a GameObject.</summary>
	public class Component : Object
	{
		internal GameObject attachedTo;
		internal bool awoken, started;

		public GameObject gameObject { get { return attachedTo; } }
		public Transform transform { get { return attachedTo.transform; } }
		public Renderer renderer { get { return attachedTo.GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return attachedTo.GetComponent<Rigidbody>(); } }
		public Collider collider { get { return attachedTo.GetComponent<Collider>(); } }
		public Camera camera { get { return attachedTo.GetComponent<Camera>(); } }
		public NetworkView networkView { get { return attachedTo.GetComponent<NetworkView>(); } }

		public override string name
		{
			get { return attachedTo.name; }
			set { attachedTo.name = value; }
		}

		public T GetComponent<T>() where T : Component { return attachedTo.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return attachedTo.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return attachedTo.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { attachedTo.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { attachedTo.BroadcastMessage(methodName, options); }

		/// <summary>Takes this component off its GameObject (OnDisable, OnDestroy).</summary>
		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			EngineHost.Removing(this);
			destroyed = true;
			attachedTo.components.Remove(this);
		}
	}

	/// <summary>A component that can be enabled and disabled.</summary>
	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		/// <summary>Enabled behaviours get updated.</summary>
		public bool enabled
		{
			get { return enabledFlag; }
		}
	}

	/// <summary>The base class of game scripts; the engine calls their messages by name.</summary>
	public class MonoBehaviour : Behaviour
	{
	}
}
