/*
 * Tests the generic closure tree through IdTree, which links nodes by string id. Link fetches or
 * creates both nodes, adds the child to the parent's children and sets the child's parent. The
 * tests check three things: the order of GetWayToRoot and GetAllChildren, that one node exists per
 * id, and that nodes compare equal by their data.
 */
using System.Linq;
using ClosureTree;
using Xunit;

namespace Game.Tests.ClosureTree
{
    public class ClosureTreeTests
    {
        private class IdTree : Tree<string>
        {
            /// <summary>
            /// Linking an id again reuses its node, and SetParent replaces the node's parent, as
            /// the last test shows with the parent becoming "other".
            /// </summary>
            public Node<string> Link(string parentId, string childId)
            {
                Node<string> parent = GetOrAddNode(parentId);
                Node<string> child = GetOrAddNode(childId);
                parent.Children.Add(childId, child);
                child.SetParent(parent);
                return child;
            }
        }

        [Fact]
        public void WayToRootRunsFromTheNearestAncestorToTheRootWithoutTheNodeItself()
        {
            var tree = new IdTree();
            tree.Link("root", "a");
            tree.Link("a", "b");
            Node<string> c = tree.Link("b", "c");

            Assert.Equal(new[] { "b", "a", "root" }, c.GetWayToRoot().Select(n => n.Data));
            Assert.Empty(tree.Nodes["root"].GetWayToRoot());
        }

        [Fact]
        public void AllChildrenListsEveryDescendantAndALeafHasNone()
        {
            var tree = new IdTree();
            tree.Link("root", "a");
            tree.Link("root", "b");
            tree.Link("a", "a1");
            tree.Link("a1", "a2");

            // The expected order goes level by level: root's children a and b, then a1, then a2.
            Assert.Equal(new[] { "a", "b", "a1", "a2" }, tree.Nodes["root"].GetAllChildren().Select(n => n.Data));
            Assert.Empty(tree.Nodes["a2"].GetAllChildren());
        }

        [Fact]
        public void OneNodePerIdAndNodesAreEqualByData()
        {
            var tree = new IdTree();
            Node<string> first = tree.Link("root", "x");
            Node<string> again = tree.Link("other", "x");

            Assert.Same(first, again);
            // Three nodes exist: root, x and other. Linking x twice created no second node.
            Assert.Equal(3, tree.Nodes.Count);
            Assert.Equal(new Node<string>("x"), first);
            Assert.Equal("other", first.Parent.Data);
        }
    }
}
