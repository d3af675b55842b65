using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("Builder/Builder Shadow")]
public class BuilderShadow : OrderedBehavior {
	public int Column;
	public int Row;
	public int Rotation;

	[NonSerialized]
	public ShipPart OriginalPrefab; // the ShipPart this shadow is based on

	public int Width = 1;
	public int Height = 1;
	private Color _originalColor;

	public void Awake0() {
		// don't render yet
		foreach( Renderer ren in GetComponentsInChildren<Renderer>() ) {
			ren.enabled = false;
		}
	}

	public void Start0() {
		// turn back on
		foreach( Renderer ren in GetComponentsInChildren<Renderer>() ) {
			ren.enabled = true;
		}
		// Reads the shared colour before Update0 writes an instance material, so the tint starts
		// from the prefab colour and not an earlier red.
		_originalColor = renderer.sharedMaterial.color; // this relies on the start order!!
	}

	public void Update0() {
		BoundRotation();

		// Shifts the mouse point by half the span minus one so the cursor sits over the
		// footprint's middle; a 3x1 part is offset by -1 column.
		Vector3 offset = new Vector2( -( GetSRWidth() - 1 ) / 2f, -( GetSRHeight() - 1 ) / 2f );
		Vector3 mousePos = Camera.main.ScreenToWorldPoint( Input.mousePosition ) + offset;
		ColRow cr = BuilderUI.Current.Ship.ColRowAtWorldPoint( mousePos );

		Column = cr.Column;
		Row = cr.Row;

		// offset to sit in the middle
		Vector2 radialOffset = GetSRCenter();
		if( transform.localPosition != (Vector3)radialOffset ) { // avoid updating the transform to minimize order problems
			transform.localPosition = radialOffset;
		}

		// actually have to draw us in the right rotation so it's not just a one-way thing
		if( transform.localEulerAngles.z != Rotation * 90 ) {
			transform.localEulerAngles = new Vector3( 0, 0, Rotation * 90 );
		}
		
		// update overlay color
		bool canPlace = CanPlaceHere();
		Color newColor = _originalColor;
		newColor.a = 0.5f;
		if( !canPlace ) {
			newColor.r = 1;
			newColor.g = 0;
			newColor.b = 0;
		}
		// Setting renderer.material makes a per-object material copy, which keeps shared prefab
		// materials from turning red.
		renderer.material.color = newColor;
	}

	public void OnDrawGizmos() {
		// prohibited
		foreach( ColRow cr in Prohibited() ) {
			Vector2 where = new Vector2( cr.Column + 0.5f, cr.Row + 0.5f );

			Gizmos.color = new Color( 1, 1, 0, 0.5f );
			Gizmos.DrawCube( where, Vector3.one );
		}
	}

	/// <summary>
	/// Folds Rotation into 0..3, so -1 becomes 3 and 5 becomes 1; the quarter-turn maths and the
	/// switch in Prohibited need this range.
	/// </summary>
	public void BoundRotation() {
		while( Rotation < 0 ) {
			Rotation += 4;
		}
		while( Rotation >= 4 ) {
			Rotation -= 4;
		}
	}

	public bool CanPlaceHere() {
		// prohibit placement outside the space
		if( Column < BuilderUI.Current.LeftBorder ) {
			return false;
		}
		// Right and top borders are exclusive: a width-2 part at column 8 fits only if RightBorder
		// is at least 10.
		if( Column + GetSRWidth() > BuilderUI.Current.RightBorder ) {
			return false;
		}
		if( Row < BuilderUI.Current.BottomBorder ) {
			return false;
		}
		if( Row + GetSRHeight() > BuilderUI.Current.TopBorder ) {
			return false;
		}

		// check all (including other builders) parts for ColRow overlaps
		foreach( ColRow cr in Prohibited() ) {
			if( BuilderUI.Current.Ship.Parts.IsProhibited( cr ) ) {
				return false;
			}
		}

		// prohibit placement without a neighbor adjacent
		if( OriginalPrefab.RequireAdjacency ) {
			bool foundAdjacent = false;
			foreach( ColRow cr in AdjacentToGrid() ) {
				if( BuilderUI.Current.Ship.Parts.GetPartAt( cr ) != null ) {
					foundAdjacent = true;
					break;
				}
			}

			if( !foundAdjacent ) {
				return false;
			}
		}

		// part limit
		int partLimit = Constants.Global.GetPartLimit( OriginalPrefab.LimitByType );
		// Zero or less means no limit applies to this type.
		if( partLimit > 0 ) {
			int currentCount = BuilderUI.Current.Ship.Parts.Count( part => part.LimitByType == OriginalPrefab.LimitByType );
			if( currentCount >= partLimit ) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Centre of the rotated footprint; a 2x1 part at column 3 centres at 4.0.
	/// </summary>
	public Vector2 GetSRCenter() {
		int w = GetSRWidth();
		int h = GetSRHeight();
		return new Vector2( Column + w / 2f, Row + h / 2f );
	}

	/// <summary>
	/// Odd rotations turn the part sideways and swap width and height.
	/// </summary>
	public int GetSRWidth() {
		return Rotation % 2 == 0 ? Width : Height;
	}

	public int GetSRHeight() {
		return Rotation % 2 == 0 ? Height : Width;
	}

	public IEnumerable<ColRow> ColRowGrid() {
		return ColRow.Grid( Column, Row, GetSRWidth(), GetSRHeight() );
	}

	public IEnumerable<ColRow> AdjacentToGrid() {
		return ColRow.AdjacentToGrid( Column, Row, GetSRWidth(), GetSRHeight() );
	}

	/// <summary>
	/// Rotation turns each prohibit margin a quarter step; at rotation 1 the prefab's top margin
	/// becomes the left one, and so on round the sides. Yields the footprint first, then each
	/// margin strip along the footprint's full length, with no corner cells.
	/// </summary>
	public IEnumerable<ColRow> Prohibited() {
		int left, top, right, bottom;
		switch( Rotation ) {
		case 1:
			left = OriginalPrefab.ProhibitTop;
			top = OriginalPrefab.ProhibitRight;
			right = OriginalPrefab.ProhibitBottom;
			bottom = OriginalPrefab.ProhibitLeft;
			break;
		case 2:
			left = OriginalPrefab.ProhibitRight;
			top = OriginalPrefab.ProhibitBottom;
			right = OriginalPrefab.ProhibitLeft;
			bottom = OriginalPrefab.ProhibitTop;
			break;
		case 3:
			left = OriginalPrefab.ProhibitBottom;
			top = OriginalPrefab.ProhibitLeft;
			right = OriginalPrefab.ProhibitTop;
			bottom = OriginalPrefab.ProhibitRight;
			break;
		default:
			left = OriginalPrefab.ProhibitLeft;
			top = OriginalPrefab.ProhibitTop;
			right = OriginalPrefab.ProhibitRight;
			bottom = OriginalPrefab.ProhibitBottom;
			break;
		}


		// simulate an extra width cell on each relevant side
		// this is where a neighboring part would actually be

		// start with the actual grid
		foreach( ColRow cr in ColRowGrid() ) {
			yield return cr;
		}

		int srWidth = GetSRWidth();
		int srHeight = GetSRHeight();

		// left and right sims
		for( int r = Row; r < Row + srHeight; r++ ) {
			for( int c = Column - left; c < Column; c++ ) {
				yield return new ColRow( c, r );
			}
			for( int c = Column + srWidth; c < Column + srWidth + right; c++ ) {
				yield return new ColRow( c, r );
			}
		}
		for( int c = Column; c < Column + srWidth; c++ ) {
			// top and bottom sims
			for( int r = Row - bottom; r < Row; r++ ) {
				yield return new ColRow( c, r );
			}
			for( int r = Row + srHeight; r < Row + srHeight + top; r++ ) {
				yield return new ColRow( c, r );
			}
		}
	}
}
