/*
 * Holds the ship's current Target and moves a reticle over it. The first enabled instance
 * registers as Ship.TargetManager. StartShipInput must run before UpdateShipInput, because it
 * creates the reticle that the update moves and toggles.
 */
using UnityEngine;

[AddComponentMenu("Ship/Target Manager")]
public class TargetManager : ShipPartComponent {
  [System.NonSerialized]
  public Target Target;
  public Transform ReticlePrefab;
  private Transform _reticle;
  
  #region Event handlers
  public void OnEnable1() {
    if (Ship.TargetManager == null) Ship.TargetManager = this;
  }
  public override void OnDisable() {
    base.OnDisable();
    if (Ship.TargetManager == this) Ship.TargetManager = null;
  }
  #endregion
  
  public void StartShipInput() {
    _reticle = Instantiate(ReticlePrefab) as Transform;
    _reticle.gameObject.active = false;
  }
  public void UpdateShipInput() {
    // An inoperable part drops its target, which also hides the reticle.
    if (!CanOperate) Target = null;
    if (Target != null) {
      _reticle.gameObject.active = true;
      Vector3 position = Target.transform.position;
      // The reticle keeps its own z and follows only the target's x and y.
      position.z = _reticle.position.z;
      _reticle.position = position;
    } else {
      _reticle.gameObject.active = false;
    }
  }
}
