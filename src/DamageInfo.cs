/*
 * Holds the damage amounts and explosion prefab for one kind of hit. The ship overloads act only
 * on the peer that owns the ship's networkView. That peer broadcasts OnPartDamageRPC with the cell
 * and both damages scaled by factor and truncated to int. The collider overload sends only
 * structural damage through OnDamage.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageInfo {
	public GameObject ExplosionPrefab;
	public int OperationalDamage = 10;
	public int StructuralDamage = 10;
	
	public void OnImpact(ShipManager ship, Vector3 contactPos, float factor) {
		if (ship.networkView.isMine) {
			ColRow cr = ship.ColRowAtWorldPoint(contactPos);
			// The cast truncates the result. With OperationalDamage 10 and a per-frame factor of
			// 0.02, the damage is 0.2, which becomes 0.
			ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, cr.Column, cr.Row, (int)(OperationalDamage * factor), (int)(StructuralDamage * factor));
		}
	}
	
	public void OnImpact(CombinedPartCollider cpc, Vector3 contactPos, float factor) {
		if (cpc.Ship.networkView.isMine) {
			ColRow cr = cpc.GetContactColRow(contactPos);
			cpc.Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, cr.Column, cr.Row, (int)(OperationalDamage * factor), (int)(StructuralDamage * factor));
		}
	}
	
	public void OnImpact(Collider c, float factor) {
		c.SendMessage("OnDamage", (int)(StructuralDamage * factor), SendMessageOptions.DontRequireReceiver);
	}
	
	public void CreateExplosion(Vector3 loc) {
		if (ExplosionPrefab != null) {
			GameObject go = (GameObject)GameObject.Instantiate(ExplosionPrefab);
			Vector3 pos = loc;
			// The explosion keeps its prefab's z and takes only x and y from the hit point.
			pos.z = go.transform.position.z;
			go.transform.position = pos;
		}
	}
}
