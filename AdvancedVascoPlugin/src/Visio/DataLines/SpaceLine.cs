/*
 * Builds a space-usage data line for the active Visio page. SetPath lays out the first supplier,
 * then the first shape of each process group with an internal flow on either side, then the first
 * customer. InitData walks the process groups in order and assigns each buffer lying to the left
 * of a group's first shape (by PinX) to the gap before that group. It sums that buffer floor space
 * into connectionData and each group's process space usage into processData, registering change
 * callbacks as it goes. The label methods and GetSummaryData only read these collections, so
 * InitData has to run before them.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Visio;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Model.DataLines;
using RalraRa.Shapes;
using Microsoft.CSharp.RuntimeBinder;

namespace AdvancedVascoPlugin.Visio.DataLines
{
    public class SpaceLine : DataLine
    {
        /// <summary>
        /// Sum of buffer floor space over all groups, shown as TSB in the summary label.
        /// </summary>
        private double totalSpaceLogistic;
        /// <summary>
        /// Sum of process space usage over all groups, shown as TSP in the summary label.
        /// </summary>
        private double totalSpaceProduction;

        public SpaceLine(Page page, string nameSpace) : base(page, "VASCO.SpaceLine", "Space Line")
        {
            connectionData = new List<string>();
            processData = new Dictionary<ProcessModel, string>();
            this.nameSpace = nameSpace;
        }

        ~SpaceLine()
        {
            UnregisterObservers();
        }

        protected override void SetPath()
        {
            var page = Globals.VascoAddIn.ActivePageController;

            VSMPath path = new VSMPath {page.VSM.Suppliers.First()};

            // An InternalFlowModel separates every pair of neighbours, so two groups give
            // supplier, flow, P1, flow, P2, flow, customer: seven entries.
            path.Add(new InternalFlowModel(null));
            foreach (List<ZenmerexShape> lvs in page.ProcessesEx)
            {
                path.Add(lvs.First().Model);
                path.Add(new InternalFlowModel(null));
            }

            path.Add(page.VSM.Customers.First());
            Path = path;
        }

        protected override void InitData()
        {
            SetPath();
            var internalSpaceUsage = 0.0;
            var externalSpaceUsage = 0.0;
            totalSpaceLogistic = 0;
            totalSpaceProduction = 0;

            var page = Globals.VascoAddIn.ActivePageController;
            processData = new Dictionary<ProcessModel, string>();
            connectionData = new List<string>();
            
            // Clears callbacks from a previous run before new ones are added below, so calling
            // InitData again does not stack observers.
            UnregisterObservers();

            var blockBufferIt = page.GetShapes<BufferModel>().GetEnumerator();
            // Primes the enumerator so Current is the first buffer; the same enumerator advances
            // across all groups, so each buffer is counted at most once.
            blockBufferIt.MoveNext();
            foreach (List<ZenmerexShape> list in page.ProcessesEx)
            {
                ProcessModel processModel = null;
                externalSpaceUsage = 0;
                internalSpaceUsage = 0;
                foreach (ZenmerexShape vs in list)
                {
                    var pm = vs.Model as ProcessModel;
                    // Buffers are matched only against a group's first shape. For buffers at 1 and
                    // 3 inches and groups starting at 2 and 5, the first gap gets the 1-inch
                    // buffer and the second gets the 3-inch one.
                    if (processModel == null)
                    {
                        processModel = pm;

                        while (blockBufferIt.Current != null &&
                               blockBufferIt.Current.Shape.PinX("inch") < vs.Shape.PinX("inch"))
                        {

                            var bm = blockBufferIt.Current.Model as BufferModel;
                            dynamic prop = bm.GetPropertiesByNamespace(nameSpace);

                            PropertyModel<double> bufferFloorSpace =
                                prop.TotalFloorSpaceOfBuffer as PropertyModel<double>;

                            AddConnectionChangedCallback(bufferFloorSpace, bm);
                            externalSpaceUsage += bufferFloorSpace.Value;
                            blockBufferIt.MoveNext();
                        }

                        // An empty entry keeps connectionData aligned one-to-one with groups even
                        // when no buffer precedes a group.
                        if (externalSpaceUsage == 0)
                        {
                            connectionData.Add("");
                        }
                        else
                        {
                            connectionData.Add($"{externalSpaceUsage} m²\n");
                        }
                    }

                    dynamic pmProp = pm.GetPropertiesByNamespace(nameSpace);

                    PropertyModel<double> processSpaceUsage =
                        pmProp.SpaceUsage as PropertyModel<double>;

                    AddProcessChangedCallback(processSpaceUsage, pm);

                    // Every shape in the group adds to one total, which is stored under the
                    // group's first process model.
                    internalSpaceUsage += processSpaceUsage.Value;
                }

                totalSpaceLogistic += externalSpaceUsage;
                totalSpaceProduction += internalSpaceUsage;
                // Dictionary.Add throws if two groups share the same first model.
                processData.Add(processModel, $"{internalSpaceUsage} m²\n");
            }
        }

        protected override void LabelSummary(Shape shape)
        {
            AddLineText(shape, $"TSB: {totalSpaceLogistic} m²\nTSP: {totalSpaceProduction} m²", 0);
        }

        public override void LabelConnection(Shape line, int index)
        {
            try
            {
                // An index outside connectionData throws and is caught, so that line simply gets
                // no text.
                AddLineText(line, connectionData[index], 0);
            }
            catch (Exception)
            {
            }
        }

        public override void LabelProcessSink(Shape line, ProcessModel process, Sinktype sinkType)
        {
            try
            {
                // Only outbound sinks are labelled; a process missing from processData throws
                // KeyNotFoundException, which is swallowed.
                if (sinkType == Sinktype.Outbound)
                {
                    AddLineText(line, processData[process], 0);
                }
            }
            catch (Exception)
            {
            }
        }

        public override object GetSummaryData()
        {
            dynamic expando = new ExpandoObject();
            expando.TotalSpaceLogistic = totalSpaceLogistic;
            expando.TotalSpaceProduction = totalSpaceProduction;
            expando.VA = new List<string>();
            // With a null Path the comparison is false and VA stays empty; otherwise VA follows
            // Path order, while NVA follows group order.
            for (var i = 0; i < Path?.Count; i++) 
            {
                if (Path[i] is ProcessModel model)
                {
                    expando.VA.Add(processData[model]);
                }
            }

            expando.NVA = connectionData;
            return expando;
        }
    }
}
