/*
 * Runs a turret that picks a target, turns toward it and fires. Each Update0 chooses a target with
 * FindBestTarget. It then turns the turret at no more than RotationSpeed degrees per second toward
 * a lead-corrected aim angle. It fires once reloaded, with enough ammo, a target present and the
 * aim within FireAngleThreshold. The TargetManager's target is preferred when it is in range, in
 * the arc and unobstructed. Otherwise the closest target in Target.AllTargets that meets the same
 * tests is used.
 */
using UnityEngine;

[AddComponentMenu("Ship/Weapon Turret")]
public class WeaponTurret : ShipPartComponent {
  public Bullet BulletPrefab;
  public Transform BulletSpawn;
  
  public float RotationArc = 360;
  public float RotationSpeed = 360;
  public float FireAngleThreshold = 1;
  public float ReloadTime = 1;
  public float InitialBulletVelocity = 10;
  
  public int AmmoUsedPerShot = 1;
  
  private float _naturalRotation;
  private float _reloadTimeRemaining;
  
  // Event handlers
  public void Awake0() {
    // The starting local angle is where the turret rests with no target, and it is the centre of
    // its firing arc.
    _naturalRotation = transform.localEulerAngles.z;
  }
  public void Update0() {
    if (!CanOperate) return;
    
    Target target = FindBestTarget();
    
    float desiredRotation = FindDesiredRotation(target);
    Vector3 eulerAngles = transform.localEulerAngles;
    eulerAngles.z = Mathf.MoveTowardsAngle(
      eulerAngles.z, desiredRotation, RotationSpeed*Time.deltaTime);
    transform.localEulerAngles = eulerAngles;
    
    // Reload counts down only in the else branch. When reloaded but without a target, the timer
    // stays at 0 and the turret fires as soon as it lines up.
    if (_reloadTimeRemaining <= 0 && AmmoUsedPerShot <= Part.CurAmmo) {
      // Fires only at a target, once within FireAngleThreshold degrees of the angle to it.
      if (target != null && Mathf.Abs(Mathf.DeltaAngle(desiredRotation, eulerAngles.z)) <= FireAngleThreshold) {
        Bullet bullet = Instantiate(BulletPrefab, 
            BulletSpawn.position, 
            BulletSpawn.rotation) as Bullet;
        bullet.SourceShip = Ship;
        // Bullets travel along their local +x direction at InitialBulletVelocity.
        float angle = bullet.transform.eulerAngles.z * Mathf.Deg2Rad;
        Vector2 bulletVelocity = InitialBulletVelocity * 
            new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        bullet.rigidbody.velocity = bulletVelocity;
            
        _reloadTimeRemaining = ReloadTime;
        Part.AddAmmo(-AmmoUsedPerShot);
      }
    } else {
      _reloadTimeRemaining -= Time.deltaTime;
      // The clamp keeps the timer from going negative while idle.
      _reloadTimeRemaining = Mathf.Max(0, _reloadTimeRemaining);
    }
  }
  
  // Methods
  private float FindDesiredRotation(Target target) {
    if (target != null) {
      Vector2 correctedTargetPos = GetCorrectedTargetPos(target);
      // The point is converted into the parent's space, so the angle matches localEulerAngles.z.
      Vector2 localTargetPos = (Vector2)transform.parent.InverseTransformPoint(correctedTargetPos);
      return Mathf.Atan2(localTargetPos.y, localTargetPos.x) * Mathf.Rad2Deg;
    } else {
      return _naturalRotation; 
    }
  }
  
  private Target FindBestTarget() {
    // Squared distances avoid square roots. A range of 5 is compared against 25.
    float maxSqrMagnitude = BulletPrefab.Range * BulletPrefab.Range;
    
    if (Ship.TargetManager != null && Ship.TargetManager.Target != null) {
      Vector2 targetPos = GetCorrectedTargetPos(Ship.TargetManager.Target);
      float sqrMagnitude = (targetPos - (Vector2)transform.position).sqrMagnitude;
      if (sqrMagnitude < maxSqrMagnitude && 
          IsTargetInArc(targetPos) && 
          !IsPathToTargetBlocked(Ship.TargetManager.Target, targetPos)) {
        return Ship.TargetManager.Target;
      }
    }
        
    Target closestTarget = null;
    float closestSqrMagnitude = float.MaxValue;
    foreach (Target target in Target.AllTargets) {
      Vector2 targetPos = GetCorrectedTargetPos(target);
      float sqrMagnitude = (targetPos - (Vector2)transform.position).sqrMagnitude;
      if (sqrMagnitude < maxSqrMagnitude && 
          sqrMagnitude < closestSqrMagnitude && 
          IsTargetInArc(targetPos) && 
          !IsPathToTargetBlocked(target, targetPos)) {
        closestTarget = target;
        closestSqrMagnitude = sqrMagnitude;
      }
    }
    return closestTarget;
  }
  private bool IsTargetInArc(Vector2 correctedTargetPos) {
    Vector2 localTargetPos = (Vector2)transform.parent.InverseTransformPoint(correctedTargetPos);
    float angleToTarget = Mathf.Atan2(localTargetPos.y, localTargetPos.x) * Mathf.Rad2Deg;
    // An arc of 90 allows targets up to 45 degrees either side of the rest angle.
    return Mathf.Abs(Mathf.DeltaAngle(_naturalRotation, angleToTarget)) <= RotationArc/2;
  }
  private bool IsPathToTargetBlocked(Target target, Vector2 correctedTargetPos) {
    RaycastHit hit;
    // The Vector2 end point becomes a Vector3 with z 0.
    if (Physics.Linecast(BulletSpawn.position, correctedTargetPos, out hit)) {
      // The path counts as blocked when the first collider hit has no Target component or a
      // different one. Hitting the target itself counts as clear.
      return hit.collider.GetComponent<Target>() != target;
    }
    return false;
  }
  /// <summary>
  /// Leads the target by its velocity times the bullet's flight time. At a distance of 20 and a
  /// speed of 10, it aims 2 seconds ahead.
  /// </summary>
  private Vector2 GetCorrectedTargetPos(Target target) {
    float distance = Vector2.Distance(
        target.transform.position, transform.position);
    return (Vector2)(target.transform.position +
        target.rigidbody.velocity*(distance/InitialBulletVelocity));
  }
}
