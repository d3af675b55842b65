/*
 * Solves for thruster activation levels that produce a requested SRF vector. In it, x and y are
 * scaled by mass and z by the inertia about z, so z is the rotational part. SetDesiredSRF resets
 * every thruster and then runs SolverIterations greedy passes: it ranks thrusters by how well each
 * one's direction matches the remaining target, then projects that target onto each thruster in
 * turn. It returns the amount it actually achieved. The WRF, SRA, WRA, SRV and WRV variants rotate
 * or scale their input into SRF and call it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[AddComponentMenu("Ship/Thruster Controller")]
public class ThrusterController : ShipComponent {
	/// <summary>
	/// This one static buffer is shared by every instance and cleared on each iteration, so solver
	/// calls must not overlap.
	/// </summary>
	private static readonly List<SortedThruster> _sortedThrusters = new List<SortedThruster>(32);
	
	public int SolverIterations = 3;
	public Vector3 SRFFactors = new Vector3(1, 1, 1);
	
	public Vector3 SetDesiredSRF(Vector3 desiredSRF) {
		ReadOnlyCollection<Thruster> thrusters = Ship.Parts.AllThrusters;
		
		//Reset the thruster activation factors
		foreach (Thruster t in thrusters) {
			// Every activation is cleared first, so a zero request leaves all thrusters off.
			t.ActivationLevel = 0.0f;
		}
		
		if (desiredSRF == Vector3.zero) {
			return Vector3.zero;
		}

		Vector3 originalDesired = desiredSRF;
		
		Vector3[] srfs = new Vector3[thrusters.Count];
		Vector3[] fsrfs = new Vector3[thrusters.Count];
		Vector3[] fsrf_norm = new Vector3[thrusters.Count];
		for (int i = 0; i < thrusters.Count; i++) {
			srfs[i] = thrusters[i].GetSRF();
			fsrfs[i] = FactorSRF(srfs[i], false);
			fsrf_norm[i] = fsrfs[i].normalized;
		}

		// The first pass ranks and projects with z zeroed, so translation is matched first. Later
		// passes include torque, weighted by SRFFactors.
		for (int iteration = 0; iteration < SolverIterations; iteration++) {
			bool first = iteration == 0;
			
			Vector3 srf = FactorSRF(desiredSRF, first);
			Vector3 srf_norm = srf.normalized;
			
			_sortedThrusters.Clear();
			for (int i = 0; i < thrusters.Count; i++) {
				Thruster t = thrusters[i];
				Vector3 thruster_srf = srfs[i];
				Vector3 thruster_fsrf = first ? FactorSRF(srfs[i], true) : fsrfs[i];
				Vector3 thruster_fsrf_norm = first ? thruster_fsrf.normalized : fsrf_norm[i];
				float dist = float.MaxValue;
				// The score is the squared distance between unit directions. It is 0 when the
				// directions are aligned and 4 when they are opposite. A thruster below max is
				// scored on its own direction and one above min on the reverse; a thruster at both
				// limits keeps MaxValue and sorts last.
				if (t.ActivationLevel < t.MaxActivation) {
					dist = (thruster_fsrf_norm-srf_norm).sqrMagnitude;
				}
				if (t.ActivationLevel > t.MinActivation) {
					dist = Mathf.Min(dist, (-thruster_fsrf_norm-srf_norm).sqrMagnitude);
				}
				_sortedThrusters.Add(new SortedThruster(t, thruster_srf, thruster_fsrf, dist));
			}
			
			_sortedThrusters.Sort();
			
			foreach (var st in _sortedThrusters) {
				float old = st.Thruster.ActivationLevel;
				// amt is the projection of the remaining factored target onto this thruster's
				// factored vector. coeff re-reads ActivationLevel, so the amount the property
				// actually stored, not amt, is removed from both remainders.
				float amt = Vector3.Dot(srf, st.FSRF) / st.FSRF.sqrMagnitude;
				st.Thruster.ActivationLevel += amt;
				float coeff = st.Thruster.ActivationLevel - old;
				desiredSRF -= coeff * st.SRF;
				srf -= coeff * st.FSRF;
			}
		}
		
		// The achieved result is the request minus the unfactored part still left over.
		return originalDesired - desiredSRF;
	}

	private struct SortedThruster : IComparable<SortedThruster> {
		public readonly Thruster Thruster;
		public readonly Vector3 SRF;
		public readonly Vector3 FSRF; //Factored SRF
		private readonly float _distToDesired;
		
		public SortedThruster(Thruster thruster, Vector3 srf, Vector3 fsrf, float distToDesired) {
			Thruster = thruster;
			SRF = srf;
			FSRF = fsrf;
			_distToDesired = distToDesired;
		}

		/// <summary>
		/// The sort is ascending, so the best-aligned thrusters are applied first.
		/// </summary>
		public int CompareTo (SortedThruster st) {
			return _distToDesired.CompareTo(st._distToDesired);
		}
	}

	public Vector3 SetDesiredWRF(Vector3 desiredWRF) {
		// This rotates world into ship frame by minus the ship's z angle. With the ship at 90°,
		// world (1,0,0) becomes (0,-1,0). The result is rotated back by the opposite angle.
		float rads = -Ship.transform.eulerAngles.z * Mathf.Deg2Rad;
		float cosVal = Mathf.Cos(rads);
		float sinVal = Mathf.Sin(rads);

		Vector3 desiredSRF = new Vector3(desiredWRF.x * cosVal - desiredWRF.y * sinVal,
		                                 desiredWRF.x * sinVal + desiredWRF.y * cosVal,
		                                 desiredWRF.z);
		Vector3 srf = SetDesiredSRF(desiredSRF);

		cosVal = Mathf.Cos(-rads);
		sinVal = Mathf.Sin(-rads);
		return new Vector3(srf.x * cosVal - srf.y * sinVal, srf.x * sinVal + srf.y * cosVal, srf.z);
	}
	
	public Vector3 SetDesiredSRA(Vector3 desiredSRA) {
		// Force is mass times acceleration, and torque uses the inertia tensor's z component.
		Vector3 desiredSRF = new Vector3(desiredSRA.x * Ship.rigidbody.mass,
		                                 desiredSRA.y * Ship.rigidbody.mass,
		                                 desiredSRA.z * Ship.rigidbody.inertiaTensor.z);
		Vector3 srf = SetDesiredSRF(desiredSRF);
		return new Vector3(srf.x / Ship.rigidbody.mass, srf.y / Ship.rigidbody.mass, srf.z / Ship.rigidbody.inertiaTensor.z);
	}

	public Vector3 SetDesiredWRA(Vector3 desiredWRA) {
		Vector3 desiredWRF = new Vector3(desiredWRA.x * Ship.rigidbody.mass,
		                                 desiredWRA.y * Ship.rigidbody.mass,
		                                 desiredWRA.z * Ship.rigidbody.inertiaTensor.z);
		Vector3 srf = SetDesiredWRF(desiredWRF);
		return new Vector3(srf.x / Ship.rigidbody.mass, srf.y / Ship.rigidbody.mass, srf.z / Ship.rigidbody.inertiaTensor.z);
	}
	
	public void SetDesiredSRV(Vector3 desiredSRV) {
		Vector3 actualSRV = new Vector3(Ship.rigidbody.velocity.x, Ship.rigidbody.velocity.y, Ship.rigidbody.angularVelocity.z);
		float rads = -Ship.transform.eulerAngles.z * Mathf.Deg2Rad; //Always measure from top of ship
		float cosVal = Mathf.Cos(rads);
		float sinVal = Mathf.Sin(rads);
		Vector3 actualSRVRelative = new Vector3(actualSRV.x * cosVal - actualSRV.y * sinVal,
		                                        actualSRV.x * sinVal + actualSRV.y * cosVal,
		                                        actualSRV.z);
		// The velocity gap is used directly as acceleration, and the achieved result is discarded.
		Vector3 desiredSRA = desiredSRV - actualSRVRelative;
		SetDesiredSRA(desiredSRA);
	}
	
	public void SetDesiredWRV(Vector3 desiredWRV) {
		Vector3 actualWRV = new Vector3(Ship.rigidbody.velocity.x, Ship.rigidbody.velocity.y, Ship.rigidbody.angularVelocity.z);
		Vector3 desiredWRA = desiredWRV - actualWRV;
		SetDesiredWRA(desiredWRA);
	}

	private Vector3 FactorSRF(Vector3 srf, bool zeroTorque) {
		return new Vector3(srf.x * SRFFactors.x, srf.y * SRFFactors.y, zeroTorque ? 0.0f : srf.z * SRFFactors.z);
	}
}
