namespace Halfling.TreeData
{
    /// <summary>Represents a node in a tree structured file.</summary>
    public interface INode
    {
        /// <summary>Gets the parent of this node.</summary>
        /// <value>Null if the node is not attatched, otherwise the parent
        /// of the node.</value>
        Parent Parent { get; }

        /// <summary>Gets the file root of this node (i.e. the
        /// <b>TreeFile</b> that this node is attatched to).</summary>
        /// <value>Null if the node is not attatched, otherwise the file
        /// root of the node.</value>
        TreeFile FileRoot { get; }

        /// <summary>Gets the original file root of this node (i.e. the
        /// <b>TreeFile</b> that this node was in when it was parsed).</summary>
        /// <value>Null if the node was not parsed from a file, otherwise the
        /// original file root of the node.</value>
        TreeFile OriginalRoot { get; }

        /// <summary>Gets the name of the node.</summary>
        /// <value>An empty string if the node does not have a name, otherwise
        /// the name of the node.</value>
        string Name { get; }

        /// <summary>Gets the index of the node.</summary>
        /// <value>-1 if the node is not attatched, otherwise a non-negative
        /// positional index of the node relative to its siblings (nodes that
        /// share the same parent).</value>
        int Index { get; }

        /// <summary>Gets the depth of the node relative to the file root.</summary>
        /// <value>-1 if the node is not attatched, otherwise a non-negative
        /// integer representing the depth of this node relative to the file
        /// root.</value>
        int FileDepth { get; }

        /// <summary>Gets the full path of this node relative to the file root.</summary>
        /// <value>Null if the node is not attatched, otherwise a path
        /// that represents this node relative to the file root.</value>
        string FullPath { get; }

        /// <summary>Gets a string that will be written to a file to "define"
        /// this node.</summary>
        /// <returns>A string that will be written to a file to "define"
        /// this node, which will only contain the relevant text of a node
        /// (i.e. names and assignments, but not bodies).</returns>
        string GetDefiningText();

        /// <summary>Gets a string that will be written to a file to "sum up"
        /// this node.</summary>
        /// <returns>A string that will be written to a file to "sum up" this
        /// node, that is, it will recursively call the <b>GetDefiningText</b>
        /// method of all of its descendents.</returns>
        string GetSignificantText();

        /// <summary>Writes this node to a text stream.</summary>
        /// <param name="stream">The text stream to which to write this
        /// node.</param>
        void WriteTo(System.IO.TextWriter stream);

        /// <summary>Takes a formatter and applies its style to this node.</summary>
        /// <param name="formatter">The formatter which will configure or
        /// normalize the text in this node; it must not be null.</param>
        void Format(IFormatter formatter);

        /// <summary>Finds the node at the specified path relative to the
        /// current node.</summary>
        /// <param name="path">A path to navigate relative to the current
        /// node; it must not be null and must be valid, as defined by
        /// <b>ValidatePath</b>.</param>
        INode FindAtPath(string path);

        /// <summary>Makes a node at the specifed path relative to the current
        /// node, adding intermediate nodes as necessary.</summary>
        /// <param name="path">A path to navigate relative to the current
        /// node; it must not be null and must be valid, as defined by
        /// <b>ValidatePath</b>.</param>
        INode MakeAtPath(string path);

        /// <summary>Tries to find the node at the specified path relative
        /// to the current node.</summary>
        /// <param name="path">A path to navigate relative to the current
        /// node; it must not be null and must be valid, as defined by
        /// <b>ValidatePath</b>.</param>
        /// <param name="node">The node at the specified path, or null if
        /// none is found.</param>
        bool TryFindAtPath(string path, out INode node);

        /// <summary>Checks if a path is valid.</summary>
        /// <param name="path">A path to navigate; it must not be null.</param>
        bool ValidatePath(string path);
    }

    /// <summary>Represents a node in a tree structured file that is contained
    /// in a group.</summary>
    public interface IGroupedNode : INode
    {
        /// <summary>Gets the group that contains this node.</summary>
        new Group Parent { get; }

        /// <summary>
        /// Only grouped nodes expose a settable name; listed nodes keep the read-only Name from
        /// INode.
        /// </summary>
        new string Name { get; set; }

        /// <summary>
        /// Raised when Name is assigned, so a containing group can keep its lookups by name
        /// current.
        /// </summary>
        event System.EventHandler<System.EventArgs> NameChanged;
    }

    /// <summary>Represents a node in a tree structured file that is contained
    /// in a list.</summary>
    public interface IListedNode : INode
    {
        /// <summary>Gets the list that contains this node.</summary>
        new List Parent { get; }
    }

    /// <summary>
    /// Internal extension letting the tree code reattach a node; setParent is not part of the
    /// public surface.
    /// </summary>
    interface INodeEx : INode
    {
        void setParent(Parent parent);
    }
}
