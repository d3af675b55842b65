/*
 * Finds a shortest path under an iteration cap that defaults to Int32.MaxValue, and reports
 * whether the cap was reached.
 */
using System;

namespace Halfling.Pathfinding
{
    public interface IPathfinder<TNode>
    {
        bool DidReachMaxIterations { get; }

        IPath<TNode> FindShortestPath(TNode start, TNode end, int maxIterations = Int32.MaxValue);
    }
}
