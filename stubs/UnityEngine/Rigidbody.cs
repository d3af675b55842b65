// A stand-in for the Unity engine: rigid bodies moved in the XY plane by the physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Axes along or about which a body may not move.</summary>
	[System.Flags]
	public enum RigidbodyConstraints
	{
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112
	}

	/// <summary>How a body is drawn between steps; kept as set, it changes nothing here.</summary>
	public enum RigidbodyInterpolation
	{
		Interpolate = 1
	}

	/// <summary>How a body's contacts are found; kept as set, contacts here are found at each step's end.</summary>
	public enum CollisionDetectionMode
	{
		Discrete = 0
	}

	/// <summary>
	/// A body the physics step moves by its forces and velocities. It moves its own transform; the
	/// colliders on its object and below it (down to another body) are its shape. Its centre of mass
	/// and inertia come from those colliders at uniform density; its mass is set (1 by default).
	/// Gravity is not simulated.
	/// </summary>
	public class Rigidbody : Component
	{
		/// <summary>The fastest a body may spin, in radians per second (the engine's default limit).</summary>
		const float MaxAngularVelocity = 7f;

		public Vector3 velocity;
		/// <summary>Radians per second; the step turns the body about z only.</summary>
		public Vector3 angularVelocity;
		public float drag;
		public float angularDrag = 0.05f;
		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;
		public RigidbodyConstraints constraints;

		Vector3 _force, _torque;
		Vector3 _localCenterOfMass;
		/// <summary>Inertia per unit mass.</summary>
		Vector3 _unitInertia = Vector3.one;
		int _massStep = -1;

		/// <summary>All rotation frozen; the same flags as in constraints.</summary>
		public bool freezeRotation
		{
			get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set
			{
				if (value)
					constraints |= RigidbodyConstraints.FreezeRotation;
				else
					constraints &= ~RigidbodyConstraints.FreezeRotation;
			}
		}

		/// <summary>Centre of mass in the body's local space.</summary>
		public Vector3 centerOfMass
		{
			get { EnsureMassProperties(); return _localCenterOfMass; }
		}

		public Vector3 worldCenterOfMass
		{
			get { EnsureMassProperties(); return transform.TransformPoint(_localCenterOfMass); }
		}

		/// <summary>Principal moments of inertia (z is the one about the game's plane); never zero.</summary>
		public Vector3 inertiaTensor
		{
			get { EnsureMassProperties(); return _unitInertia * mass; }
		}

		/// <summary>Adds a force for the next step, with the torque it makes about the centre of mass.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			_force += force;
			_torque += Cross(position - worldCenterOfMass, force);
		}

		/// <summary>The velocity of the body at a world point, spin included.</summary>
		public Vector3 GetPointVelocity(Vector3 worldPoint)
		{
			return velocity + Cross(angularVelocity, worldPoint - worldCenterOfMass);
		}

		/// <summary>Mass properties are found once per step, or on first use.</summary>
		void EnsureMassProperties()
		{
			if (_massStep == Physics.StepCount)
				return;
			List<Collider> own = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				if (c.attachedRigidbody == this)
					own.Add(c);
			}
			UpdateMassProperties(own);
		}

		/// <summary>
		/// Centre of mass and inertia of the solid (non-trigger) colliders, weighted by their area in
		/// the XY plane; with none, a unit cube at the body's origin.
		/// </summary>
		internal void UpdateMassProperties(List<Collider> colliders)
		{
			_massStep = Physics.StepCount;
			float total = 0f;
			Vector3 com = Vector3.zero;
			List<Shape> shapes = new List<Shape>();
			List<float> areas = new List<float>();
			foreach (Collider c in colliders)
			{
				if (c.isTrigger)
					continue;
				Shape s = c.WorldShape();
				float a = s.Circle ? MathF.PI * s.R * s.R : 4f * MathF.Abs(V2.Cross(s.U, s.V));
				shapes.Add(s);
				areas.Add(a);
				total += a;
				com += s.C * a;
			}
			if (total <= 0f)
			{
				_localCenterOfMass = Vector3.zero;
				_unitInertia = Vector3.one * (1f / 6f);
				return;
			}
			com = com * (1f / total);
			Vector3 inertia = Vector3.zero;
			for (int i = 0; i < shapes.Count; i++)
			{
				Shape s = shapes[i];
				float share = areas[i] / total;
				float dx = s.C.x - com.x, dy = s.C.y - com.y;
				Vector3 own;
				if (s.Circle)
				{
					float k = 0.4f * s.R * s.R;
					own = new Vector3(k, k, k);
				}
				else
				{
					float w2 = 4f * s.U.sqrMagnitude, h2 = 4f * s.V.sqrMagnitude, d2 = 4f * s.HalfDepth * s.HalfDepth;
					own = new Vector3(h2 + d2, w2 + d2, w2 + h2) * (1f / 12f);
				}
				inertia += (own + new Vector3(dy * dy, dx * dx, dx * dx + dy * dy)) * share;
			}
			const float least = 1e-6f;
			_unitInertia = new Vector3(MathF.Max(inertia.x, least), MathF.Max(inertia.y, least), MathF.Max(inertia.z, least));
			_localCenterOfMass = transform.InverseTransformPoint(com);
		}

		/// <summary>
		/// One step: forces to velocities, drag, constraints, then the move, turning about the centre
		/// of mass. Kinematic bodies keep still here.
		/// </summary>
		internal void Integrate(float dt)
		{
			Vector3 force = _force, torque = _torque;
			_force = Vector3.zero;
			_torque = Vector3.zero;
			if (isKinematic)
				return;
			Vector3 inertia = inertiaTensor;
			velocity += force * (dt / mass);
			angularVelocity += new Vector3(torque.x / inertia.x, torque.y / inertia.y, torque.z / inertia.z) * dt;
			velocity *= MathF.Max(0f, 1f - drag * dt);
			angularVelocity *= MathF.Max(0f, 1f - angularDrag * dt);
			ApplyConstraints();
			if (angularVelocity.magnitude > MaxAngularVelocity)
				angularVelocity = angularVelocity.normalized * MaxAngularVelocity;

			Vector3 com = worldCenterOfMass;
			Quaternion turn = Quaternion.Euler(0f, 0f, angularVelocity.z * dt * Mathf.Rad2Deg);
			Vector3 position = com + turn * (transform.position - com) + velocity * dt;
			transform.rotation = turn * transform.rotation;
			transform.position = position;
		}

		/// <summary>Zeroes the frozen parts of the velocities.</summary>
		internal void ApplyConstraints()
		{
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
		}

		static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		/// <summary>1 / mass, or 0 for a body that impulses do not move.</summary>
		internal float InverseMass
		{
			get { return isKinematic ? 0f : 1f / mass; }
		}

		/// <summary>1 / inertia about z, or 0 when the body cannot turn about z.</summary>
		internal float InverseInertiaZ
		{
			get { return isKinematic || (constraints & RigidbodyConstraints.FreezeRotationZ) != 0 ? 0f : 1f / inertiaTensor.z; }
		}
	}
}
