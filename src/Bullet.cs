/*
 * A projectile that moves at a fixed velocity and spin. OnCollisionEnter handles the first
 * contact: it damages the cell it hit, sets _hitShip and _didOperationalHit, and turns the
 * collider into a trigger if Penetration remains. FixedUpdate0 then measures the distance moved
 * since _prevPos and uses it to charge penetration and scale the per-step damage until Range or
 * Penetration runs out.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[AddComponentMenu("Weapons/Bullet")]
public class Bullet : OrderedBehavior {
	[NonSerialized]
	public Vector3 ConstantVelocity;
	[NonSerialized]
	public float ConstantSpin;
	[NonSerialized]
	public ShipManager SourceShip;
	
	private Vector3 _prevPos;
	private float _distTravelled;
	private ShipManager _hitShip;
	private bool _didOperationalHit;
	
	public float Range = 100.0f;
	
	public DamageInfo HitStructure;
	public DamageInfo HitOperationalPart;
	public DamageInfo PenetratingStructure;
	public DamageInfo PenetratingOperationalPart;
	public DamageInfo FinishedPenetrating;
	
	public float Penetration;

	public void Awake0() {
		_prevPos = transform.position;
	}

	public void FixedUpdate0() {
		Vector3 displacement = transform.position - _prevPos;
		float dist = displacement.magnitude;
		_distTravelled += dist;
		
		// Velocity and spin are reasserted every step so that collisions and physics cannot change
		// the bullet's speed.
		rigidbody.velocity = ConstantVelocity;
		rigidbody.angularVelocity = new Vector3(0.0f, 0.0f, ConstantSpin);
		
		// _hitShip is set only by a collision with a ship's part collider, so this branch handles
		// travel inside a ship.
		if (_hitShip != null) {
			ColRow cr = _hitShip.ColRowAtWorldPoint(transform.position);
			ShipPart p = _hitShip.Parts.GetPartAt(cr);
			if (p != null) {
				if (_distTravelled > Range) {
					FinishedPenetrating.OnImpact(_hitShip, transform.position, 1.0f);
					FinishedPenetrating.CreateExplosion(transform.position);
					Destroy(gameObject);
				} else if (p.HitPoints > 0) {
					// Moving 0.5 units through a part with resistance 2 costs 1 penetration.
					Penetration -= dist * p.PenetrationResistance;
					if (_didOperationalHit) {
						if (Penetration <= 0.0f) {
							FinishedPenetrating.OnImpact(_hitShip, transform.position, 1.0f);
							FinishedPenetrating.CreateExplosion(transform.position);
							Destroy(gameObject);
						} else {
							PenetratingOperationalPart.OnImpact(_hitShip, transform.position, dist);
							PenetratingOperationalPart.CreateExplosion(transform.position);
						}
					} else {
						HitOperationalPart.OnImpact(_hitShip, transform.position, 1.0f);
						HitOperationalPart.CreateExplosion(transform.position);
						_didOperationalHit = true;
						
						//Why continue penetrating through if we're not injuring anything?
						if (Penetration <= 0.0f) {
							Destroy(gameObject);
						}
					}
				} else {
					PenetratingStructure.OnImpact(_hitShip, transform.position, dist);
					PenetratingStructure.CreateExplosion(transform.position);
				}
			} else if (_distTravelled > Range || Penetration <= 0.0f) {
				Destroy(gameObject);
			} else {
				Penetration -= dist;
			}
		} else if (_distTravelled > Range) {
			Destroy(gameObject);
		}
		
		// This must run after the displacement is measured, so that the next step sees only its
		// own movement.
		_prevPos = transform.position;
	}
	
	public void OnCollisionEnter(Collision c) {
		foreach (ContactPoint contact in c.contacts) {
			CombinedPartCollider cpc = contact.otherCollider.GetComponent<CombinedPartCollider>();
			if (cpc != null) {
				// The ShipManager is looked up two levels above the part collider. A friendly or
				// missing ship falls through to the destroy branch.
				_hitShip = cpc.transform.parent.parent.GetComponent<ShipManager>();
				if (_hitShip != null && _hitShip.IsEnemyOf(SourceShip)) {
					ColRow cr = cpc.GetContactColRow(contact.point);
					ShipPart p = _hitShip.Parts.GetPartAt(cr);
					if (p != null) {
						if (p.HitPoints > 0) {
							HitOperationalPart.OnImpact(cpc, contact.point, 1.0f);
							HitOperationalPart.CreateExplosion(contact.point);
							_didOperationalHit = true;
						} else {
							HitStructure.OnImpact(cpc, contact.point, 1.0f);
							HitStructure.CreateExplosion(contact.point);
						}
					}
					
					// As a trigger the bullet passes through the hull, and FixedUpdate0 carries on
					// the penetration. A bullet with no penetration left stops here.
					if (Penetration > 0.0f) {
						collider.isTrigger = true;
					} else {
						Destroy(gameObject);
					}
				} else {
					//If this isn't a part, it's probably a barrier, so just destroy
					HitStructure.CreateExplosion(contact.point);
					Destroy(gameObject);
				}
			} else {
				// Colliders that are not ship parts receive only structural damage through
				// SendMessage, and the bullet is destroyed.
				HitStructure.OnImpact(contact.otherCollider, 1.0f);
				HitStructure.CreateExplosion(contact.point);
				Destroy(gameObject);
			}
			// One collision is one hit, however many contact points it reports.
			break;
		}
	}
}
