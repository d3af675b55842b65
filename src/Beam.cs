/*
 * A beam weapon that lasts Duration seconds from its start or its most recent ReEnergize. Each
 * physics step FixedUpdate0 casts a ray along the beam's local +Y axis, damages what it hits and
 * stores in _extendDist how far the beam carried on into an enemy ship. Each frame Update0 casts
 * the same ray again, adds _extendDist and sizes the sprite to reach that point. The visible
 * length can therefore trail the damage by up to one physics step.
 */
using UnityEngine;

[AddComponentMenu("Weapons/Beam")]
public class Beam : OrderedBehavior {
	public float Range = 100.0f;
	public float Duration = 1.0f;
	public float MinBeamWidth = 1.0f;
	public float MaxBeamWidth = 2.0f;
	public float BeamWidthCycle = 1.0f;
	
	public DamageInfo HitStructure;
	public DamageInfo HitOperationalPart;
	public DamageInfo PenetratingStructure;
	public DamageInfo PenetratingOperationalPart;
	public DamageInfo FinishedPenetrating;
	public float Penetration;
	
	public Transform BeamSprite;
	
	[System.NonSerialized]
	public ShipManager SourceShip;
	
	private float _startTime;
	private float _extendDist;
	
	private const int VisibilityMask = -268431360;
	
	public void Start0() {
		_startTime = Time.time;
	}
	
	public void Update0() {
		// The beam destroys itself once more than Duration seconds have passed since _startTime,
		// and ReEnergize pushes _startTime forward.
		if (Time.time - Duration > _startTime) {
			Destroy(gameObject);
			return;
		}
		
		float dist = Range;
		Vector3 dir = transform.TransformDirection(0.0f, 1.0f, 0.0f);
		RaycastHit rh;
		if (Physics.Raycast(transform.position, dir, out rh, Range, VisibilityMask)) {
			dist = rh.distance;
		}
		dist += _extendDist;
		
		// With the scale's y set to dist, centring the sprite at dist/2 makes it span from the
		// beam origin to the end point, for a sprite one unit tall centred on its pivot.
		Vector3 pos = new Vector3(0.0f, dist/2.0f, 0.0f);
		// lerpVal swings between 0 and 1 once every BeamWidthCycle seconds. With a cycle of 1, t =
		// 0.25 gives sin(π/2) = 1, so the width is MaxBeamWidth, and t = 0.75 gives MinBeamWidth.
		float lerpVal = (Mathf.Sin(Time.time * Mathf.PI * 2.0f / BeamWidthCycle) + 1) / 2.0f;
		float width = Mathf.Lerp(MinBeamWidth, MaxBeamWidth, lerpVal);
		Vector3 scale = new Vector3(width, dist, 1.0f);
		
		BeamSprite.localPosition = pos;
		BeamSprite.localScale = scale;
	}
	
	public void FixedUpdate0() {
		Vector3 dir = transform.TransformDirection(0.0f, 1.0f, 0.0f);
		RaycastHit rh;
		if (Physics.Raycast(transform.position, dir, out rh, Range, VisibilityMask)) {
			CombinedPartCollider cpc = rh.collider.GetComponent<CombinedPartCollider>();
			if (cpc != null) {
				// Passing Range minus the hit distance as the remaining range stops penetration
				// from carrying past the beam's total Range.
				_extendDist = HitShip(cpc, rh.point, Penetration, Range - rh.distance, dir);
			} else {
				HitCollider(rh.collider, rh.point);
				_extendDist = 0.0f;
			}
		} else {
			_extendDist = 0.0f;
		}
	}
	
	public void ReEnergize() {
		_startTime = Time.time;
	}
	
	private const float StepSize = 0.1f;
	
	/// <summary>
	/// Damages the cell under the contact point, then steps inward StepSize at a time until
	/// penetration or range runs out. A live part costs StepSize × PenetrationResistance, an empty
	/// cell costs StepSize and a destroyed part costs nothing. With Penetration 1 and resistance 2,
	/// that is 1 / (0.1 × 2) = 5 steps through live parts.
	/// </summary>
	private float HitShip(CombinedPartCollider cpc, Vector2 loc, float penetrationRemaining, float rangeRemaining, Vector2 direction) {
		// Against a friendly ship only the explosion is shown, and returning 0 keeps the beam
		// drawn up to the surface.
		if (!cpc.Ship.IsEnemyOf(SourceShip)) {
			//Beams do not damage friendlies
			HitStructure.CreateExplosion(loc);
			return 0.0f;
		}
		
		bool didOperationalHit = false;
		ColRow cr = cpc.GetContactColRow(loc);
		Vector2 normDir = direction.normalized;
		ShipPart p = cpc.Ship.Parts.GetPartAt(cr);
		if (p != null) {
			if (p.HitPoints > 0) {
				HitOperationalPart.OnImpact(cpc, loc, Time.deltaTime);
				HitOperationalPart.CreateExplosion(loc);
				didOperationalHit = true;
			} else {
				HitStructure.OnImpact(cpc, loc, Time.deltaTime);
				HitStructure.CreateExplosion(loc);
			}
		}
		
		float distanceTraveled = 0.0f;
		//Do penetration raycast
		while (penetrationRemaining > 0.0f && rangeRemaining > 0.0f) {
			loc += normDir * StepSize;
			rangeRemaining -= StepSize;
			distanceTraveled += StepSize;
			cr = cpc.Ship.ColRowAtWorldPoint(loc);
			p = cpc.Ship.Parts.GetPartAt(cr);
			if (p != null) {
				// Running out of range while inside a part ends with the finishing effect, and no
				// penetration is charged for that step.
				if (rangeRemaining <= 0.0f) {
					FinishedPenetrating.OnImpact(cpc.Ship, loc, Time.deltaTime);
					FinishedPenetrating.CreateExplosion(loc);
				} else if (p.HitPoints > 0) {
					penetrationRemaining -= StepSize * p.PenetrationResistance;
					// If the first contact missed any live part, the next live part reached takes
					// the full HitOperationalPart damage instead of the per-step penetrating
					// damage.
					if (didOperationalHit) {
						if (penetrationRemaining <= 0.0f) {
							FinishedPenetrating.OnImpact(cpc.Ship, loc, Time.deltaTime);
							FinishedPenetrating.CreateExplosion(loc);
						} else {
							PenetratingOperationalPart.OnImpact(cpc.Ship, loc, Time.deltaTime * StepSize);
							PenetratingOperationalPart.CreateExplosion(loc);
						}
					} else {
						HitOperationalPart.OnImpact(cpc.Ship, loc, Time.deltaTime);
						HitOperationalPart.CreateExplosion(loc);
						didOperationalHit = true;
					}
				} else {
					PenetratingStructure.OnImpact(cpc.Ship, loc, Time.deltaTime * StepSize);
					PenetratingStructure.CreateExplosion(loc);
				}
			} else {
				penetrationRemaining -= StepSize;
			}
		}
		
		// The total includes steps through empty cells, so the visible beam can extend beyond the
		// ship's hull.
		return distanceTraveled;
	}
	
	private void HitCollider(Collider c, Vector2 loc) {
		HitStructure.OnImpact(c, Time.deltaTime);
		HitStructure.CreateExplosion(loc);
	}
}
