/*
 * Builds the distance and time labels for a Visio transportation line along the page's longest
 * value-stream path. InitData loads that path through SetPath and walks it, summing distance and
 * time from each internal flow until the next process closes the segment as one label string. It
 * also registers change callbacks on the flow properties it read. LabelConnection and LabelSummary
 * then write the stored strings onto shapes, and GetSummaryData exposes the same totals and labels
 * as a dynamic object. InitData must run before these consumers, because they only read state it
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Microsoft.Office.Interop.Visio;
using WelnoVex.Data;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa.Model.DataLines;


namespace AdvancedVascoPlugin.Visio.DataLines
{
    /// <summary>
    /// Data line whose per-connection text is transport distance and time between processes.
    /// </summary>
    public class TransportationLine : DataLine
    {
        /// <summary>
        /// Sum of all segment times in seconds, printed in the summary label and returned by
        /// GetSummaryData.
        /// </summary>
        private ZenmerexTimeSpan totalDuration;
        private double totalDistance;
        /// <summary>
        /// Unit label used to format times, taken from the flow properties; defaults to "s".
        /// </summary>
        private string timeunit;

        public TransportationLine(Page page, String nameSpace) : base(page, "VASCO.TransportationLine", "Transportation Line")
        {
            connectionData = new List<String>();
            totalDuration = 0;
            this.timeunit = "s";
            _yOffset = 0;
            this.nameSpace = nameSpace;
        }
        /// <summary>
        /// Unregisters the base class observers when the object is finalized.
        /// </summary>
        ~TransportationLine()
        {
            base.UnregisterObservers();
        }

        /*
         * Takes the longest path from the global properties of the active page
         */
        protected override void SetPath()
        {
            //Load properties
            var gProp = RalraRa.Globals.VascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace(nameSpace);
            // The path is the ordered list of process and internal-flow models that InitData
            // walks.
            base.Path = (gProp.LongestPath as PropertyModel<VSMPath>).Value;
        }

        protected override void InitData()
        {
            SetPath();
            this.lineStyle = LineStyle.TransportLineStyle;
            double length = 0;
            ZenmerexTimeSpan time = 0;
            totalDistance = 0;
            totalDuration = 0;
            // Called before the loop adds callbacks for the current path's flows.
            base.UnregisterObservers();
            // Reset so that a path without internal flows formats times in seconds.
            timeunit = "s";
            connectionData = new List<String>();
            // Tracks whether flows were read after the last process, so the trailing segment is
            // not lost.
            bool lastWasInternal = false;
            for (int r = 0; r < Path.Count; r++)
            {
                // A process closes the running segment and adds exactly one label. For example, A,
                // flow, flow, B yields "" for A, the summed flows for B, and a final "".
                if ((Path[r] as ProcessModel) != null)
                {
                    // Non-empty labels keep distance on the first line and time on the second. The
                    // missing part is left blank rather than printed as zero.
                    if (length == 0 && time == 0)
                    {
                        connectionData.Add("");
                    }
                    else if (length == 0)
                    {
                        connectionData.Add("\n" + time.ToString(timeunit) + " " + timeunit);
                    }
                    else if (time == 0)
                    {
                        connectionData.Add(length + " m\n ");
                    }
                    else
                    {
                        connectionData.Add(length + " m\n" + time.ToString(timeunit) + " " + timeunit);
                    }
                    totalDistance += length;
                    totalDuration += time;
                    length = 0;
                    time = 0;
                    lastWasInternal = false;
                }
                else if ((Path[r] as InternalFlowModel) != null)
                {
                    // Each flow's equipment and operator values are added to the segment that the
                    // next process closes.
                    lastWasInternal = true;
                    InternalFlowModel internalFlow = Path[r] as InternalFlowModel;
                    var p = internalFlow.GetPropertiesByNamespace(nameSpace);
                    var propTime = p.EquipmentTransportTime as PropertyModel<ZenmerexTimeSpan>;
                    var propIntTime = p.OperatorTransportTime as PropertyModel<ZenmerexTimeSpan>;
                    var propLength = p.EquipmentTransportDistance as PropertyModel<double>;
                    var propIntLength = p.OperatorTransportDistance as PropertyModel<double>;

                    // A change to any of the four properties triggers the base class connection
                    // callback for this flow.
                    base.AddConnectionChangedCallback(propTime, internalFlow);
                    base.AddConnectionChangedCallback(propIntTime, internalFlow);
                    base.AddConnectionChangedCallback(propLength, internalFlow);
                    base.AddConnectionChangedCallback(propIntLength, internalFlow);
                    
                    // Distance counts both equipment and operator transport. For example, 10 m
                    // plus 5 m gives 15 m.
                    length += propLength.Value + propIntLength.Value;
                    double et = propTime.Value.Seconds;
                    double pe = propIntTime.Value.Seconds;
                    if (double.IsNaN(et)) et = 0;
                    if (double.IsNaN(pe)) pe = 0;
                    // The two transports are treated as concurrent, so only the longer one counts.
                    // For example, 30 s and 45 s add 45 s. NaN counts as 0.
                    time += Math.Max(et, pe);
                    // The last flow read sets the unit used for all later formatting, including
                    // the summary.
                    timeunit = propTime.FieldDefinition.Unit;                   
                }
            }
            // Letzter Schritt wird noch hinzugefügt
            if (lastWasInternal)
            {
                // Flows after the final process form a closing segment with its own label and
                // count toward the totals.
                connectionData.Add(length + " m\n" + time.ToString(timeunit) + " " + timeunit);
                totalDistance += length;
                totalDuration += time;
            }
            else
            {
                connectionData.Add("");
            }
        }

        protected override void LabelSummary(Shape shape)
        {
            // Produces two lines, total transport distance and total transport time.
            AddLineText(shape, "TTD: " + totalDistance + " m\nTTT: " + totalDuration.ToString(timeunit) + " " + timeunit);
        }

        public override void LabelConnection(Shape line, int index)
        {
            // If the index has no entry, or AddLineText throws, the exception is swallowed and the
            // line gets no text.
            try
            {
                AddLineText(line, connectionData[index]);
            }
            catch (Exception) { }
        }

        public override Object GetSummaryData()
        {
            // The segment labels are returned as NVA and VA is always empty. The duration is
            // returned as raw seconds.
            dynamic DataObject = new ExpandoObject();
            DataObject.TotalDistance = totalDistance;
            DataObject.TotalDuration = totalDuration.Seconds;
            DataObject.VA = new List<String>();
            DataObject.NVA = connectionData;
            return DataObject;
        }
    }
}
