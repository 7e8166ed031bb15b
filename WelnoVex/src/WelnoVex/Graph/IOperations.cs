using System;
using WelnoVex.Models;

namespace WelnoVex.Graph
{
    /// <summary>
    /// Changes the graph's nodes and edges through string node ids. Every operation reports its
    /// outcome as a bool.
    /// </summary>
    public interface IOperations
    {
        /// <summary>
        /// adds a node given by model into zenmerexGraph with given id (which should match the targetNodeId in VsmConstraint)
        /// </summary>
        /// <returns>true if successful</returns>
        bool CreateNode(String nodeId, ModelBase model);

        /// <summary>
        /// Connects two existing nodes by given IDs
        /// </summary>
        bool ConnectNodes(String nodeId1, String nodeId2);

        /// <summary>
        /// removes a connection between two existing nodes (given IDs), e.g. when its constraint is deleted  
        /// </summary>
        bool RemoveConnection(String nodeId1, String nodeId2);

        /// <summary>
        /// removes a node e.g. when its model is supposed to be deleted  
        /// </summary>
        bool DeleteNode(String nodeId);
    }
}
