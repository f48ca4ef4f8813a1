/*
 * Keeps a root and a lookup of nodes by id for derived trees; GetOrAddNode creates a node on an
 * id's first request and returns that same node afterward.
 */
using System.Collections.Generic;

namespace ClosureTree
{
    public abstract class Tree<T>
    {
        public Node<T> Root { get; protected set; }
        public Dictionary<T, Node<T>> Nodes { get; } = new Dictionary<T, Node<T>>();

        protected Node<T> GetOrAddNode(T id)
        {
            if (!Nodes.ContainsKey(id))
            {
                Nodes.Add(id, new Node<T>(id));
            }

            return Nodes[id];
        }
    }
}
