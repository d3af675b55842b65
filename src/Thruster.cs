using Halfling.Geometry.Dim2;
using UnityEngine;

/// <summary>
/// Apply a force to the ship to which this thruster belongs.
/// </summary>
[AddComponentMenu("Ship/Thruster")]
[RequireComponent(typeof(NetworkView))]
public class Thruster : ShipPartComponent {

    public float Force = 1f;
    public float ReverseActivation = 0.2f;
    public ParticleEmitter FlameEmitter;
    private float _activationLevel = 0f;
    private float _baseMinFlameSize = 0f;
    private float _baseMaxFlameSize = 0f;

    /// <summary>
    /// A value between -1 and 1, indicating to what degree the thruster is turned on.
    /// 1 means 100%.
    /// Cannot be lower than MinActivation or greater than MaxActivation.
    /// </summary>
    public float ActivationLevel {
        get { return _activationLevel; }
        // Clamped to the current limits, so values set while the part cannot operate collapse to
        // 0.
        set { _activationLevel = Mathf.Min(MaxActivation, Mathf.Max(MinActivation, value)); }
    }

    public float MinActivation {
        // Reverse thrust is limited to ReverseActivation, e.g. 0.2 allows down to -0.2.
        get { return Part.CanOperate ? -ReverseActivation : 0f; }
    }

    public float MaxActivation {
        get { return Part.CanOperate ? 1f : 0f; }
    }

    /// <summary>
    /// This function is called 0 frames after the dep script is loaded
    /// </summary>
    public void Awake0() {
        _baseMinFlameSize = FlameEmitter.minSize;
        _baseMaxFlameSize = FlameEmitter.maxSize;
    }

    /// <summary>
    /// Allows the thruster to propel its ship to intent.
    /// </summary>
    public void FixedUpdate1() {
        // Only the owner zeroes activation; other peers take the level from network serialization.
        if (networkView.isMine && !Part.CanOperate) {
            _activationLevel = 0;
        }
        // Apply force only if this thruster is activated.
        if ((_activationLevel != 0 && Ship.Bridge != null) || _activationLevel > 0) {
            if (Ship.rigidbody != null) {
                // Subtract force because the direction the ship needs to move is opposite to
                // the direction the thruster is pointing.
                Vector2 forcev = GetWRFAtThruster() * _activationLevel;
                Ship.rigidbody.AddForceAtPosition(forcev, transform.position);
            }
        }
        // Flame size scales with activation, e.g. 0.5 halves the base sizes; reverse or near-zero
        // levels show no flame.
        if (_activationLevel > 0.05f && Ship.rigidbody != null) {
            FlameEmitter.emit = true; // Start emitting flames.
            FlameEmitter.minSize = _baseMinFlameSize * _activationLevel;
            FlameEmitter.maxSize = _baseMaxFlameSize * _activationLevel;
            FlameEmitter.worldVelocity = Ship.rigidbody.GetPointVelocity(transform.position);
        } else {
            FlameEmitter.emit = false; // Stop emitting flames.
        }
    }

    public void OnSerializeNetworkView(BitStream stream) {
        // The same call writes on the owner and reads on the other peers, so activation stays in
        // sync.
        stream.Serialize(ref _activationLevel);
    }

    /// <summary>
    /// The world reference frame has its origin at 0,0 and is never rotated.
    /// </summary>
    /// <returns>Thruster force vector with origin 0,0 rotated with thruster thrust direction.</returns>
    public Vector2 GetWRFAtThruster() {
        float angle = transform.eulerAngles.z * Mathf.Deg2Rad;
        Vector2 vec = Force * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        // Negated because the thrust pushes opposite to where the thruster points.
        return -vec;
    }

    /// <summary>
    /// The ship reference frame has no transform and its origin at 0,0. A rotation is done
    /// when converting a vector from one reference frame to another proportional to the amount
    /// of clockwise rotation necessary for an object rotated in the second reference frame
    /// to "catch up" to the first reference frame.
    /// For example, if there is an object at 90 degrees in the second reference frame and
    /// the first reference frame is at 45 degrees, the vectors from the first rotation will
    /// be converted to the second reference frame with a -45 degree rotation.
    /// </summary>
    /// <returns>Thruster force vector with origin 0,0 rotated with thruster thrust direction
    /// and transformed into the ship reference frame.</returns>
    public Vector2 GetSRFAtThruster() {
        float angle = (transform.eulerAngles.z - Ship.transform.eulerAngles.z) * Mathf.Deg2Rad;
        Vector2 vec = Force * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        return -vec;
    }

    /// <summary>
    /// <seealso cref="Thruster.GetWRFAtThruster"/>
    /// Also rotate the force vector by the torque caused by the vector (sin is determined by cross product).
    /// </summary>
    /// <returns>Thruster force vector with origin 0,0 rotated with thruster thrust direction
    /// and included torque vector.</returns>
    public Vector3 GetWRF() {
        var com2d = (Vector2)Ship.rigidbody.worldCenterOfMass;
        Vector2 gj = GetWRFAtThruster();
        var rj = (Vector2)transform.position;
        // The z component is the 2D cross product of lever arm and force, the torque about the
        // centre of mass.
        return new Vector3(gj.x, gj.y, gj.y * (rj.x - com2d.x) - gj.x * (rj.y - com2d.y));
    }

    /// <summary>
    /// <seealso cref="Thruster.GetSRFAtThruster"/>
    /// Also rotate the force vector by the torque caused by the vector (sin is determined by cross product).
    /// </summary>
    /// <returns>Thruster force vector with origin 0,0 rotated with thruster thrust direction
    /// and transformed into the ship reference frame and included torque vector.</returns>
    public Vector3 GetSRF() {
        var com2d = (Vector2)Ship.rigidbody.centerOfMass;
        Vector2 gj = GetSRFAtThruster();
        var rj = (Vector2)Ship.transform.InverseTransformPoint(transform.position);
        return new Vector3(gj.x, gj.y, gj.y * (rj.x - com2d.x) - gj.x * (rj.y - com2d.y));
    }

    public void OnDrawGizmosSelected() {
        Vector2 force = GetWRFAtThruster();
        Gizmos.DrawLine(transform.position, transform.position - (Vector3)force.normalized);
    }
}
