/*
 * Serves as the abstract base for nodes that hold children, with one public surface for lookup by
 * name or index, counting, copying and enumeration. The public indexers, the enumerator and
 * LocalChildren only forward to protected abstract methods, so a subclass supplies storage and
 * lookup by overriding those hooks.
 */
using System.Collections.Generic;
using System.Collections;

namespace Halfling.TreeData
{
    public abstract class Parent : Node, IEnumerable<INode>
    {
        internal Parent(Parent parent) : base(parent) { }

        /// <summary>
        /// The non-generic enumerator reuses the generic one, so both walk the children the same
        /// way.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

        public IEnumerator<INode> GetEnumerator() { return this.getEnumerator(); }

        public abstract string GetBodyText();

        public abstract bool Contains(INode node);
        public abstract bool Contains(string name);
        public abstract string NameOf(INode node);
        public abstract int IndexOf(INode node);

        public abstract bool TryGetNode(string name, out INode node);

        public abstract void CopyTo(INode[] array, int arrayIndex);
        public abstract int Count { get; }

        public abstract ICollection<string> GetNames();
        protected abstract IEnumerator<INode> getEnumerator();

        public INode this[string name] { get { return this.getNodeNamed(name); } }
        public INode this[int index] { get { return this.getNodeAt(index); } }

        protected abstract INode getNodeNamed(string name);
        protected abstract INode getNodeAt(int index);

        protected abstract ChildCollection getLocalChildren();
        public ChildCollection LocalChildren { get { return this.getLocalChildren(); } }
    }
}
