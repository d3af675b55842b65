/*
 * Registers every enabled Target in a shared static list and gives turrets a reusable info object
 * reporting liveness, position and a lead-corrected aim point. For bullet turrets the aim point
 * and its squared distance are cached, and GetTargetInfo clears that cache, so each call starts a
 * fresh prediction while repeated queries reuse it.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Misc/Target")]
public class Target : OrderedBehavior {
	private class TargetInfo : TurretBase.TargetInfo {
		private readonly Target _target;
		private Vector3? _correctedPos;
		private float? _squareDistance;

		public TargetInfo(Target target) {
			_target = target;
		}

		public override bool IsAlive {
			get {
				// Unity's overloaded null check also treats a destroyed Target as dead.
				return _target != null;
			}
		}

		public override Vector3 Position {
			get {
				return _target.transform.position;
			}
		}

		public override Vector3 GetCorrectedPos(TurretBase turret) {
			var bulletTurret = turret as BulletTurret;
			if (bulletTurret != null) {
				if (_correctedPos == null) {
					// Flight time is distance minus spawn offset over bullet speed, and the target
					// is pushed ahead by relative velocity times that time; two refinement passes
					// then measure distance to the predicted point instead. Example: 100 units
					// away, spawn offset 2, speed 49 gives 2 s, so a relative velocity of (5,0,0)
					// moves the aim 10 units.
					float dist = Vector3.Distance(_target.transform.position, turret.transform.position) - bulletTurret.BulletSpawnDist;
					var relativeVelocity = _target.rigidbody.velocity - bulletTurret.CurVelocity;
					_correctedPos = _target.transform.position + (relativeVelocity * (dist / bulletTurret.InitialBulletVelocity));
					for (int i = 0; i < 2; i++) {
						dist = Vector3.Distance(_correctedPos.Value, turret.transform.position) - bulletTurret.BulletSpawnDist;
						_correctedPos = _target.transform.position + (relativeVelocity * (dist / bulletTurret.InitialBulletVelocity));
					}
				}
				return _correctedPos.Value;
			} else {
				return _target.transform.position;
			}
		}

		public override float GetSquareDistance(TurretBase turret) {
			if (_squareDistance == null) {
				_squareDistance = (GetCorrectedPos(turret) - turret.transform.position).sqrMagnitude;
			}
			return _squareDistance.Value;
		}

		public override void Reset() {
			_correctedPos = null;
			_squareDistance = null;
		}
	}

	private static readonly List<Target> _allTargets = new List<Target>();
	public static System.Collections.ObjectModel.ReadOnlyCollection<Target> AllTargets {
		get {
			return _allTargets.AsReadOnly();
		}
	}

	private TargetInfo _targetInfo;

	public void Awake0() {
		_targetInfo = new TargetInfo(this);
	}

	public void OnEnable0() {
		_allTargets.Add(this);
	}

	public override void OnDisable() {
		base.OnDisable();
		_allTargets.Remove(this);
	}

	public TurretBase.TargetInfo GetTargetInfo() {
		_targetInfo.Reset();
		return _targetInfo;
	}
}
