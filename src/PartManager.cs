/*
 * Keeps a ship's parts in a list plus a map from grid cell to part, and the two must stay in step:
 * AddPart and RemovePart update both, along with the thrusters, the ammo lists and the rigidbody.
 * It is also the node provider that people pathfind over: plain cells of parts, and whole parts as
 * start or end nodes. The first enabled manager registers itself as the ship's Parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Halfling.Geometry.Dim2;
using Halfling.Pathfinding;

[AddComponentMenu("Ship/Part Manager")]
public class PartManager : ShipComponent, IEnumerable<ShipPart>, INodeProvider<PathNode> {
	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

	/// <summary>
	/// How many paths all people together may search for in one frame; the rest wait a frame.
	/// </summary>
	public int MaxPathfindsPerFrame = 4;

	private readonly List<ShipPart> _parts = new List<ShipPart>();
	private readonly Dictionary<ColRow, ShipPart> _partMap = new Dictionary<ColRow, ShipPart>();
	private readonly List<Thruster> _thrusters = new List<Thruster>();
	private readonly List<ShipPart> _partsSupplyingAmmo = new List<ShipPart>();
	private readonly List<ShipPart> _partsUsingAmmo = new List<ShipPart>();
	private readonly List<ShipPart> _partsNeedingRepairs = new List<ShipPart>();
	/// <summary>
	/// Made on first use and kept when the part on the cell goes, so people whose paths cross the
	/// cell can still take their traffic back off it.
	/// </summary>
	private readonly Dictionary<ColRow, TrafficInfo> _traffic = new Dictionary<ColRow, TrafficInfo>();

	public int Count { get { return _parts.Count; } }

	public ReadOnlyCollection<Thruster> AllThrusters { get {
		return _thrusters.AsReadOnly();
	} }

	public ReadOnlyCollection<ShipPart> PartsSupplyingAmmo { get {
		return _partsSupplyingAmmo.AsReadOnly();
	} }

	public ReadOnlyCollection<ShipPart> PartsNeedingRepairs { get {
		return _partsNeedingRepairs.AsReadOnly();
	} }

	public AStarPathfinder<PathNode> Pathfinder { get; private set; }

	public void Awake0() {
		Pathfinder = new AStarPathfinder<PathNode>(this);
	}

	public void OnEnable1() {
		if (Ship.Parts == null) {
			Ship.Parts = this;
		}
	}

	public override void OnDisable() {
		base.OnDisable();
		if (Ship.Parts == this) {
			Ship.Parts = null;
		}
	}

	/// <summary>
	/// Created without awake or enable so the part knows its ship, cell, rotation and prefab in its
	/// first stage calls; its OnEnable2 then adds it here.
	/// </summary>
	public void InstantiatePart(ShipPart prefab, int column, int row, int rotation) {
		var newPart = (ShipPart)OrderedBehavior.InstantiateWithoutAwakeEnable(prefab, transform);
		foreach (var i in newPart.GetComponentsInChildren<ShipComponent>()) {
			i.Ship = Ship;
		}
		newPart.Column = column;
		newPart.Row = row;
		newPart.Rotation = rotation;
		newPart.OriginalPrefab = prefab;
		newPart.UpdateTransform();
		OrderedBehavior.AwakeEnableInOrder(newPart);
	}

	/// <summary>
	/// An operable part joins the ammo lists here, since a part that can operate from the start
	/// (no crew needed) never sees the change that would add it; a damaged part that a split moves
	/// here joins the repair list.
	/// </summary>
	public void AddPart(ShipPart part) {
		if (part == null) {
			throw new ArgumentNullException("part");
		}
		if (_parts.Contains(part)) {
			throw new InvalidOperationException(
				"PartManager already contains part " + part.name + ".");
		}
		_parts.Add(part);
		foreach (var cr in part.ColRowGrid()) {
			_partMap[cr] = part;
		}
		foreach (var i in part.GetComponentsInChildren<ShipComponent>()) {
			i.Ship = Ship;
		}
		_thrusters.AddRange(part.GetComponentsInChildren<Thruster>());
		if (part.CanOperate) {
			if (part.MaxAmmo > 0 && !_partsUsingAmmo.Contains(part)) {
				_partsUsingAmmo.Add(part);
			}
			if (part.IsAmmoSupplier && !_partsSupplyingAmmo.Contains(part)) {
				_partsSupplyingAmmo.Add(part);
			}
		}
		if (!part.IsRepairSupplier
		 && (part.HitPoints < part.OriginalPrefab.HitPoints || part.StructurePoints < part.OriginalPrefab.StructurePoints)) {
			AddPartNeedingRepairs(part);
		}
		Ship.SignalResetRigidbody();
		UpdateAmmoSuppliers();
	}

	public void RemovePart(ShipPart part) {
		if (part == null) {
			throw new ArgumentNullException("part");
		}
		if (!_parts.Contains(part)) {
			throw new InvalidOperationException(
				"PartManager does not contain part " + part.name + ".");
		}
		_parts.Remove(part);
		foreach (var cr in part.ColRowGrid()) {
			_partMap.Remove(cr);
		}
		foreach (var t in part.GetComponentsInChildren<Thruster>()) {
			_thrusters.Remove(t);
		}
		_partsSupplyingAmmo.Remove(part);
		_partsNeedingRepairs.Remove(part);
		// Off the grid the part finds no path to any supplier, so this drops its supplier and
		// leaves that supplier's user list.
		if (_partsUsingAmmo.Remove(part)) {
			part.UpdateCurrentAmmoSupplier();
		}
		Ship.SignalResetRigidbody();
		// A destroyed part leaves the grid only once its Destroy is carried out, which can be after
		// the split it signalled has already looked, so the split is signalled again once it is
		// gone. The builder keeps cut-off parts and marks them instead.
		if (GameLogic.Current != null) {
			Ship.SignalSplitNonContiguousParts();
		}
		UpdateAmmoSuppliers();
	}

	public ShipPart GetPartAt(ColRow cr) {
		ShipPart part;
		_partMap.TryGetValue(cr, out part);
		return part;
	}

	public ShipPart GetPartAt(int column, int row) {
		return GetPartAt(new ColRow(column, row));
	}

	public bool HasPartAt(ColRow cr) {
		return _partMap.ContainsKey(cr);
	}

	/// <summary>
	/// True when the cell is one of any part's Prohibited() cells: its own cells or its margins.
	/// </summary>
	public bool IsProhibited(ColRow cr) {
		foreach (var part in _parts) {
			foreach (var prohibited in part.Prohibited()) {
				if (prohibited == cr) {
					return true;
				}
			}
		}
		return false;
	}

	public float GetTotalMass() {
		float mass = 0f;
		foreach (var part in _parts) {
			mass += part.Mass;
		}
		return mass;
	}

	public void GetPartsNotInSet(HashSet<ShipPart> set, List<ShipPart> partsNotInSet) {
		foreach (var part in _parts) {
			if (!set.Contains(part)) {
				partsNotInSet.Add(part);
			}
		}
	}

	public void AddPartSupplyingAmmo(ShipPart part) {
		if (!_partsSupplyingAmmo.Contains(part)) {
			_partsSupplyingAmmo.Add(part);
			UpdateAmmoSuppliers();
		}
	}

	public void RemovePartSupplyingAmmo(ShipPart part) {
		if (_partsSupplyingAmmo.Remove(part)) {
			UpdateAmmoSuppliers();
		}
	}

	public void AddPartUsingAmmo(ShipPart part) {
		if (!_partsUsingAmmo.Contains(part)) {
			_partsUsingAmmo.Add(part);
		}
		part.UpdateCurrentAmmoSupplier();
	}

	public void RemovePartUsingAmmo(ShipPart part) {
		_partsUsingAmmo.Remove(part);
	}

	public void AddPartNeedingRepairs(ShipPart part) {
		if (!_partsNeedingRepairs.Contains(part)) {
			_partsNeedingRepairs.Add(part);
		}
	}

	public void RemovePartNeedingRepairs(ShipPart part) {
		_partsNeedingRepairs.Remove(part);
	}

	public TrafficInfo GetTrafficAt(ColRow cr) {
		TrafficInfo traffic;
		if (!_traffic.TryGetValue(cr, out traffic)) {
			traffic = new TrafficInfo();
			_traffic.Add(cr, traffic);
		}
		return traffic;
	}

	/// <summary>
	/// Counts against the per-frame cap in GameLogic.PathfindsThisFrame, which GameLogic.Update0
	/// resets; false means wait for the next frame.
	/// </summary>
	public bool GetPathfindPermission() {
		if (GameLogic.Current.PathfindsThisFrame < MaxPathfindsPerFrame) {
			GameLogic.Current.PathfindsThisFrame++;
			return true;
		}
		return false;
	}

	/// <summary>
	/// A cell leads to the edge-adjacent cells that hold parts and to the end node of its own part;
	/// a start node leads to its part's cells; an end node leads nowhere.
	/// </summary>
	public IEnumerable<PathNode> GetAdjacentNodes(PathNode node) {
		if (node.EndPart != null) {
			yield break;
		}
		if (node.StartPart != null) {
			foreach (var cr in node.StartPart.ColRowGrid()) {
				if (GetPartAt(cr) == node.StartPart) {
					yield return new PathNode(cr);
				}
			}
			yield break;
		}
		var part = GetPartAt(node.ColRow);
		if (part != null) {
			yield return new PathNode(part);
		}
		foreach (var cr in ColRow.AdjacentToGrid(node.ColRow.Column, node.ColRow.Row, 1, 1)) {
			if (HasPartAt(cr)) {
				yield return new PathNode(cr);
			}
		}
	}

	/// <summary>
	/// Stepping into or out of a part node is free. A step between cells costs half a cell on each
	/// of the two, each half divided by its part's PersonTravelSpeed and raised by the traffic
	/// coming against the step's direction there.
	/// </summary>
	public double GetDistanceBetween(PathNode node1, PathNode node2) {
		if (node1.StartPart != null || node1.EndPart != null || node2.StartPart != null || node2.EndPart != null) {
			return 0.0;
		}
		var dir = TrafficInfo.DirectionFromVector(node2.ColRow.ToVector() - node1.ColRow.ToVector());
		return GetHalfStepCost(node1.ColRow, dir) + GetHalfStepCost(node2.ColRow, dir);
	}

	/// <summary>
	/// Cells between the nearest cells of the two nodes (a part node covering its part), so 0 for a
	/// cell inside an end part and 1 for neighbouring cells.
	/// </summary>
	public double EstimateDistanceBetween(PathNode node1, PathNode node2) {
		IntRect rect1 = GetNodeRect(node1);
		IntRect rect2 = GetNodeRect(node2);
		int dx = Mathf.Max(0, Mathf.Max(rect2.Left - rect1.Right + 1, rect1.Left - rect2.Right + 1));
		int dy = Mathf.Max(0, Mathf.Max(rect2.Bottom - rect1.Top + 1, rect1.Bottom - rect2.Top + 1));
		return dx + dy;
	}

	public IEnumerator<ShipPart> GetEnumerator() {
		return _parts.GetEnumerator();
	}

	private void UpdateAmmoSuppliers() {
		foreach (var part in new List<ShipPart>(_partsUsingAmmo)) {
			part.UpdateCurrentAmmoSupplier();
		}
	}

	private double GetHalfStepCost(ColRow cr, TrafficDirection dir) {
		var part = GetPartAt(cr);
		if (part == null) {
			return 0.5;
		}
		TrafficInfo traffic;
		float against = _traffic.TryGetValue(cr, out traffic) ? traffic.GetTrafficAgainst(dir) : 0f;
		return 0.5 * (1.0 + against) / part.PersonTravelSpeed;
	}

	private static IntRect GetNodeRect(PathNode node) {
		if (node.StartPart != null) {
			return node.StartPart.IntRect;
		}
		if (node.EndPart != null) {
			return node.EndPart.IntRect;
		}
		return new IntRect(node.ColRow.Column, node.ColRow.Row, 1, 1);
	}
}
