/*
 * Holds one route through the graph as an ordered node list in which flow nodes and non-flow nodes
 * must alternate; the graph's route search pushes and pops nodes as it descends and copies the
 * list when it reaches a goal.
 */
using System.Collections.Generic;
using System.Text;
using WelnoVex.Models;

namespace WelnoVex.Graph
{
    public class VSMPath : List<ModelBase>
    {
        public VSMPath() : base()
        {
        }

        public VSMPath(VSMPath other) : base(other)
        {
        }

        private ModelBase Last()
        {
            if (Count == 0) { return null; }
            else { return this[Count - 1]; }
        }

        public bool pushNode(ModelBase node)
        {
            var last = Last();
            if (last != null)
            {
                // Two flows in a row, or two non-flow nodes such as a process followed by a
                // buffer, break the alternation and are refused without being added.
                if ((last is FlowModelBase && node is FlowModelBase) ||
                   (!(last is FlowModelBase) && !(node is FlowModelBase)))
                {
                    return false;
                }
            }

            Add(node);

            return true;
        }

        public bool popNode()
        {
            if (Count == 0) { return false; }

            RemoveAt(Count - 1);
            return true;
        }

        public override string ToString()
        {
            var result = new StringBuilder();

            foreach (var node in this)
            {
                // Each node contributes its second dot-separated ID segment, then the process Id
                // or two characters of the third segment; a non-process ID "a.Buf.Buffer" gives
                // "Buf_Bu > ".
                string[] parts = node.ID.Split('.');
                result.Append(parts[1] + "_");
                if (node is ProcessModel)
                {
                    var process = node as ProcessModel;
                    result.Append(process.Id);
                }
                else
                {
                    result.Append(parts[2].Substring(0, 2));
                }
                result.Append(" > ");
            }
            return result.ToString();
        }
    }
}
