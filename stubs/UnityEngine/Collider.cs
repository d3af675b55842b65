// A stand-in for the Unity engine: colliders, flat shapes in the XY plane (boxes and circles).
using System;

namespace UnityEngine
{
	/// <summary>
	/// A shape that the physics step collides and that rays and overlaps find. Its body is the
	/// nearest Rigidbody on its own object or above it; without one it is static.
	/// </summary>
	public abstract class Collider : Component
	{
		public bool isTrigger;

		/// <summary>The Rigidbody on this object or the nearest parent that has one, or null.</summary>
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null)
						return r;
				}
				return null;
			}
		}

		/// <summary>The shape in world space, projected onto the XY plane.</summary>
		internal abstract Shape WorldShape();
	}

	/// <summary>A box; its x and y sides, turned and scaled with its transform, are what collides.</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Shape WorldShape()
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3 c = m.MultiplyPoint3x4(center);
			Vector3 u = m.MultiplyPoint3x4(center + new Vector3(size.x / 2f, 0f, 0f)) - c;
			Vector3 v = m.MultiplyPoint3x4(center + new Vector3(0f, size.y / 2f, 0f)) - c;
			Vector3 w = m.MultiplyPoint3x4(center + new Vector3(0f, 0f, size.z / 2f)) - c;
			return new Shape { Circle = false, C = c, U = new V2(u.x, u.y), V = new V2(v.x, v.y), HalfDepth = w.magnitude };
		}
	}

	/// <summary>A sphere, a circle in the XY plane; its radius grows with the largest scale axis.</summary>
	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override Shape WorldShape()
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3 c = m.MultiplyPoint3x4(center);
			float scale = MathF.Max((m.MultiplyPoint3x4(center + Vector3.right) - c).magnitude,
				MathF.Max((m.MultiplyPoint3x4(center + Vector3.up) - c).magnitude, (m.MultiplyPoint3x4(center + Vector3.forward) - c).magnitude));
			float r = radius * scale;
			return new Shape { Circle = true, C = c, R = r, HalfDepth = r };
		}
	}

	/// <summary>
	/// A collider's world shape in the XY plane: a circle (C, R) or a box with centre C and half
	/// side vectors U and V. C keeps its z; HalfDepth is the half extent along z.
	/// </summary>
	internal struct Shape
	{
		public bool Circle;
		public Vector3 C;
		public V2 U, V;
		public float R, HalfDepth;

		/// <summary>The centre in the XY plane.</summary>
		public V2 C2 { get { return new V2(C.x, C.y); } }

		/// <summary>Bounding box in the XY plane.</summary>
		public void Extents(out float minX, out float minY, out float maxX, out float maxY)
		{
			float ex = Circle ? R : MathF.Abs(U.x) + MathF.Abs(V.x);
			float ey = Circle ? R : MathF.Abs(U.y) + MathF.Abs(V.y);
			minX = C.x - ex; maxX = C.x + ex;
			minY = C.y - ey; maxY = C.y + ey;
		}

		/// <summary>Coordinates of p in the box's frame: -1..1 across each side.</summary>
		public V2 ToBox(V2 p)
		{
			V2 d = new V2(p.x - C.x, p.y - C.y);
			return new V2(Div(V2.Dot(d, U), U.sqrMagnitude), Div(V2.Dot(d, V), V.sqrMagnitude));
		}

		public V2 FromBox(V2 b) { return C2 + U * b.x + V * b.y; }

		/// <summary>True when p lies strictly inside.</summary>
		public bool Contains(V2 p)
		{
			if (Circle)
				return (p - C2).sqrMagnitude < R * R;
			if (U.sqrMagnitude == 0f || V.sqrMagnitude == 0f)
				return false;
			V2 b = ToBox(p);
			return MathF.Abs(b.x) < 1f && MathF.Abs(b.y) < 1f;
		}

		/// <summary>The point of the shape nearest to p (p itself when inside).</summary>
		public V2 Closest(V2 p)
		{
			if (Circle)
			{
				V2 d = p - C2;
				float m = d.magnitude;
				return m <= R ? p : C2 + d * (R / m);
			}
			V2 b = ToBox(p);
			return FromBox(new V2(Math.Clamp(b.x, -1f, 1f), Math.Clamp(b.y, -1f, 1f)));
		}

		/// <summary>Box corners, counter-clockwise when U and V are.</summary>
		public V2[] Corners()
		{
			V2 c = C2;
			return new V2[] { c - U - V, c + U - V, c + U + V, c - U + V };
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
	}

	/// <summary>A plain 2D vector for the physics sums.</summary>
	internal struct V2
	{
		public float x, y;

		public V2(float x, float y) { this.x = x; this.y = y; }

		public static V2 Of(Vector3 v) { return new V2(v.x, v.y); }
		public Vector3 ToVector3(float z) { return new Vector3(x, y, z); }

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return MathF.Sqrt(x * x + y * y); } }

		public static V2 operator +(V2 a, V2 b) { return new V2(a.x + b.x, a.y + b.y); }
		public static V2 operator -(V2 a, V2 b) { return new V2(a.x - b.x, a.y - b.y); }
		public static V2 operator -(V2 a) { return new V2(-a.x, -a.y); }
		public static V2 operator *(V2 a, float d) { return new V2(a.x * d, a.y * d); }
		public static V2 operator /(V2 a, float d) { return new V2(a.x / d, a.y / d); }

		public static float Dot(V2 a, V2 b) { return a.x * b.x + a.y * b.y; }
		public static float Cross(V2 a, V2 b) { return a.x * b.y - a.y * b.x; }
	}
}
