/*
 * Caches deserialized objects per runtime type, each paired with the node it was read from, and
 * holds both through weak references so the cache keeps neither alive. SaveStoredObject appends an
 * entry to the list for the object's exact type. GetStoredObject scans that list for the entry
 * whose node is the same reference as the one given, and removes entries whose node or object has
 * been collected along the way.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
	/// <summary>
	///  Contains a serialized object and its corresponding node
	/// </summary>
	internal class StoredObject
	{
		// Weak reference for preventing memory leaks
		WeakReference node;
		WeakReference obj;

		/// <summary>
		/// private constructor
		/// </summary>
		/// <param name="node"></param>
		/// <param name="obj"></param>
		private StoredObject(object node, object obj)
		{
			if (obj != null)
				this.node = new WeakReference(node);
			else
				this.node = null;

			this.obj = new WeakReference(obj);
		}

		/// <summary>
		/// store object between deserializations
		/// </summary>
		/// <param name="storedObjects"></param>
		/// <param name="obj"></param>
		/// <param name="node"></param>
		public static void SaveStoredObject(Dictionary<Type, List<StoredObject>> storedObjects, object obj, object node)
		{
			if (obj == null)
				return;

			// Entries are keyed by the exact runtime type, so a lookup must pass that same
			// concrete type; a base type or an interface finds nothing.
			Type t = obj.GetType();
			if (storedObjects.ContainsKey(t))
			{
				List<StoredObject> l = storedObjects[t];
				l.Add(new StoredObject(node, obj));
			}
			else
			{
				List<StoredObject> l = new List<StoredObject>();
				l.Add(new StoredObject(node, obj));
				storedObjects.Add(t, l);
			}
		}

		/// <summary>
		/// Get cached object corresponding to the given node (or null)
		/// </summary>
		/// <param name="storedObjects"></param>
		/// <param name="type"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public static object GetStoredObject(Dictionary<Type, List<StoredObject>> storedObjects, Type type, object node)
		{
			if (storedObjects.ContainsKey(type))
			{
				object ret = null;
				List<StoredObject> l = storedObjects[type];
				List<StoredObject> dList = new List<StoredObject>();
				foreach (StoredObject so in l)
				{
					// Nodes are matched by reference equality, not by value. Entries whose node
					// was already collected are queued for removal.
					object nodeTarget = so.node.Target;
					if (nodeTarget == null)
					{
						dList.Add(so);
					}
					else if (nodeTarget == node)
					{
						if (so.obj != null)
						{
							ret = so.obj.Target;

							// The object may have not existed in a cache somewhere and been garbage collected in the meantime
							if (ret == null)
								dList.Add(so);
						}
						else
							ret = null;
					}
				}

				// Delete garbage collected entries
				foreach (var so in dList)
				{
					// Removal runs as a second pass because changing the list inside the first
					// foreach would break its enumerator.
					l.Remove(so);
				}

				// If several entries share the node, the last one in the list decides the result.
				return ret;
			}
			else
			{
				return null;
			}
		}
	}
}
