using System;
using UnityEngine;

[AddComponentMenu("Weapons/Bullet Turret")]
public class BulletTurret : TurretBase {
	public Bullet BulletPrefab;
	public Transform BulletSpawn;
	
	public float InitialBulletVelocity = 10.0f;
	public float InitialBulletSpin = 10.0f;
	
	[NonSerialized]
	public Vector3 CurVelocity;
	
	[NonSerialized]
	public float BulletSpawnDist;
	
	public override void Awake0() {
		base.Awake0();
		// Distance from the turret pivot to the muzzle, measured once at start-up.
		BulletSpawnDist = Vector3.Distance(transform.position, BulletSpawn.position);
	}
	
	protected override float GetRange () {
		return BulletPrefab.Range;
	}

	protected override Vector3 GetSpawnLoc() {
		return BulletSpawn.position;
	}
	
	protected override Vector3 GetSpawnDirection() {
		float rads = BulletSpawn.eulerAngles.z * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(rads), Mathf.Sin(rads));
	}
	
	protected override void FireWeapon() {
		//Fire last set turret angle
		float rads = BulletSpawn.eulerAngles.z * Mathf.Deg2Rad;
		Vector2 velocity = InitialBulletVelocity * new Vector2(Mathf.Cos(rads), Mathf.Sin(rads));
			
		//Incorporate ship velocity
		Vector2 shipVelocity = Ship.rigidbody != null ? (Vector2)Ship.rigidbody.GetPointVelocity(BulletSpawn.position) : Vector2.zero;
		
		Vector3 bulletVelocity = velocity + shipVelocity;
		
		// The position, rotation and velocity are computed by the sender and passed in the RPC, so
		// every client spawns the same shot.
		networkView.RPC("FireBulletRPC", RPCMode.All, BulletSpawn.position, BulletSpawn.rotation, bulletVelocity);
	}
	
	[RPC]
	void FireBulletRPC(Vector3 spawnPos, Quaternion spawnRot, Vector3 velocity) {
		// Keeps the prefab's z depth, since the sent position carries the turret's z.
		spawnPos.z = BulletPrefab.transform.position.z;
		Bullet b = (Bullet)Bullet.Instantiate(BulletPrefab, spawnPos, spawnRot);
		b.SourceShip = Ship;
		//Partially to make up for some physic weirdness
		b.rigidbody.velocity = velocity;
		b.rigidbody.angularVelocity = new Vector3(0.0f, 0.0f, InitialBulletSpin);
		
		//This is to ensure that the bullet travels at a constant velocity
		//The rigidbody can take a few frames to reach this, but we don't want a speeding up effect
		b.ConstantVelocity = velocity;
		b.ConstantSpin = InitialBulletSpin;
	}
}
