/*
 * Exceptions raised during the route search, each subtype carrying the node where the problem was
 * found so the checker can report its ID.
 */
using System;
using WelnoVex.Models;

namespace WelnoVex.Graph
{
    internal class VSMGraphException : Exception
    {
        public VSMGraphException(string msg) : base(msg)
        {
        }
    }

    internal class VSMInvalidPathException : VSMGraphException
    {
        public ModelBase node;

        public VSMInvalidPathException(string msg, ModelBase n) : base(msg)
        {
            node = n;
        }
    }

    internal class VSMGraphCycleException : VSMGraphException
    {
        public ModelBase node;

        /// <summary>
        /// For a cycle this is the node whose out-edge closes the loop, while the message names the
        /// repeated target.
        /// </summary>
        public VSMGraphCycleException(string msg, ModelBase n) : base(msg)
        {
            node = n;
        }
    }
}
