/*
 * A turret whose FireWeapon sends an RPC to every peer. Each peer then either re-energizes the
 * beam it already has or spawns a new one under BeamParent, so a turret keeps at most one beam
 * while firing continues.
 */
using System;
using UnityEngine;

[AddComponentMenu("Weapons/Beam Turret")]
public class BeamTurret : TurretBase {
	public Beam BeamPrefab;
	public Transform BeamParent;
	
	private Beam _curBeam;

	protected override float GetRange () {
		return BeamPrefab.Range;
	}

	protected override Vector3 GetSpawnLoc() {
		return BeamParent.position;
	}
	
	protected override Vector3 GetSpawnDirection() {
		// Adding 90° turns the angle toward BeamParent's local +Y, the axis the beam fires along.
		float rads = (BeamParent.eulerAngles.z + 90) * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(rads), Mathf.Sin(rads));
	}

	protected override void FireWeapon () {
		networkView.RPC("FireBeamRPC", RPCMode.All);
	}
	
	[RPC]
	void FireBeamRPC() {
		if (_curBeam != null) {
			_curBeam.ReEnergize();
		} else {
			_curBeam = (Beam)Beam.Instantiate(BeamPrefab);
			_curBeam.transform.parent = BeamParent;
			_curBeam.transform.localPosition = Vector3.zero;
			_curBeam.transform.localRotation = Quaternion.identity;
			_curBeam.SourceShip = Ship;
		}
	}
}
