using QuickGraph;
using WelnoVex.Models;

namespace WelnoVex.Graph
{
    /// <summary>
    ///     Edge for the VSM network modeling the Process connections.
    /// </summary>
    public class VSMEdge : Edge<ModelBase>
    {
        /// <summary>
        /// Directed edge from A to B.
        /// </summary>
        public VSMEdge(ModelBase A, ModelBase B) :
            base(A, B)
        { }
    }
}
