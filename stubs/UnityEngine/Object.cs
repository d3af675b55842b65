// A stand-in for the Unity engine: the base of every engine object, with cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable SYSLIB0050 // IsNotSerialized and IsSerializable are what Unity's serialiser looks at

namespace UnityEngine
{
	/// <summary>Base class of everything the engine owns; a destroyed object compares equal to null.</summary>
	public class Object
	{
		static int nextInstanceID = 1;
		readonly int instanceID = nextInstanceID++;
		string objectName = "";
		internal bool destroyed;

		/// <summary>The object's name (a component shares its GameObject's).</summary>
		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID() { return instanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
		public override int GetHashCode() { return instanceID; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		/// <summary>Clones an object; a GameObject or component is cloned with its whole hierarchy.</summary>
		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, null);
		}

		/// <summary>Clones an object and places the clone's root at position and rotation.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, position, rotation);
		}

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				EngineHost.pendingDestroy.Add(obj);
		}

		/// <summary>Destroys the object at once.</summary>
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
				return;
			obj.DestroyNow();
		}

		/// <summary>Marks this object destroyed; GameObjects and components override this to take themselves down.</summary>
		internal virtual void DestroyNow()
		{
			destroyed = true;
		}

		/// <summary>Every live object of the type: not prefab assets, not destroyed, components only on active GameObjects.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineHost.liveObjects)
			{
				if (go.destroyed)
					continue;
				if (type.IsAssignableFrom(typeof(GameObject)))
					found.Add(go);
				if (!go.active)
					continue;
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found.ToArray();
		}
	}

	/// <summary>Copies objects the way Instantiate does: the fields Unity serialises, with references inside the clone remapped.</summary>
	static class Cloner
	{
		const int MaxDepth = 7;

		/// <summary>Clones the GameObject (or the component's GameObject) with its children; returns the clone of original.</summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject root = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneHierarchy(root, null, map);
			// The clone is a root: it starts where the original is in the world unless told otherwise.
			clone.transform.localPosition = position ?? root.transform.position;
			clone.transform.localRotation = rotation ?? root.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
			clone.name = root.name + "(Clone)";
			EngineHost.Created(clone);
			return map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name, false);
			clone.active = source.active;
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			Transform st = source.transform, ct = clone.transform;
			map[st] = ct;
			ct.SetParentLocal(parent);
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.Attach(cc);
				if (c is Behaviour)
					((Behaviour)cc).enabledFlag = ((Behaviour)c).enabledFlag;
				map[c] = cc;
			}
			foreach (Transform child in st.children)
				if (!child.destroyed)
					CloneHierarchy(child.gameObject, ct, map);
			return clone;
		}

		static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		/// <summary>Copies the fields of type (and its bases below Component) from source to target.</summary>
		static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine)
					{
						// Engine components: their state is their settings (values and object references); internal lists stay fresh.
						if (!f.IsNotSerialized && !f.IsInitOnly && (f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType)))
							f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
						continue;
					}
					if (!IsSerialised(f))
						continue;
					f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
				}
			}
		}

		static bool IsSerialised(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerialisableType(f.FieldType);
		}

		static bool IsSerialisableType(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerialisableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerialisableElement(t.GetGenericArguments()[0]);
			return IsSerialisableElement(t);
		}

		static bool IsSerialisableElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsValueType)
				return IsEngineType(t) || t.IsSerializable;
			return t.IsClass && t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object o = (Object)value;
				Object mapped;
				if (!ReferenceEquals(o, null) && map.TryGetValue(o, out mapped))
					return mapped;
				return o;
			}
			if (type == typeof(string))
				return value ?? "";
			if (type.IsValueType)
				return value;
			if (depth >= MaxDepth)
				return null;
			if (type.IsArray)
			{
				Type e = type.GetElementType();
				Array src = (Array)value;
				Array copy = Array.CreateInstance(e, src == null ? 0 : src.Length);
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(CopyValue(src.GetValue(i), e, map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type e = type.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(type);
				if (value != null)
					foreach (object item in (IList)value)
						copy.Add(CopyValue(item, e, map, depth + 1));
				return copy;
			}
			object target = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			if (value != null)
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerialised(f))
							f.SetValue(target, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
			return target;
		}
	}
}
