using System;

/// <summary>
/// A node of a person's path over a ship: either a plain grid cell, or a whole part. A part node
/// made with isStart is a start node that is left from any cell of the part; otherwise it is an
/// end node that is reached by standing on any cell of the part. A part node's ColRow is the part's
/// bottom-left cell.
/// </summary>
public struct PathNode : IEquatable<PathNode>
{
	public readonly ColRow ColRow;

	public readonly ShipPart StartPart;

	public readonly ShipPart EndPart;

	public PathNode(ColRow colRow)
	{
		ColRow = colRow;
		StartPart = null;
		EndPart = null;
	}

	public PathNode(ShipPart part, bool isStart = false)
	{
		ColRow = new ColRow(part.Column, part.Row);
		StartPart = isStart ? part : null;
		EndPart = isStart ? null : part;
	}

	public override bool Equals(object obj)
	{
		return obj is PathNode && Equals((PathNode)obj);
	}

	public bool Equals(PathNode node)
	{
		return ColRow == node.ColRow
			&& StartPart == node.StartPart
			&& EndPart == node.EndPart;
	}

	public override int GetHashCode()
	{
		return ColRow.GetHashCode();
	}

	public static bool operator ==(PathNode node1, PathNode node2)
	{
		return node1.Equals(node2);
	}

	public static bool operator !=(PathNode node1, PathNode node2)
	{
		return !node1.Equals(node2);
	}
}
