using System.Collections.Generic;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// A* search over the nodes of an INodeProvider. The estimate must not exceed the real
    /// distance, or the path found may not be the shortest.
    /// </summary>
    public class AStarPathfinder<TNode> : IPathfinder<TNode>
    {
        private readonly INodeProvider<TNode> _provider;

        public AStarPathfinder(INodeProvider<TNode> provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Whether the last search stopped at its cap before reaching the end.
        /// </summary>
        public bool DidReachMaxIterations { get; private set; }

        IPath<TNode> IPathfinder<TNode>.FindShortestPath(TNode start, TNode end, int maxIterations)
        {
            return FindShortestPath(start, end, maxIterations);
        }

        /// <summary>
        /// Each iteration takes the open node of least estimated total length; a node is reopened
        /// when a shorter way to it turns up. Returns null when no path exists or the cap is hit.
        /// </summary>
        public CompletedPath<TNode> FindShortestPath(TNode start, TNode end, int maxIterations = int.MaxValue)
        {
            DidReachMaxIterations = false;
            var lengths = new Dictionary<TNode, double>();
            var previous = new Dictionary<TNode, TNode>();
            var open = new PriorityQueue<TNode, double>();
            lengths[start] = 0.0;
            open.Enqueue(start, _provider.EstimateDistanceBetween(start, end));

            int iterations = 0;
            TNode node;
            double estimate;
            while (open.TryDequeue(out node, out estimate))
            {
                double length = lengths[node];
                // A node queued again with a shorter length leaves its older entry behind.
                if (estimate > length + _provider.EstimateDistanceBetween(node, end)) { continue; }

                if (iterations == maxIterations)
                {
                    DidReachMaxIterations = true;
                    return null;
                }
                iterations++;

                if (EqualityComparer<TNode>.Default.Equals(node, end))
                {
                    var path = new List<TNode>();
                    path.Add(node);
                    while (previous.TryGetValue(node, out node))
                    {
                        path.Add(node);
                    }
                    path.Reverse();
                    return new CompletedPath<TNode>(_provider, length, path.AsReadOnly());
                }

                foreach (TNode next in _provider.GetAdjacentNodes(node))
                {
                    double nextLength = length + _provider.GetDistanceBetween(node, next);
                    double oldLength;
                    if (!lengths.TryGetValue(next, out oldLength) || nextLength < oldLength)
                    {
                        lengths[next] = nextLength;
                        previous[next] = node;
                        open.Enqueue(next, nextLength + _provider.EstimateDistanceBetween(next, end));
                    }
                }
            }
            return null;
        }
    }
}
