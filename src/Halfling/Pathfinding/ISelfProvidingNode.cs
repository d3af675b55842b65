/*
 * Node type that reports its own neighbours, distances and estimates; TNode must implement this
 * interface itself.
 */
using System.Collections.Generic;

namespace Halfling.Pathfinding
{
    public interface ISelfProvidingNode<TNode> where TNode : ISelfProvidingNode<TNode>
    {
        IEnumerable<TNode> GetAdjacentNodes();

        double GetDistanceTo(TNode node);

        double EstimateDistanceTo(TNode node);
    }
}
