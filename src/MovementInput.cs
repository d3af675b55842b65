/*
 * Steers the ship toward a movement marker that the player places and turns with the right mouse
 * button. OnEnable1 creates the marker from MoveToPrefab, and OnDisable destroys it. While the
 * button is held, UpdateShipInput moves or turns the marker. Otherwise it works out the ship's
 * position and angle error relative to the marker in the ship's own frame. It subtracts the
 * distance each axis needs to brake, using accelerations read from the ThrusterController in
 * GetAccelerations, and passes the scaled remainder to SetDesiredSRV. Awake0 must run before any
 * update, since `_tc` is set there.
 */
using UnityEngine;

[RequireComponent(typeof(ThrusterController))]
[AddComponentMenu("Ship/Movement Input")]
public class MovementInput : ShipPartComponent {
  public Transform MoveToPrefab;
  
  public Transform MoveTo;
  private ThrusterController _tc;
  
  public float VelocityFactor = 1f;
  public float AngularVelocityFactor = 1f;
  public int SolverIterations = 5;
  
  #region Event handlers
  public void Awake0() {
    _tc = GetComponent<ThrusterController>();
  }
  
  public void OnEnable1() {
    Vector3 position = transform.position;
    // The marker takes the prefab's z, so later position deltas compare only x and y.
    position.z = MoveToPrefab.position.z;
    MoveTo = Instantiate(MoveToPrefab, position, transform.rotation) as Transform;
    
    // The first enabled instance registers itself. OnDisable clears the slot only if it still
    // points to this instance.
    if (Ship.MovementInput == null) Ship.MovementInput = this;
    foreach (ShipPart part in Ship.Parts) part.AddMoveShadow();
  }
  
  public override void OnDisable() {
    base.OnDisable();
    if (MoveTo && MoveTo.gameObject) Destroy(MoveTo.gameObject);
    if (Ship.MovementInput == this) Ship.MovementInput = null;
  }
  #endregion
  
  public void UpdateShipInput() {
    bool active = CanOperate;
    // When the part can't operate, the marker is hidden, and the controller gets a zero vector
    // with one iteration instead of a steering request.
    MoveTo.gameObject.SetActiveRecursively(active);
    if (!active) {
      _tc.SetDesiredSRF(Vector3.zero, 1);
      return;
    }
    
    if (Input.GetMouseButton(1)) {
      Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      mousePos.z = MoveTo.position.z;
      // On the frame the button goes down, the marker jumps to the cursor. On later frames while
      // it is held, the marker only turns toward the cursor.
      if (Input.GetMouseButtonDown(1)) MoveTo.position = mousePos;
      else {
        Vector2 deltaPos = mousePos - MoveTo.position;
        float angle = Mathf.Atan2(deltaPos.y, deltaPos.x);
        // Atan2 measures from +x, so subtracting 90 makes the marker's local +y face the cursor. A
        // cursor straight above gives 90 - 90 = 0 degrees.
        Vector3 eulerAngles = new Vector3(0, 0, angle*Mathf.Rad2Deg - 90);
        MoveTo.eulerAngles = eulerAngles;
      }
    } else {
      Vector2 deltaPos = MoveTo.position - transform.position;
      // DeltaAngle gives the shortest signed turn. From 350 to 10 degrees it gives 20, not -340.
      float deltaAngle = Mathf.DeltaAngle(transform.eulerAngles.z, MoveTo.eulerAngles.z) * Mathf.Deg2Rad;
      
      // Rotating by the negative ship angle turns world vectors into ship-local ones. With the
      // ship at 90 degrees, world (0,1) becomes local (1,0).
      float angle = -Ship.transform.eulerAngles.z * Mathf.Deg2Rad;
      float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
      
      Vector2 localDeltaPosition = new Vector2(
        deltaPos.x*cos - deltaPos.y*sin,
        deltaPos.x*sin + deltaPos.y*cos);
      
      // Angular velocity rides in z. The rotation below leaves z unchanged, because it turns about
      // the z axis.
      Vector3 localVelocity = new Vector3(
        Ship.rigidbody.velocity.x, 
        Ship.rigidbody.velocity.y, 
        Ship.rigidbody.angularVelocity.z);
      localVelocity = new Vector3(
        localVelocity.x*cos - localVelocity.y*sin,
        localVelocity.x*sin + localVelocity.y*cos,
        localVelocity.z);
      
      // Passing the negated velocity asks for a push that opposes the current motion, so each
      // returned acceleration acts as braking.
      Vector3 localAccelerations = GetAccelerations(-localVelocity);
      
      // Each term is the braking distance -v²/(2a). With v = 4 and a = -2 it is 4, so a delta of
      // 10 leaves a checkpoint of 6. A zero acceleration skips the term instead of dividing by
      // zero.
      Vector2 checkpointPosition = localDeltaPosition - new Vector2(
        localAccelerations.x == 0 ? 0 : -(localVelocity.x * localVelocity.x) / (2 * localAccelerations.x),
        localAccelerations.y == 0 ? 0 : -(localVelocity.y * localVelocity.y) / (2 * localAccelerations.y));
      float checkpointVelocity = deltaAngle - (localAccelerations.z == 0 ? 0 : -(localVelocity.z * localVelocity.z) / (2 * localAccelerations.z));
      
      Vector3 desiredSRV = new Vector3(
        checkpointPosition.x * VelocityFactor, 
        checkpointPosition.y * VelocityFactor, 
        checkpointVelocity * AngularVelocityFactor);
      _tc.SetDesiredSRV(desiredSRV, SolverIterations);
    }
  }
    
  /// <summary>
  /// For each axis, requests an acceleration of 10 in the sign of `signs` from the controller, and
  /// keeps that axis of the vector it returns. UpdateShipInput calls SetDesiredSRV after this, so
  /// the steering request is the last one sent each update.
  /// </summary>
  private Vector3 GetAccelerations(Vector3 signs) {
    float xSign = Mathf.Sign(signs.x), ySign = Mathf.Sign(signs.y), zSign = Mathf.Sign(signs.z);
    float accX, accY, accZ;
    if (xSign < 0) accX = _tc.SetDesiredSRA(new Vector3(-10f, 0 ,0), 1).x;
    else if (xSign > 0) accX = _tc.SetDesiredSRA(new Vector3(10f, 0 ,0), 1).x;
    else accX = 0f;
    if (ySign < 0) accY = _tc.SetDesiredSRA(new Vector3(0 , -10f, 0), 1).y;
    else if (ySign > 0) accY = _tc.SetDesiredSRA(new Vector3(0, 10f, 0), 1).y;
    else accY = 0f;
    if (zSign < 0) accZ = _tc.SetDesiredSRA(new Vector3(0, 0, -10f), 1).z;
    else if (zSign > 0) accZ = _tc.SetDesiredSRA(new Vector3(0, 0, 10f), 1).z; 
    else accZ = 0f;
    
    return new Vector3(accX, accY, accZ);
  }
}
