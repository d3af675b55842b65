/*
 * Integer grid coordinate used as a key for ship cells. Equality and hashing compare both fields,
 * and ordering sorts by column and then by row. Two static iterators lazily enumerate the cells of
 * a rectangle and the ring of cells bordering it.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using UnityEngine;

[AutoSerializable]
public struct ColRow : IEquatable<ColRow>, IComparable<ColRow>
{
    [Serial]
    public int Column;
    [Serial]
    public int Row;

    public ColRow(int column, int row)
    {
        Column = column;
        Row = row;
    }

    public override bool Equals(object obj)
    {
        if (obj is ColRow)
        {
            return Equals((ColRow)obj);
        }
        else
        {
            return false;
        }
    }

    public bool Equals(ColRow cr)
    {
        return Column == cr.Column
            && Row == cr.Row;
    }

    public override int GetHashCode()
    {
        return Column.GetHashCode()
             ^ Row.GetHashCode();
    }

    /// <summary>
    /// Column takes priority, so {1, 5} sorts before {2, 0}.
    /// </summary>
    public int CompareTo(ColRow cr)
    {
        int colCompare = Column.CompareTo(cr.Column);
        if (colCompare != 0)
        {
            return colCompare;
        }
        else
        {
            return Row.CompareTo(cr.Row);
        }
    }

    public override string ToString()
    {
        return "{" + Column + ", " + Row + "}";
    }

    public Vector2 ToVector()
    {
        return new Vector2(Column, Row);
    }

    /// <summary>
    /// Yields width*height cells column by column; for example, (0, 0, 2, 1) gives {0, 0} then {1,
    /// 0}. A zero or negative width or height yields nothing.
    /// </summary>
    public static IEnumerable<ColRow> Grid(int col, int row, int width, int height)
    {
        for (int c = col; c < col + width; c++)
        {
            for (int r = row; r < row + height; r++)
            {
                yield return new ColRow(c, r);
            }
        }
    }

    /// <summary>
    /// Yields the cells edge-adjacent to the rectangle but not its corners; for example, (0, 0, 1,
    /// 1) gives {0, -1}, {0, 1}, {-1, 0} and {1, 0}.
    /// </summary>
    public static IEnumerable<ColRow> AdjacentToGrid(int col, int row, int width, int height)
    {
        for (int c = col; c < col + width; c++)
        {
            yield return new ColRow(c, row - 1);
            yield return new ColRow(c, row + height);
        }
        for (int r = row; r < row + height; r++)
        {
            yield return new ColRow(col - 1, r);
            yield return new ColRow(col + width, r);
        }
    }

    public static bool operator ==(ColRow cr1, ColRow cr2)
    {
        return cr1.Equals(cr2);
    }

    public static bool operator !=(ColRow cr1, ColRow cr2)
    {
        return !cr1.Equals(cr2);
    }
}
