/*
 * Stores the value-stream network as a bidirectional graph of model nodes, plus a name index used
 * to look nodes up by string. Mutations go through name-based methods that keep the index and the
 * vertex set together and raise a change flag, which the calculation side reads and clears after
 * rebuilding its cache. The remaining methods walk the graph: typed neighbour queries one or two
 * steps away, a first-match search, and an exhaustive route search that throws when flows and
 * non-flows stop alternating or when a route loops back on itself.
 */
using System;
using System.Collections.Generic;
using QuickGraph;
using WelnoVex.Models;

namespace WelnoVex.Graph
{
    /// <summary>
    ///     Represents a VSM network modeling the flow of material and resources.
    /// </summary>
    public class VsmGraph : BidirectionalGraph<ModelBase, VSMEdge>, IOperations
    {
        /// <summary>
        /// Name-to-node index kept beside the vertex set; every lookup by name goes through it.
        /// </summary>
        private Dictionary<string, ModelBase> _nodeStorage;
        /// <summary>
        /// Set by every mutation, including ones the base graph refused, and cleared only through
        /// setUnchanged.
        /// </summary>
        private bool _changed;
        public bool HasChanged { get { return _changed; } }
        public void setUnchanged() { _changed = false; }

        /// <summary>
        /// Passing false disallows parallel edges, so connecting the same ordered pair twice makes
        /// AddEdge return false.
        /// </summary>
        public VsmGraph() : base(false)
        {
            _nodeStorage = new Dictionary<string, ModelBase>();
            _changed = false;
        }

        /// <summary>
        ///     Tries to return a Node by its name.
        /// </summary>
        /// <param name="name">name of the node</param>
        /// <param name="node">out, the node reference</param>
        /// <returns>true, if the node is present</returns>
        public bool tryGetNode(string name, out ModelBase node)
        {
            return _nodeStorage.TryGetValue(name, out node);
        }

        private bool getNodes(string A, string B, out ModelBase NA, out ModelBase NB)
        {
            // Short-circuit evaluation: when A is missing, NB is never assigned, hence the
            // explicit nulls below.
            if (_nodeStorage.TryGetValue(A, out NA) && _nodeStorage.TryGetValue(B, out NB))
            { return true; }

            NA = NB = null;
            return false;
        }

        public void doForNodes<NodeType>(Action<NodeType> f) where NodeType : ModelBase
        {
            foreach (var node in Vertices)
            {
                if (node is NodeType)
                {
                    f(node as NodeType);
                }
            }
        }

        /// <summary>
        /// Lazy: the filter runs while the caller enumerates, over the vertices present at that
        /// moment.
        /// </summary>
        public IEnumerable<NodeType> Nodes<NodeType>() where NodeType : ModelBase
        {
            foreach (var node in Vertices)
            {
                if (node is NodeType)
                {
                    yield return (NodeType)node;
                }
            }
        }

        public bool CreateNode(string name, ModelBase node)
        {
            // An existing name is overwritten in the index; its old node leaves the graph with
            // its edges.
            ModelBase old;
            // Registering the same node again under its name only refreshes the index, and
            // AddVertex then returns false for the vertex it already holds.
            if (_nodeStorage.TryGetValue(name, out old) && old != node)
                RemoveVertex(old);
            _nodeStorage[name] = node;
            bool result = AddVertex(node);

            debugStateChange();
            _changed = true;

            return result;
        }

        public bool ConnectNodes(string from, string to)
        {
            ModelBase A, B;
            // Both names must be indexed; an unknown name returns false and leaves the change flag
            // untouched.
            if (getNodes(from, to, out A, out B))
            {
                bool result = AddEdge(new VSMEdge(A, B));

                debugStateChange();
                _changed = true;

                return result;
            }
            return false;
        }

        public bool RemoveConnection(string A, string B)
        {
            ModelBase NodeA, NodeB;
            VSMEdge connection;

            if (getNodes(A, B, out NodeA, out NodeB))
            {

                // Only the edge from A to B is removed; an edge from B to A stays.
                if (TryGetEdge(NodeA, NodeB, out connection))
                {
                    RemoveEdge(connection);

                    debugStateChange();
                    _changed = true;

                    return true;
                }
            }

            return false;
        }

        public bool DeleteNode(string nodeId)
        {
            ModelBase NodeToDelete;

            if (_nodeStorage.TryGetValue(nodeId, out NodeToDelete))
            {
                _nodeStorage.Remove(nodeId);
                // RemoveVertex also drops every edge touching the node.
                bool result = RemoveVertex(NodeToDelete);

                debugStateChange();
                _changed = true;

                return result;
            }

            return false;
        }

        /// <summary>
        /// Depth-first search that stops descending at the first T on each branch. Each other
        /// node is descended from once, so a cycle without a T ends.
        /// </summary>
        public List<T> FirstOccuranceDFS<T>(ModelBase from) where T : ModelBase
        {
            var result = new List<T>();
            var visited = new HashSet<ModelBase>();

            Action<ModelBase> DFSVisitor = null;
            DFSVisitor = (ModelBase N) =>
            {
                // A T reachable through two branches is added once per branch, since T nodes never
                // enter visited; when from is itself a T, the result is just that node.
                if (N is T)
                {
                    result.Add(N as T);
                }
                else if (visited.Add(N))
                {
                    foreach (VSMEdge e in OutEdges(N))
                    {
                        DFSVisitor(e.Target);
                    }
                }
            };

            DFSVisitor(from);

            return result;
        }

        public List<T> getSuccessors<T>(ModelBase from) where T : ModelBase
        {
            var result = new List<T>();

            // One entry per out-edge whose target is a T.
            foreach (var B in OutEdges(from))
            {
                if (B.Target is T)
                {
                    result.Add((B.Target) as T);
                }
            }

            return result;
        }

        /// <summary>
        /// Pairs each T1 directly after from with each T2 directly after that T1; Process →
        /// InternalFlow → Buffer, with T1 InternalFlowModel and T2 BufferModel, yields the single
        /// pair (flow, buffer).
        /// </summary>
        public List<Tuple<T1, T2>> getTwoSuccessors<T1, T2>(ModelBase from)
            where T1 : ModelBase
            where T2 : ModelBase
        {
            List<Tuple<T1, T2>> result = new List<Tuple<T1, T2>>();

            foreach (var B in OutEdges(from))
            {
                if (B.Target is T1)
                {
                    var nodeone = B.Target as T1;
                    foreach (var C in OutEdges(B.Target))
                    {
                        if (C.Target is T2)
                        {
                            var nodetwo = C.Target as T2;
                            result.Add(new Tuple<T1, T2>(nodeone, nodetwo));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks backwards the way getTwoSuccessors walks forwards: T2 is the direct predecessor of
        /// to, T1 the node before it, and each tuple lists them in path order (T1, T2).
        /// </summary>
        public List<Tuple<T1, T2>> getTwoPredecessors<T1, T2>(ModelBase to)
            where T1 : ModelBase
            where T2 : ModelBase
        {
            List<Tuple<T1, T2>> result = new List<Tuple<T1, T2>>();

            foreach (var A in InEdges(to))
            {
                if (A.Source is T2)
                {
                    var nodetwo = A.Source as T2;
                    foreach (var B in InEdges(A.Source))
                    {
                        if (B.Source is T1)
                        {
                            var nodeone = B.Source as T1;
                            result.Add(new Tuple<T1, T2>(nodeone, nodetwo));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///     return all paths starting at root going to goal.
        /// </summary>
        public List<VSMPath> getAllPaths(ModelBase root, HashSet<ModelBase> goal, HashSet<ModelBase> visited = null)
        {
            var result = new List<VSMPath>();
            // curpath holds the nodes on the current route for loop detection; visited only
            // collects every node reached and never prunes, so a node reachable by two routes is
            // descended into once per route.
            var curpath = new HashSet<ModelBase>();

            if (visited == null)
            {
                visited = new HashSet<ModelBase>();
            }

            var currentPath = new VSMPath();

            Action<ModelBase> DFSVisitor = null;
            DFSVisitor = (ModelBase N) =>
            {
                // A refused push means two flows or two non-flows follow each other on this route,
                // which aborts the whole search.
                if (!currentPath.pushNode(N))
                {
                    throw new VSMInvalidPathException("at node " + N.ID, N);
                }

                curpath.Add(N);
                visited.Add(N);

                // Reaching a goal ends the route there, so the search never continues past a
                // customer.
                if (goal.Contains(N))
                {
                    //build path
                    result.Add(new VSMPath(currentPath));
                }
                else
                {
                    //if no cycles: dfs
                    foreach (VSMEdge e in OutEdges(N))
                    {
                        // A target already on the current route closes a loop, and the whole
                        // search is abandoned.
                        if (curpath.Contains(e.Target))
                        {
                            throw new VSMGraphCycleException("at node " + e.Target.ID, N);
                        }

                        DFSVisitor(e.Target);
                    }
                }

                // Undoing both structures after the children lets sibling edges continue from the
                // same prefix.
                curpath.Remove(N);
                currentPath.popNode();
            };

            DFSVisitor(root);

            return result;
        }

        /// <summary>
        ///     deprecated
        /// </summary>
        private bool validate_nodeStorage()
        {
            foreach (var node in _nodeStorage.Values)
            {
                if (!this.ContainsVertex(node))
                {
                    return false;
                }
                throw new Exception("internal node storage node " + node.ID + " does not exist in graph.");
            }

            foreach (var node in this.Vertices)
            {
                if (!_nodeStorage.ContainsValue(node))
                {
                    return false;
                }
                throw new Exception("Graph Node " + node.ID + " does not exist in node storage.");
            }

            return true;
        }

        private void debugStateChange()
        {
        }
    }
}
