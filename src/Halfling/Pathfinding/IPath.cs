/*
 * Steps through a path node by node, exposing its current node, its current length and whether it
 * is finished.
 */
namespace Halfling.Pathfinding
{
    public interface IPath<TNode>
    {
        TNode CurrentNode { get; }

        double CurrentLength { get; }

        bool IsFinished { get; }

        TNode GetNextNode();
    }
}
