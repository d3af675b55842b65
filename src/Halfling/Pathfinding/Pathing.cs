/*
 * Walks a stored grid path one node at a time, adding up the straight-line length of each step. A
 * wrapper checks a flood grid before searching: when the start and end cells don't share the same
 * nonzero value, it returns null without calling the inner pathfinder. Otherwise it passes the
 * search on and copies the inner pathfinder's iteration-limit flag.
 */
namespace Halfling.Pathfinding
{
    public class CompleteGridPath : IPath<ColRow>
    {
        private int _cur;
        private double _curLength;

        public CompleteGridPath(double totalLength, System.Collections.ObjectModel.ReadOnlyCollection<ColRow> path)
        {
            TotalLength = totalLength;
            this.Path = path;
        }

        ColRow IPath<ColRow>.CurrentNode { get { return this.Path[_cur]; } }
        double IPath<ColRow>.CurrentLength { get { return _curLength; } }
        /// <summary>
        /// The cursor starts at index 0, so a path holding a single node is finished from the
        /// start.
        /// </summary>
        bool IPath<ColRow>.IsFinished { get { return _cur == this.Path.Count - 1; } }

        ColRow IPath<ColRow>.GetNextNode()
        {
            if (((IPath<ColRow>)this).IsFinished) { throw new System.InvalidOperationException("The path has been finished; there is no next node to retrieve."); }
            // The step length is added before the cursor moves. A diagonal step from (2,3) to
            // (3,4) adds sqrt(2), about 1.414.
            _curLength += DistanceBetween(this.Path[_cur], this.Path[_cur + 1]);
            _cur++;
            return this.Path[_cur];
        }

        public double TotalLength { get; private set; }
        public System.Collections.ObjectModel.ReadOnlyCollection<ColRow> Path { get; private set; }

        private static double DistanceBetween(ColRow p1, ColRow p2)
        {
            int dx = System.Math.Abs(p1.Column - p2.Column);
            int dy = System.Math.Abs(p1.Row - p2.Row);
            return System.Math.Sqrt(dx * dx + dy * dy);
        }
    }

    public class FloodedGridPathfinderWrapper : IPathfinder<ColRow>
    {
        readonly IPathfinder<ColRow> _pathfinder;
        readonly short[,] _flood;

        public FloodedGridPathfinderWrapper(short[,] floodGrid, IPathfinder<ColRow> pathfinder)
        {
            _flood = floodGrid;
            _pathfinder = pathfinder;
        }

        public bool DidReachMaxIterations { get; private set; }

        public IPath<ColRow> FindShortestPath(ColRow start, ColRow end, int maxIterations = int.MaxValue)
        {
            // This is reset first so that an early null return doesn't report the flag from the
            // previous search.
            DidReachMaxIterations = false;
            if (!CheckPathExists(start, end)) { return null; }

            IPath<ColRow> path = _pathfinder.FindShortestPath(start, end, maxIterations);
            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
            return path;
        }

        public bool CheckPathExists(ColRow start, ColRow end)
        {
            // The grid is indexed by column, then row. A start value of 0 always fails, even when
            // the end is also 0. Start 5 and end 5 pass.
            return _flood[start.Column, start.Row] != 0 && _flood[start.Column, start.Row] == _flood[end.Column, end.Row];
        }

    }
}
