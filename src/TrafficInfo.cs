/*
 * Holds the traffic level of one cell in each of four directions. Helpers classify a movement
 * vector into one of those directions and decide whether two directions share an axis. People add
 * and remove traffic through the indexer and use the helpers to judge congestion with neighbours.
 */
using System;
using UnityEngine;

public class TrafficInfo
{
    #region Properties
    public float Left { get; set; }
    public float Right { get; set; }
    public float Down { get; set; }
    public float Up { get; set; }
    /// <summary>
    /// Maps a direction to its field; None or any other value throws NotSupportedException, so
    /// callers must not index with None.
    /// </summary>
    public float this[TrafficDirection dir]
    {
        get
        {
            switch (dir)
            {
                case TrafficDirection.Left:
                    return Left;
                case TrafficDirection.Right:
                    return Right;
                case TrafficDirection.Down:
                    return Down;
                case TrafficDirection.Up:
                    return Up;
                default:
                    throw new NotSupportedException(dir.ToString());
            }
        }
        set
        {
            switch (dir)
            {
                case TrafficDirection.Left:
                    Left = value;
                    break;
                case TrafficDirection.Right:
                    Right = value;
                    break;
                case TrafficDirection.Down:
                    Down = value;
                    break;
                case TrafficDirection.Up:
                    Up = value;
                    break;
                default:
                    throw new NotSupportedException(dir.ToString());
            }
        }
    }

    #endregion

    public void AddToAll(float amount)
    {
        // Shifts all four directions by the same amount; a negative amount lowers them.
        Left += amount;
        Right += amount;
        Down += amount;
        Up += amount;
    }

    /// <summary>
    /// Returns the traffic flowing the opposite way; for example, Left reads Right.
    /// </summary>
    public float GetTrafficAgainst(TrafficDirection dir)
    {
        switch (dir)
        {
            case TrafficDirection.Left:
                return Right;
            case TrafficDirection.Right:
                return Left;
            case TrafficDirection.Down:
                return Up;
            case TrafficDirection.Up:
                return Down;
            default:
                throw new NotSupportedException(dir.ToString());
        }
    }

    /// <summary>
    /// Picks the dominant axis and its sign: (-3, 1) gives Left and (0, 2) gives Up. Equal
    /// magnitudes, including the zero vector and exact diagonals such as (1, 1), give None.
    /// </summary>
    static public TrafficDirection DirectionFromVector(Vector2 v)
    {
        float absX = Mathf.Abs(v.x);
        float absY = Mathf.Abs(v.y);
        if (absX > absY)
        {
            if (v.x < 0)
            {
                return TrafficDirection.Left;
            }
            else if (v.x > 0)
            {
                return TrafficDirection.Right;
            }
            else
            {
                return TrafficDirection.None;
            }
        }
        else if (absX < absY)
        {
            if (v.y < 0)
            {
                return TrafficDirection.Down;
            }
            else if (v.y > 0)
            {
                return TrafficDirection.Up;
            }
            else
            {
                return TrafficDirection.None;
            }
        }
        else
        {
            return TrafficDirection.None;
        }
    }

    /// <summary>
    /// True when both directions are horizontal or both are vertical, whether opposing or
    /// following; None never congests.
    /// </summary>
    static public bool AreDirectionsCongesting(TrafficDirection dir1, TrafficDirection dir2)
    {
        if (dir1 == TrafficDirection.Left || dir1 == TrafficDirection.Right)
        {
            return dir2 == TrafficDirection.Left || dir2 == TrafficDirection.Right;
        }
        else if (dir1 == TrafficDirection.Down || dir1 == TrafficDirection.Up)
        {
            return dir2 == TrafficDirection.Down || dir2 == TrafficDirection.Up;
        }
        else
        {
            return false;
        }
    }
}
