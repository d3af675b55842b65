using System.Collections.ObjectModel;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// A found path from its start node to its end node. Walking it through IPath adds the
    /// provider's distance of each step to CurrentLength.
    /// </summary>
    public class CompletedPath<TNode> : IPath<TNode>
    {
        private readonly INodeProvider<TNode> _provider;
        private int _cur;
        private double _curLength;

        public CompletedPath(INodeProvider<TNode> provider, double totalLength, ReadOnlyCollection<TNode> path)
        {
            _provider = provider;
            TotalLength = totalLength;
            this.Path = path;
        }

        TNode IPath<TNode>.CurrentNode { get { return this.Path[_cur]; } }
        double IPath<TNode>.CurrentLength { get { return _curLength; } }
        /// <summary>
        /// Finished means the cursor is on the last node; a path of one node is finished from the
        /// start.
        /// </summary>
        bool IPath<TNode>.IsFinished { get { return _cur == this.Path.Count - 1; } }

        TNode IPath<TNode>.GetNextNode()
        {
            if (((IPath<TNode>)this).IsFinished) { throw new System.InvalidOperationException("The path has been finished; there is no next node to retrieve."); }
            _curLength += _provider.GetDistanceBetween(this.Path[_cur], this.Path[_cur + 1]);
            _cur++;
            return this.Path[_cur];
        }

        public double TotalLength { get; private set; }
        public ReadOnlyCollection<TNode> Path { get; private set; }
    }
}
