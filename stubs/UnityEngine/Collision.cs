// A stand-in for the Unity engine: what OnCollisionEnter and OnCollisionStay receive.
namespace UnityEngine
{
	/// <summary>One point where two colliders touch, seen from the side receiving the message.</summary>
	public struct ContactPoint
	{
		/// <summary>The point of contact, on the surface where the shapes meet.</summary>
		public Vector3 point { get; internal set; }
		/// <summary>The receiving side's collider.</summary>
		public Collider thisCollider { get; internal set; }
		/// <summary>The other side's collider.</summary>
		public Collider otherCollider { get; internal set; }
	}

	/// <summary>
	/// A contact between two bodies (or a body and a static collider) during one physics step,
	/// seen from the side receiving the message: everything named here belongs to the other side.
	/// </summary>
	public class Collision
	{
		internal Collider otherCollider;

		/// <summary>The contacts of this step, each with this side's collider as thisCollider.</summary>
		public ContactPoint[] contacts { get; internal set; }
		/// <summary>The other side's body, or null when it is a static collider.</summary>
		public Rigidbody rigidbody { get; internal set; }
		/// <summary>The impulse the step applied to this side to resolve the contact (zero when resting).</summary>
		public Vector3 impactForceSum { get; internal set; }

		/// <summary>The object of the other side's collider (for a compound body, the child that holds it).</summary>
		public GameObject gameObject
		{
			get { return otherCollider.gameObject; }
		}
	}
}
