// Stand-in for the QuickGraph library: the graph types the core uses, handing on to QuikGraph.
namespace QuickGraph
{
    public class Edge<TVertex> : QuikGraph.Edge<TVertex>
    {
        public Edge(TVertex source, TVertex target) : base(source, target) { }
    }

    public class BidirectionalGraph<TVertex, TEdge> : QuikGraph.BidirectionalGraph<TVertex, TEdge>
        where TEdge : QuikGraph.IEdge<TVertex>
    {
        public BidirectionalGraph(bool allowParallelEdges) : base(allowParallelEdges) { }
    }
}
