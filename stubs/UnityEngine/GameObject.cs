// A stand-in for the Unity engine: game objects and the component lists they hold.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Options for SendMessage and BroadcastMessage.</summary>
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	/// <summary>An object in a scene (or a prefab asset): a Transform and a list of components.</summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isAsset;
		internal bool registered;
		bool activeFlag = true;
		Transform transformComponent;

		/// <summary>The tag (Unity's default is "Untagged").</summary>
		public string tag = "Untagged";

		/// <summary>The layer, 0 to 31; masks are 1 &lt;&lt; layer.</summary>
		public int layer;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool announce)
		{
			this.name = name;
			isAsset = EngineHost.assetMode;
			transformComponent = new Transform();
			Attach(transformComponent);
			if (announce)
				EngineHost.Created(this);
		}

		public Transform transform { get { return transformComponent; } }

		/// <summary>Whether this object is active (Unity 3: its own flag, children keep theirs).</summary>
		public bool active
		{
			get { return activeFlag; }
			set
			{
				if (activeFlag == value)
					return;
				activeFlag = value;
				if (!EngineHost.IsRunning(this))
					return;
				if (value)
					EngineHost.Activate(this);
				else
					foreach (Component c in components.ToArray())
						if (c is Behaviour && ((Behaviour)c).enabledFlag)
							EngineHost.Disable(c);
			}
		}

		/// <summary>Sets active on this object and all its children.</summary>
		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.SetActiveRecursively(state);
		}

		internal void Attach(Component c)
		{
			c.attachedTo = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Adds a new component of the type (and the components it requires), running Awake and OnEnable when live.</summary>
		internal Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null)
					AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			EngineHost.Added(c);
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		/// <summary>The first component of the type on this object, or null.</summary>
		internal Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }

		/// <summary>The first component of the type on this active object or an active descendant, depth first.</summary>
		internal Component GetComponentInChildren(Type type)
		{
			if (activeFlag)
			{
				Component c = GetComponent(type);
				if (c != null)
					return c;
			}
			foreach (Transform child in transform.children)
			{
				Component c = child.gameObject.GetComponentInChildren(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>() where T : Component { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)c); }

		internal Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					found.Add(c);
			return found.ToArray();
		}

		/// <summary>The components of the type on this active object and its active descendants, depth first.</summary>
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), found);
			return Array.ConvertAll(found.ToArray(), c => (T)c);
		}

		void CollectInChildren(Type type, List<Component> found)
		{
			if (activeFlag)
				found.AddRange(GetComponents(type));
			foreach (Transform child in transform.children)
				if (!child.destroyed)
					child.gameObject.CollectInChildren(type, found);
		}

		/// <summary>Calls the method of that name on every MonoBehaviour of this object.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messaging.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		/// <summary>Calls the method of that name on every MonoBehaviour of this object and its descendants.</summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object parameter)
		{
			bool received = Messaging.Send(this, methodName, parameter);
			foreach (Transform child in transform.children.ToArray())
				if (!child.destroyed)
					received |= child.gameObject.Broadcast(methodName, parameter);
			return received;
		}

		/// <summary>Takes down this object, its children and its components.</summary>
		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray())
				if (!(c is Transform))
					c.DestroyNow();
			transformComponent.SetParentLocal(null);
			transformComponent.destroyed = true;
			destroyed = true;
			EngineHost.liveObjects.Remove(this);
		}
	}

	/// <summary>Finds and calls message methods by name, public or private, on MonoBehaviours and their base classes.</summary>
	static class Messaging
	{
		static readonly Dictionary<KeyValuePair<Type, string>, System.Reflection.MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, System.Reflection.MethodInfo>();

		internal static System.Reflection.MethodInfo Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			System.Reflection.MethodInfo method;
			if (cache.TryGetValue(key, out method))
				return method;
			for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (System.Reflection.MethodInfo m in t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						method = m;
						break;
					}
			cache[key] = method;
			return method;
		}

		/// <summary>Calls the method on one component; false when it has none.</summary>
		internal static bool Call(Component c, string name, object arg)
		{
			System.Reflection.MethodInfo m = Find(c.GetType(), name);
			if (m == null)
				return false;
			try
			{
				m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		/// <summary>Calls the method on every MonoBehaviour of an active object; false when none has it.</summary>
		internal static bool Send(GameObject go, string method, object arg)
		{
			if (go.destroyed || !go.active)
				return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed)
					received |= Call(c, method, arg);
			return received;
		}
	}
}
