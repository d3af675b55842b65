/*
 * Holds the ship's box colliders as child objects, each with a CombinedPartCollider, so the ship's
 * rigidbody collides as the shape of its parts. ProcessNewColRows rebuilds them from the part grid;
 * the first enabled manager registers itself as the ship's Colliders.
 */
using System.Collections.Generic;
using UnityEngine;
using Halfling.Geometry.Dim2;

[AddComponentMenu("Ship/Collider Manager")]
public class ColliderManager : ShipComponent {
	private readonly List<CombinedPartCollider> _colliders = new List<CombinedPartCollider>();

	public void OnEnable1() {
		if (Ship.Colliders == null) {
			Ship.Colliders = this;
		}
	}

	public override void OnDisable() {
		base.OnDisable();
		if (Ship.Colliders == this) {
			Ship.Colliders = null;
		}
	}

	/// <summary>
	/// Replaces the colliders with boxes that cover exactly the cells of the ship's parts, on the
	/// layer of the ship's allegiance. Cells are merged into rectangles: each uncovered cell, taken
	/// column by column, grows up its column and then right while the whole span is free. The old
	/// colliders go at once, so a rigidbody added next sees only the new ones.
	/// </summary>
	public void ProcessNewColRows() {
		foreach (var c in _colliders) {
			DestroyImmediate(c.gameObject);
		}
		_colliders.Clear();

		var cells = new SortedDictionary<ColRow, bool>();
		foreach (ShipPart part in Ship.Parts) {
			foreach (var cr in part.ColRowGrid()) {
				cells[cr] = false;
			}
		}

		foreach (var cr in new List<ColRow>(cells.Keys)) {
			if (cells[cr]) {
				continue;
			}
			int height = 1;
			while (IsFree(cells, cr.Column, cr.Row + height)) {
				height++;
			}
			int width = 1;
			while (IsFreeSpan(cells, cr.Column + width, cr.Row, height)) {
				width++;
			}
			foreach (var covered in ColRow.Grid(cr.Column, cr.Row, width, height)) {
				cells[covered] = true;
			}
			AddCollider(new IntRect(cr.Column, cr.Row, width, height));
		}
	}

	private void AddCollider(IntRect rect) {
		var go = new GameObject("Combined Part Collider");
		go.layer = Layers.FirstAllegianceLayer + Ship.Allegiance;
		go.transform.parent = transform;
		go.transform.position = Ship.transform.TransformPoint(new Vector3(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f, 0f));
		go.transform.rotation = Ship.transform.rotation;
		var box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(rect.Width, rect.Height, 1f);
		var cpc = go.AddComponent<CombinedPartCollider>();
		cpc.Ship = Ship;
		cpc.Rect = rect;
		_colliders.Add(cpc);
	}

	private static bool IsFree(SortedDictionary<ColRow, bool> cells, int column, int row) {
		bool covered;
		return cells.TryGetValue(new ColRow(column, row), out covered) && !covered;
	}

	private static bool IsFreeSpan(SortedDictionary<ColRow, bool> cells, int column, int row, int height) {
		for (int r = row; r < row + height; r++) {
			if (!IsFree(cells, column, r)) {
				return false;
			}
		}
		return true;
	}
}
