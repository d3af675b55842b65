using System.Collections.Generic;
using UnityEngine;
using Halfling.Geometry.Dim2;

/// <summary>
/// Sits beside one box collider that ColliderManager made over a rectangle of the ship's part
/// cells, two levels below the ship, and maps points on that box back to those cells.
/// </summary>
[AddComponentMenu("Ship/Combined Part Collider")]
public class CombinedPartCollider : ShipComponent {
	/// <summary>
	/// The cells the box covers, in the ship's grid.
	/// </summary>
	[System.NonSerialized]
	public IntRect Rect;

	/// <summary>
	/// The cell of this box under a world point; a point on the box's surface, which may lie on
	/// the border to the next cell outside, is kept to the box's own cells.
	/// </summary>
	public ColRow GetContactColRow(Vector3 point) {
		ColRow cr = Ship.ColRowAtWorldPoint(point);
		return new ColRow(
			Mathf.Clamp(cr.Column, Rect.Left, Rect.Right - 1),
			Mathf.Clamp(cr.Row, Rect.Bottom, Rect.Top - 1));
	}

	public IEnumerable<ColRow> ColRowGrid() {
		return ColRow.Grid(Rect.X, Rect.Y, Rect.Width, Rect.Height);
	}
}
