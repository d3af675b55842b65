// A stand-in for the Unity engine: rays, overlaps and the physics step, all in the XY plane.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A half-line from an origin along a direction (made unit length).</summary>
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	/// <summary>Where a ray met a collider.</summary>
	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		/// <summary>Distance from the ray's origin to point.</summary>
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	/// <summary>
	/// Queries over the colliders of active objects, and the step that moves the bodies and reports
	/// their contacts. Shapes are flat in the XY plane (z is kept but does not separate shapes); a ray
	/// that has no XY part (as from the orthographic camera) hits the shapes under its origin where
	/// their centre plane lies ahead. As in the engine, a ray starting inside a collider does not hit
	/// it, and rays and overlaps find triggers too.
	/// </summary>
	public static class Physics
	{
		/// <summary>Every layer but "Ignore Raycast" (2).</summary>
		const int DefaultRaycastLayers = -5;

		/// <summary>Counts physics steps; bodies use it to know when to find their mass properties again.</summary>
		internal static int StepCount;

		/// <summary>Pairs of bodies (or a body and a static collider) that touched at the last step.</summary>
		static HashSet<long> _touching = new HashSet<long>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit hit in Cast(new Ray(origin, direction), distance, layerMask))
			{
				if (!found || hit.distance < hitInfo.distance)
					hitInfo = hit;
				found = true;
			}
			return found;
		}

		/// <summary>Every collider on the ray, on the default layers, in no particular order.</summary>
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return Cast(ray, float.PositiveInfinity, DefaultRaycastLayers).ToArray();
		}

		/// <summary>True when a collider on the mask lies across the segment.</summary>
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
		{
			RaycastHit hit;
			return Raycast(start, end - start, out hit, (end - start).magnitude, layerMask);
		}

		/// <summary>The colliders on the mask that the circle of this radius about position touches.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			V2 p = V2.Of(position);
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				if ((c.WorldShape().Closest(p) - p).sqrMagnitude <= radius * radius)
					found.Add(c);
			}
			return found.ToArray();
		}

		static List<RaycastHit> Cast(Ray ray, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				float t;
				if (Intersect(c.WorldShape(), ray, out t) && t <= distance)
					hits.Add(new RaycastHit { point = ray.origin + ray.direction * t, distance = t, collider = c });
			}
			return hits;
		}

		/// <summary>Distance along the ray to where it enters the shape; false when it misses or starts inside.</summary>
		static bool Intersect(Shape s, Ray ray, out float t)
		{
			t = 0f;
			V2 o = V2.Of(ray.origin);
			V2 d = V2.Of(ray.direction);
			if (s.Contains(o))
			{
				// Only a ray along z from outside the shape's depth can still hit it, on its face.
				if (d.sqrMagnitude > 1e-10f || ray.direction.z == 0f)
					return false;
				float face = s.C.z - s.HalfDepth * Sign(ray.direction.z);
				t = (face - ray.origin.z) / ray.direction.z;
				return t >= 0f;
			}
			if (d.sqrMagnitude <= 1e-10f)
				return false;
			if (s.Circle)
			{
				V2 m = o - s.C2;
				float a = d.sqrMagnitude, b = V2.Dot(m, d), cc = m.sqrMagnitude - s.R * s.R;
				float disc = b * b - a * cc;
				if (disc < 0f)
					return false;
				t = (-b - MathF.Sqrt(disc)) / a;
				return t >= 0f;
			}
			if (s.U.sqrMagnitude == 0f || s.V.sqrMagnitude == 0f)
				return false;
			// Slabs in the box's own coordinates, where the box is -1..1 on both axes.
			V2 ob = s.ToBox(o);
			V2 db = s.ToBox(o + d) - ob;
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			for (int axis = 0; axis < 2; axis++)
			{
				float oa = axis == 0 ? ob.x : ob.y, da = axis == 0 ? db.x : db.y;
				if (MathF.Abs(da) < 1e-12f)
				{
					if (MathF.Abs(oa) > 1f)
						return false;
					continue;
				}
				float t1 = (-1f - oa) / da, t2 = (1f - oa) / da;
				enter = MathF.Max(enter, MathF.Min(t1, t2));
				exit = MathF.Min(exit, MathF.Max(t1, t2));
			}
			if (enter > exit || enter < 0f)
				return false;
			t = enter;
			return true;
		}

		/// <summary>One contact found between two solid colliders: normal from a to b.</summary>
		struct Contact
		{
			public Collider A, B;
			public V2 Point, Normal;
			public float Depth;
		}

		/// <summary>The contacts between two bodies (or a body and a static collider) in one step.</summary>
		class Pair
		{
			public Rigidbody BodyA, BodyB;
			public long Key;
			public List<Contact> Contacts = new List<Contact>();
			public V2 ImpulseOnB;
		}

		/// <summary>
		/// One fixed step: moves every live body, then finds overlapping solid colliders of different
		/// bodies (or a body and a static collider, when some body there is not kinematic), resolves
		/// each with an inelastic impulse and a push apart, and sends OnCollisionEnter (first step of
		/// contact) or OnCollisionStay to each side's collider objects and body object.
		/// </summary>
		internal static void Simulate(float dt)
		{
			StepCount++;
			Object[] bodyObjects = Object.FindObjectsOfType(typeof(Rigidbody));
			Object[] colliderObjects = Object.FindObjectsOfType(typeof(Collider));

			Dictionary<GameObject, Rigidbody> bodyOf = new Dictionary<GameObject, Rigidbody>(ReferenceEqualityComparer.Instance);
			Dictionary<Rigidbody, List<Collider>> collidersOf = new Dictionary<Rigidbody, List<Collider>>(ReferenceEqualityComparer.Instance);
			foreach (Rigidbody r in bodyObjects)
			{
				if (!bodyOf.ContainsKey(r.gameObject))
					bodyOf[r.gameObject] = r;
				collidersOf[r] = new List<Collider>();
			}
			Collider[] colliders = new Collider[colliderObjects.Length];
			Rigidbody[] attached = new Rigidbody[colliderObjects.Length];
			for (int i = 0; i < colliderObjects.Length; i++)
			{
				Collider c = (Collider)colliderObjects[i];
				colliders[i] = c;
				for (Transform t = c.transform; t != null; t = t.parent)
				{
					Rigidbody r;
					if (bodyOf.TryGetValue(t.gameObject, out r))
					{
						attached[i] = r;
						collidersOf[r].Add(c);
						break;
					}
				}
			}

			foreach (Rigidbody r in bodyObjects)
				r.UpdateMassProperties(collidersOf[r]);
			foreach (Rigidbody r in bodyObjects)
				r.Integrate(dt);

			List<Pair> pairs = FindContacts(colliders, attached);

			foreach (Pair pair in pairs)
				Resolve(pair);

			HashSet<long> touching = new HashSet<long>();
			foreach (Pair pair in pairs)
			{
				string message = _touching.Contains(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter";
				touching.Add(pair.Key);
				Send(pair, true, message);
				Send(pair, false, message);
			}
			_touching = touching;
		}

		/// <summary>Overlaps of solid colliders, grouped by the pair of bodies they belong to.</summary>
		static List<Pair> FindContacts(Collider[] colliders, Rigidbody[] attached)
		{
			List<int> solid = new List<int>();
			Shape[] shapes = new Shape[colliders.Length];
			float[] minX = new float[colliders.Length], minY = new float[colliders.Length];
			float[] maxX = new float[colliders.Length], maxY = new float[colliders.Length];
			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i].isTrigger)
					continue;
				shapes[i] = colliders[i].WorldShape();
				shapes[i].Extents(out minX[i], out minY[i], out maxX[i], out maxY[i]);
				solid.Add(i);
			}
			// Sweep along x; the sort is stable, so the order of the pairs is repeatable.
			List<int> order = new List<int>(solid);
			order.Sort((a, b) => minX[a] != minX[b] ? minX[a].CompareTo(minX[b]) : a.CompareTo(b));

			List<Pair> pairs = new List<Pair>();
			Dictionary<long, Pair> byKey = new Dictionary<long, Pair>();
			for (int n = 0; n < order.Count; n++)
			{
				int i = order[n];
				for (int m = n + 1; m < order.Count && minX[order[m]] <= maxX[i]; m++)
				{
					int j = order[m];
					if (minY[j] > maxY[i] || minY[i] > maxY[j])
						continue;
					Rigidbody ri = attached[i], rj = attached[j];
					if (ri == rj)
						continue;
					bool iMoves = ri != null && !ri.isKinematic, jMoves = rj != null && !rj.isKinematic;
					if (!iMoves && !jMoves)
						continue;
					Contact contact;
					if (!Overlap(shapes[i], shapes[j], out contact))
						continue;
					contact.A = colliders[i];
					contact.B = colliders[j];

					int idI = ri != null ? ri.GetInstanceID() : colliders[i].GetInstanceID();
					int idJ = rj != null ? rj.GetInstanceID() : colliders[j].GetInstanceID();
					long key = idI < idJ ? ((long)idI << 32) ^ (uint)idJ : ((long)idJ << 32) ^ (uint)idI;
					Pair pair;
					if (!byKey.TryGetValue(key, out pair))
					{
						pair = new Pair { BodyA = ri, BodyB = rj, Key = key };
						byKey[key] = pair;
						pairs.Add(pair);
					}
					if (pair.BodyA != ri)
					{
						// Keep each pair's contacts oriented from its first side to its second.
						Collider swap = contact.A;
						contact.A = contact.B;
						contact.B = swap;
						contact.Normal = -contact.Normal;
					}
					pair.Contacts.Add(contact);
				}
			}
			return pairs;
		}

		/// <summary>Overlap test; the normal points from a to b, Depth is how far they overlap along it.</summary>
		static bool Overlap(Shape a, Shape b, out Contact contact)
		{
			contact = new Contact();
			if (a.Circle && b.Circle)
			{
				V2 d = b.C2 - a.C2;
				float dist = d.magnitude;
				if (dist >= a.R + b.R)
					return false;
				contact.Normal = dist > 0f ? d / dist : new V2(1f, 0f);
				contact.Depth = a.R + b.R - dist;
				contact.Point = a.C2 + contact.Normal * (a.R - contact.Depth / 2f);
				return true;
			}
			if (a.Circle)
			{
				if (!Overlap(b, a, out contact))
					return false;
				contact.Normal = -contact.Normal;
				return true;
			}
			if (b.Circle)
				return BoxCircle(a, b, ref contact);
			return BoxBox(a, b, ref contact);
		}

		static bool BoxCircle(Shape box, Shape circle, ref Contact contact)
		{
			if (box.U.sqrMagnitude == 0f || box.V.sqrMagnitude == 0f)
				return false;
			V2 c = circle.C2;
			V2 q = box.Closest(c);
			V2 d = c - q;
			float dist = d.magnitude;
			if (dist > 0f)
			{
				if (dist >= circle.R)
					return false;
				contact.Normal = d / dist;
				contact.Depth = circle.R - dist;
				contact.Point = q;
				return true;
			}
			// The centre is inside the box: leave by the nearest side.
			V2 local = box.ToBox(c);
			float lu = box.U.magnitude, lv = box.V.magnitude;
			float gapU = (1f - MathF.Abs(local.x)) * lu, gapV = (1f - MathF.Abs(local.y)) * lv;
			if (gapU <= gapV)
			{
				contact.Normal = box.U / lu * Sign(local.x);
				contact.Depth = circle.R + gapU;
				contact.Point = box.FromBox(new V2(Sign(local.x), local.y));
			}
			else
			{
				contact.Normal = box.V / lv * Sign(local.y);
				contact.Depth = circle.R + gapV;
				contact.Point = box.FromBox(new V2(local.x, Sign(local.y)));
			}
			return true;
		}

		/// <summary>Separating axes of two boxes; the contact point is the mean of the corners inside the other box.</summary>
		static bool BoxBox(Shape a, Shape b, ref Contact contact)
		{
			if (a.U.sqrMagnitude == 0f || a.V.sqrMagnitude == 0f || b.U.sqrMagnitude == 0f || b.V.sqrMagnitude == 0f)
				return false;
			V2 between = b.C2 - a.C2;
			V2[] axes = { a.U / a.U.magnitude, a.V / a.V.magnitude, b.U / b.U.magnitude, b.V / b.V.magnitude };
			float best = float.PositiveInfinity;
			foreach (V2 axis in axes)
			{
				float ra = MathF.Abs(V2.Dot(a.U, axis)) + MathF.Abs(V2.Dot(a.V, axis));
				float rb = MathF.Abs(V2.Dot(b.U, axis)) + MathF.Abs(V2.Dot(b.V, axis));
				float along = V2.Dot(between, axis);
				float overlap = ra + rb - MathF.Abs(along);
				if (overlap <= 0f)
					return false;
				if (overlap < best)
				{
					best = overlap;
					contact.Normal = along < 0f ? -axis : axis;
				}
			}
			contact.Depth = best;

			V2 sum = new V2(0f, 0f);
			int count = 0;
			foreach (V2 p in a.Corners())
			{
				if (Inside(b, p)) { sum += p; count++; }
			}
			foreach (V2 p in b.Corners())
			{
				if (Inside(a, p)) { sum += p; count++; }
			}
			contact.Point = count > 0 ? sum / count : a.C2 + between / 2f;
			return true;
		}

		static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		/// <summary>Inside or on the box's edge (shared edges count).</summary>
		static bool Inside(Shape box, V2 p)
		{
			V2 local = box.ToBox(p);
			return MathF.Abs(local.x) <= 1.0001f && MathF.Abs(local.y) <= 1.0001f;
		}

		/// <summary>
		/// Inelastic impulses at each contact (only while the sides close in), then a push apart of
		/// most of the deepest overlap, shared by inverse mass.
		/// </summary>
		static void Resolve(Pair pair)
		{
			Rigidbody a = pair.BodyA, b = pair.BodyB;
			float invMassA = a != null ? a.InverseMass : 0f, invMassB = b != null ? b.InverseMass : 0f;
			float invInertiaA = a != null ? a.InverseInertiaZ : 0f, invInertiaB = b != null ? b.InverseInertiaZ : 0f;
			V2 comA = a != null ? V2.Of(a.worldCenterOfMass) : new V2(0f, 0f);
			V2 comB = b != null ? V2.Of(b.worldCenterOfMass) : new V2(0f, 0f);
			float deepest = 0f;
			V2 deepestNormal = new V2(0f, 0f);
			foreach (Contact contact in pair.Contacts)
			{
				V2 n = contact.Normal;
				V2 ra = contact.Point - comA, rb = contact.Point - comB;
				V2 va = a != null ? V2.Of(a.GetPointVelocity(contact.Point.ToVector3(0f))) : new V2(0f, 0f);
				V2 vb = b != null ? V2.Of(b.GetPointVelocity(contact.Point.ToVector3(0f))) : new V2(0f, 0f);
				float closing = V2.Dot(vb - va, n);
				if (contact.Depth > deepest)
				{
					deepest = contact.Depth;
					deepestNormal = n;
				}
				if (closing >= 0f)
					continue;
				float rna = V2.Cross(ra, n), rnb = V2.Cross(rb, n);
				float k = invMassA + invMassB + invInertiaA * rna * rna + invInertiaB * rnb * rnb;
				if (k <= 0f)
					continue;
				V2 impulse = n * (-closing / k);
				pair.ImpulseOnB += impulse;
				if (a != null && !a.isKinematic)
				{
					a.velocity -= (impulse * invMassA).ToVector3(0f);
					a.angularVelocity.z -= invInertiaA * V2.Cross(ra, impulse);
					a.ApplyConstraints();
				}
				if (b != null && !b.isKinematic)
				{
					b.velocity += (impulse * invMassB).ToVector3(0f);
					b.angularVelocity.z += invInertiaB * V2.Cross(rb, impulse);
					b.ApplyConstraints();
				}
			}
			const float slop = 0.01f, share = 0.8f;
			float invMasses = invMassA + invMassB;
			if (deepest > slop && invMasses > 0f)
			{
				V2 push = deepestNormal * ((deepest - slop) * share / invMasses);
				if (invMassA > 0f)
					a.transform.position -= (push * invMassA).ToVector3(0f);
				if (invMassB > 0f)
					b.transform.position += (push * invMassB).ToVector3(0f);
			}
		}

		/// <summary>Sends the message to one side's collider objects, then its body object.</summary>
		static void Send(Pair pair, bool sideA, string message)
		{
			List<ContactPoint> points = new List<ContactPoint>();
			List<GameObject> receivers = new List<GameObject>();
			foreach (Contact contact in pair.Contacts)
			{
				Collider mine = sideA ? contact.A : contact.B, other = sideA ? contact.B : contact.A;
				points.Add(new ContactPoint { point = contact.Point.ToVector3(mine.transform.position.z), thisCollider = mine, otherCollider = other });
				if (!receivers.Contains(mine.gameObject))
					receivers.Add(mine.gameObject);
			}
			Rigidbody body = sideA ? pair.BodyA : pair.BodyB;
			if (body != null)
			{
				receivers.Remove(body.gameObject);
				receivers.Add(body.gameObject);
			}
			Collision collision = new Collision
			{
				contacts = points.ToArray(),
				rigidbody = sideA ? pair.BodyB : pair.BodyA,
				otherCollider = points[0].otherCollider,
				impactForceSum = (sideA ? -pair.ImpulseOnB : pair.ImpulseOnB).ToVector3(0f)
			};
			foreach (GameObject go in receivers)
			{
				if (go != null)
					go.SendMessage(message, collision, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
