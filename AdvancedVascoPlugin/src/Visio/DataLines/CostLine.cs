/*
 * Computes cost labels for a value stream line on a Visio page and places them on shapes. InitData
 * reads cost properties from the buffers, internal flows and processes of the active page
 * controller. It looks them up under the namespace given to the constructor and groups them by
 * each entry of ProcessesEx. It stores one text per group in processData and connectionData, plus
 * two totals. The LabelSummary, LabelConnection and LabelProcessSink overrides and GetSummaryData
 * only read these stored values, so InitData must run before them. A change of the global
 * CostLineChanged property reruns InitData and ReLabel while the document is in calculation mode.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Microsoft.Office.Interop.Visio;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Model.DataLines;
using RalraRa.Shapes;
// ReSharper disable AccessToStaticMemberViaDerivedType

namespace AdvancedVascoPlugin.Visio.DataLines
{
    public class  CostLine: DataLine
    {
        /// <summary>
        /// Sum of the in-stock buffer costs of every group, shown as BuCo in the summary.
        /// </summary>
        private double cumulatedConnectionCosts;
        /// <summary>
        /// Not a sum: each process visited overwrites it, so it ends as the cumulated cost of the
        /// last process of the last group.
        /// </summary>
        private double cumulatedProcessCosts;

        public CostLine(Page page, string nameSpace)
            : base(page, "VASCO.CostLine", "Cost Line")
        {
            // Empty until InitData fills them, so labels written before that find no entries.
            processData = new Dictionary<ProcessModel, string>();
            connectionData = new List<string>();
            // Namespace under which cost properties are read from models and global properties;
            // the fixed "Vasco" namespace is read separately.
            this.nameSpace = nameSpace;
            
            var controller = Globals.VascoAddIn.ActivePageController;
        }

        ~CostLine()
        {
            UnregisterObservers();
        }

        protected override void SetPath()
        {
            var controller = Globals.VascoAddIn.ActivePageController;

            // The path alternates models with empty internal flows. For two groups it holds
            // supplier, flow, P1, flow, P2, flow, customer, which is seven entries. Each group
            // adds only its first shape's model.
            var path = new VSMPath();
            path.Add(controller.VSM.Suppliers.First());
            path.Add(new InternalFlowModel(null));
            foreach (var layer1Process in controller.ProcessesEx)
            {
                var shape = layer1Process.First();
                path.Add(shape.Model);
                path.Add(new InternalFlowModel(null));
            }
            path.Add(controller.VSM.Customers.First());

            Path = path;
        }

        protected override void InitData()
        {
            // Path is rebuilt first, so GetSummaryData walks the same first models that key
            // processData.
            SetPath();

            var controller = Globals.VascoAddIn.ActivePageController;

            connectionData = new List<string>();
            processData = new Dictionary<ProcessModel, string>();

            cumulatedConnectionCosts = 0.0;
            cumulatedProcessCosts = 0.0;
            // Shared across all groups and holding both buffers and internal flows. Each shape is
            // therefore counted once, in the first group that has a process to its right.
            var processedBuffers = new List<ZenmerexShape>();
            foreach (var layer1process in controller.ProcessesEx)
            {
                var cumulatedCostsSum = 0.0;
                var processCostsSum = 0.0;
                var transportCostsPerPart = 0.0;
                var first = layer1process.First();
                double firstLocalBufferCosts = 0;
                double firstLocalBufferCostsPerPart = 0;

                foreach (var process in layer1process)
                {
                    foreach (var buffer in controller.GetShapes<BufferModel>())
                    {
                        // A buffer goes to the current group when its PinX lies left of one of the
                        // group's processes and no earlier group has taken it.
                        if (buffer.Shape.PinX("inch") < process.Shape.PinX("inch") &&
                            !processedBuffers.Contains(buffer))
                        {
                            var costs = buffer.Model.GetPropertiesByNamespace(nameSpace);
                            var model = buffer.Model.GetPropertiesByNamespace("Vasco");
                            var localBufferCostsInStock = costs.LocalBufferCostsInStock as PropertyModel<double>; // maybe at first line is something in stock!!!
                            var localBufferCostsPerPart = costs.LocalBufferCostsPerPart as PropertyModel<double>;

                            //kontrollausgabe mit bufferModel
                            var factoryDays = Globals.VascoAddIn.ActivePageController.Model.FactoryDays;
                            firstLocalBufferCosts += localBufferCostsInStock.Value;
                            firstLocalBufferCostsPerPart += localBufferCostsPerPart.Value;
                            processedBuffers.Add(buffer);
                        }
                    }

                    foreach (var iflow in controller.GetShapes<InternalFlowModel>())
                    {
                        if (iflow.Shape.PinX("inch") < process.Shape.PinX("inch") && !processedBuffers.Contains(iflow))
                        {
                            var model = iflow.Model.GetPropertiesByNamespace("Vasco");
                            var costs = iflow.Model.GetPropertiesByNamespace(nameSpace);

                            var materialSpreading = model.MaterialSpreading;
                            var absoluteTransportCostsPerPart = costs.AbsoluteTransportCostsPerPart as PropertyModel<double>; // maybe at first line is something in stock!!!
                            // Transport costs per part add up over every flow this group takes.
                            transportCostsPerPart += absoluteTransportCostsPerPart.Value;
                            processedBuffers.Add(iflow);
                        }
                    }

                    var processProperties = process.Model.GetPropertiesByNamespace(nameSpace);
                    var processCumulatedCosts = processProperties.CumulatedProductionProcessCosts as PropertyModel<double>;
                    var costLocalProcess = processProperties.ProductionProcessCosts as PropertyModel<double>;

                    cumulatedCostsSum += processCumulatedCosts.Value;
                    processCostsSum += costLocalProcess.Value;
                    cumulatedProcessCosts = processCumulatedCosts.Value;
                }

                // Keyed by the group's first model. With a cumulated sum of 1.5 and a process sum
                // of 0.25, the label reads "1.50 €/p." over "0.25 €/p.".
                processData[first.Model as ProcessModel] = $"{cumulatedCostsSum:0.00} €/p.\n{processCostsSum:0.00} €/p.";

                cumulatedConnectionCosts += firstLocalBufferCosts;

                // Per-part cost of the connection: transport per part plus buffer per part.
                var localCosts = transportCostsPerPart + firstLocalBufferCostsPerPart;

                // Exactly one entry is added per group, chosen by which part is zero. For example,
                // in-stock 0 and localCosts 0.3 + 0.2 = 0.5 give "\n0.50 €/p.", which keeps the
                // per-part figure on the second line.
                if (firstLocalBufferCosts == 0.0 && localCosts == 0)
                {
                    connectionData.Add("");
                }
                else if (firstLocalBufferCosts == 0.0)
                {
                    connectionData.Add($"\n{localCosts:0.00} €/p.");
                }
                else if (localCosts == 0)
                {
                    connectionData.Add($"{firstLocalBufferCosts:# ### ###.00} €\n");
                }
                else
                {
                    connectionData.Add($"{firstLocalBufferCosts:# ### ###.00} €\n{localCosts:0.00} €/p.");
                }
            }


            var globalProperties = controller.Model.GlobalProperties.GetPropertiesByNamespace(nameSpace);
            var costLineChanged = globalProperties.CostLineChanged as PropertyModel<string>;
            // The handler is removed before it is added, so running InitData again never attaches
            // it twice; it is kept with the observers, so UnregisterObservers removes it too.
            costLineChanged.PropertyChanged -= CostLineChanged_PropertyChanged;
            costLineChanged.PropertyChanged += CostLineChanged_PropertyChanged;
            _registeredHandlers[costLineChanged] = CostLineChanged_PropertyChanged;
        }

        private void CostLineChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Cost settings trigger a recompute and relabel of the drawn line, i.e. in calculation mode.
            if (Globals.VascoAddIn.ActiveZenmerexDocument.Mode == VascoDocument.ModeType.CalculationMode)
            {
                InitData();
                ReLabel();
            }
        }

        protected override void LabelSummary(Shape shape)
        {
            // Summary shows the buffer total in € and the last process's cumulated cost per part.
            AddLineText(shape, $"BuCo: {cumulatedConnectionCosts:# ### ###.00} €\nCo: {cumulatedProcessCosts:0.00} €/part");
        }

        public override void LabelConnection(Microsoft.Office.Interop.Visio.Shape line, int index)
        {
            try
            {
                // index selects an entry of connectionData; an index outside the list leaves the
                // line without text.
                AddLineText(line, connectionData[index]);
            }
            catch (Exception)
            {
            }
        }

        public override void LabelProcessSink(Shape line, ProcessModel process, Sinktype sinkType)
        {
            try
            {
                // Only input sinks get text, and only for processes that key processData, which
                // are the first models of the groups.
                if (sinkType == Sinktype.Input)
                {
                    AddLineText(line, processData[process]);
                }
            }
            catch (Exception)
            {
            }
        }

        public override object GetSummaryData()
        {
            dynamic retObj = new ExpandoObject();

            retObj.CumulatedProcessCosts = cumulatedProcessCosts;
            retObj.CumulatedConnectionCosts = cumulatedConnectionCosts;

            retObj.VA = new List<string>();
            // If Path is null, i < null is false and VA stays empty.
            for (var i = 0; i < Path?.Count; i++)
            {
                var process = Path[i] as ProcessModel;
                if (process == null)
                    continue;

                retObj.VA.Add(processData[process]);
            }

            // The current list itself is handed out. A later InitData assigns a new list, so this
            // object keeps the old values.
            retObj.NVA = connectionData;

            return retObj;
        }
    }
}
