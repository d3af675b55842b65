/*
 * Supplies each node's neighbours, exact distances and estimated distances for a node type that
 * does not report them itself.
 */
using System.Collections.Generic;

namespace Halfling.Pathfinding
{
    public interface INodeProvider<TNode>
    {
        IEnumerable<TNode> GetAdjacentNodes(TNode node);

        double GetDistanceBetween(TNode node1, TNode node2);
        double EstimateDistanceBetween(TNode node1, TNode node2);
    }
}
