/*
 * Holds a tree node with a value, a parent link and children keyed by value; equality and hashing
 * use the value alone. Two recursive walkers fill a list passed in by the caller, one climbing
 * parent links and one descending through children.
 */
using System.Collections.Generic;
using System.Linq;

namespace ClosureTree
{
    public class Node<T>
    {
        private T data;
        private Node<T> parent;
        private Dictionary<T, Node<T>> children;
        private static List<Node<T>> GetWayToRoot(Node<T> parentNode, List<Node<T>> way)
        {
            if (parentNode == null)
                return way;

            way.Add(parentNode);

            return parentNode.parent == null ? way : GetWayToRoot(parentNode.parent, way);
        }

        private static List<Node<T>> GetAllChildren(Node<T> node, List<Node<T>> way)
        {
            // Each node's direct children are added before recursing into them. So for A with
            // children B and C, where B has child D, the result is B, C, D, and the starting node
            // is left out.
            way.AddRange(node.children.Select(child => child.Value));

            if (node.children.Count == 0)
                return way;

            foreach (var child in node.children)
                GetAllChildren(child.Value, way);

            return way;
        }

        public T Data => data;
        public Node<T> Parent => parent;
        public Dictionary<T, Node<T>> Children => children;
        /// <summary>
        /// The walk starts at the parent, so the list leaves out this node and ends at the root; a
        /// node with no parent yields an empty list.
        /// </summary>
        public List<Node<T>> GetWayToRoot() => GetWayToRoot(parent, new List<Node<T>>());
        public List<Node<T>> GetAllChildren() => GetAllChildren(this, new List<Node<T>>());
        public Node(T data) 
        {
            this.data = data;
            children = new Dictionary<T, Node<T>>();
        }

        public void SetParent(Node<T> parent)
        {
            this.parent = parent;
        }

        public void ChangeData(T data)
        {
            this.data = data;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (!(obj is Node<T> node)) return false;

            return data.Equals(node.data);
        }

        public override int GetHashCode()
        {
            return data.GetHashCode();
        }
    }
}
