// A stand-in for the Unity engine: what the host calls to load scenes, make prefabs and run frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Drives the stand-in engine: scenes, prefab assets, the lifecycle and the frame loop.</summary>
	public static class EngineHost
	{
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<GameObject> liveObjects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static bool assetMode;
		static bool loading;
		internal static string pendingLevel;

		/// <summary>Frames run so far.</summary>
		public static int FrameCount { get; private set; }

		/// <summary>Registers the code that builds a scene (what the engine would load from the scene file).</summary>
		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		internal static bool HasScene(string name) { return scenes.ContainsKey(name); }

		/// <summary>Runs build with asset mode on: what it creates is a prefab asset outside the scene.</summary>
		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			bool was = assetMode;
			assetMode = true;
			try
			{
				return build();
			}
			finally
			{
				assetMode = was;
			}
		}

		/// <summary>Destroys the scene's objects and builds the named scene at once; its objects get Awake and OnEnable when it is built.</summary>
		public static void LoadLevelNow(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in liveObjects.ToArray())
				if (!go.destroyed && go.transform.parent == null)
					go.DestroyNow();
			pendingDestroy.Clear();
			int first = liveObjects.Count;
			loading = true;
			try
			{
				build();
			}
			finally
			{
				loading = false;
			}
			foreach (GameObject go in liveObjects.GetRange(first, liveObjects.Count - first))
				if (!go.destroyed && go.active)
					Activate(go);
		}

		/// <summary>
		/// Runs one frame: Start, a fixed step (FixedUpdate, physics), Start, Update, LateUpdate, destroys
		/// asked for so far (Unity destroys after the update loop, before rendering), camera rendering,
		/// OnGUI, input, destroys asked for since, a level load.
		/// </summary>
		public static void RunFrame()
		{
			Time.time = FrameCount * Time.deltaTime;
			StartPending();
			// Time.deltaTime equals Time.fixedDeltaTime, so a frame covers exactly one fixed step.
			CallAll("FixedUpdate");
			Physics.Simulate(Time.fixedDeltaTime);
			StartPending();
			CallAll("Update");
			CallAll("LateUpdate");
			DestroyPending();
			Render();
			GUI.RunGUI(delegate { CallAll("OnGUI"); });
			Input.EndFrame();
			DestroyPending();
			FrameCount++;
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadLevelNow(level);
			}
		}

		/// <summary>Destroys the objects Destroy was called on, also those destroyed by their OnDestroy.</summary>
		static void DestroyPending()
		{
			for (int i = 0; i < pendingDestroy.Count; i++)
				Object.DestroyImmediate(pendingDestroy[i]);
			pendingDestroy.Clear();
		}

		/// <summary>Whether a GameObject gets lifecycle calls now: in the scene, not an asset, and no scene is being built.</summary>
		internal static bool IsRunning(GameObject go)
		{
			return go != null && go.registered && !go.isAsset && !loading;
		}

		/// <summary>A new GameObject (or a cloned hierarchy): register it and, when live and active, wake its components.</summary>
		internal static void Created(GameObject root)
		{
			if (root.isAsset)
				return;
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject go in all)
			{
				go.registered = true;
				liveObjects.Add(go);
			}
			if (loading)
				return;
			foreach (GameObject go in all)
				if (!go.destroyed && go.active)
					Activate(go);
		}

		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, all);
		}

		/// <summary>A component added to a GameObject: Awake and OnEnable when the object is live and active.</summary>
		internal static void Added(Component c)
		{
			if (!IsRunning(c.gameObject) || !c.gameObject.active)
				return;
			Awake(c);
			if (c is Behaviour && ((Behaviour)c).enabledFlag && !c.destroyed)
				Enable(c);
		}

		/// <summary>A GameObject became active: Awake what never woke, OnEnable the enabled behaviours.</summary>
		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !go.active)
					continue;
				Awake(c);
				if (c is Behaviour && ((Behaviour)c).enabledFlag && !c.destroyed)
					Enable(c);
			}
		}

		static void Awake(Component c)
		{
			if (c.awoken)
				return;
			c.awoken = true;
			if (c is MonoBehaviour)
				Messaging.Call(c, "Awake", null);
		}

		internal static void Enable(Component c)
		{
			if (c is MonoBehaviour && c.awoken)
				Messaging.Call(c, "OnEnable", null);
		}

		internal static void Disable(Component c)
		{
			if (c is MonoBehaviour && c.awoken)
				Messaging.Call(c, "OnDisable", null);
		}

		/// <summary>A component is being destroyed: OnDisable when it was enabled, then OnDestroy when it woke.</summary>
		internal static void Removing(Component c)
		{
			GameObject go = c.gameObject;
			if (!go.registered || go.isAsset || !c.awoken || !(c is MonoBehaviour))
				return;
			if (go.active && ((Behaviour)c).enabledFlag)
				Messaging.Call(c, "OnDisable", null);
			Messaging.Call(c, "OnDestroy", null);
		}

		/// <summary>Whether a behaviour gets frame calls: live, on an active object, enabled.</summary>
		static bool Runs(Component c)
		{
			return c is MonoBehaviour && !c.destroyed && c.gameObject.active && ((Behaviour)c).enabledFlag;
		}

		static List<Component> Running()
		{
			List<Component> list = new List<Component>();
			foreach (GameObject go in liveObjects)
				if (go.active && !go.destroyed)
					foreach (Component c in go.components)
						if (Runs(c))
							list.Add(c);
			return list;
		}

		/// <summary>Calls Start on every running behaviour not yet started, also those created by these calls.</summary>
		static void StartPending()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (Component c in Running())
					if (!c.started && Runs(c))
					{
						any = true;
						c.started = true;
						Messaging.Call(c, "Start", null);
					}
			}
		}

		/// <summary>Calls a frame message on every running, started behaviour.</summary>
		static void CallAll(string message)
		{
			foreach (Component c in Running())
				if (c.started && Runs(c))
					Messaging.Call(c, message, null);
		}

		/// <summary>Renders each enabled camera: Camera.current set and OnPostRender on its object.</summary>
		static void Render()
		{
			foreach (Camera cam in Object.FindObjectsOfType(typeof(Camera)))
			{
				if (cam.destroyed || !cam.enabled || !cam.gameObject.active)
					continue;
				Camera.current = cam;
				foreach (Component c in cam.gameObject.components.ToArray())
					if (c.started && Runs(c))
						Messaging.Call(c, "OnPostRender", null);
			}
			Camera.current = null;
		}
	}
}
