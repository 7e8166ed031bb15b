/*
 * Builds a Visio data line that shows reutilization costs for each process and a page-wide
 * summary. SetPath lays out the route as the first supplier, then each process group with a flow
 * step after it, then the first customer. InitData rebuilds that path, adds up each group's euro
 * sums into one label text, registers change callbacks on those sums, and reads the summary values
 * from the page's global KPI properties. The label methods then write the stored text onto the
 * drawn shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SustainabilityPlugin.Core.Models;
using SustainabilityPlugin.Core.Models.KPI;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Model.DataLines;
using RalraRa.Shapes;
using Shape = Microsoft.Office.Interop.Visio.Shape;

namespace SustainabilityPlugin.Visio.DataLines
{
    public class SustainCostLine : DataLine
    {
        /// <summary>
        /// Summary values copied from the global KPI on each InitData pass and shown only by
        /// LabelSummary.
        /// </summary>
        private double costOk;
        private double ratio;

        public SustainCostLine(Microsoft.Office.Interop.Visio.Page page, string nameSpace) : base(page, "VASCO.SustainCostLine", "Sustain Costs Line")
        {
            processData = new Dictionary<ProcessModel, string>();
            connectionData = new List<string>();
            this.nameSpace = nameSpace;
            normedDataLine = true;
            cycleTopLine = true;
            yTopOffset = 0.1;
        }

        /// <summary>
        /// Removes the registered change callbacks when the garbage collector finalizes the line.
        /// </summary>
        ~SustainCostLine()
        {
            UnregisterObservers();
        }

        /// <summary>
        /// Each process group adds its first shape's model and then one flow step. So with three
        /// groups the path is supplier, flow, three model and flow pairs, then customer.
        /// </summary>
        protected override void SetPath()
        {
            var vascoPageController = Globals.VascoAddIn.ActivePageController;
            var newPath = new VSMPath();
            newPath.Add(vascoPageController.VSM.Suppliers.First());
            newPath.Add(new InternalFlowModel());
            foreach (var process in vascoPageController.ProcessesEx)
            {
                newPath.Add(process.First().Model);
                newPath.Add(new InternalFlowModel());
            }
            newPath.Add(vascoPageController.VSM.Customers.First());
            Path = newPath;
        }


        /// <summary>
        ///     Get the data which is displayed over the data line.
        /// </summary>
        protected override void InitData()
        {
            SetPath();
            var vascoPageController = Globals.VascoAddIn.ActivePageController;
            processData = new Dictionary<ProcessModel, string>();
            connectionData = new List<string>();
            costOk = 0.0;
            ratio = 0.0;
            // Runs before the loop below registers new callbacks on the per-process sums.
            UnregisterObservers();

            foreach (var process in vascoPageController.ProcessesEx)
            {
                // Totals for one process group over all of its shapes. For example, shapes with
                // SumEuro 1.5 and 2.25 give "3.75 EUR/Dnet".
                double eurSum = 0;
                double eurOkSum = 0;
                foreach (var vascoShape in process)
                {
                    var processModel = vascoShape.Model as ProcessModel;
                    var prop = vascoShape.Model.GetPropertiesByNamespace(nameSpace);
                    var sustainProc = (prop.ReutilizationCosts as PropertyModel<ReutilizationCosts>).Value.GetPropertiesByNamespace(nameSpace);
                    var sum = sustainProc.SumEuro as PropertyModel<double>;
                    var sumok = sustainProc.SumEuroOk as PropertyModel<double>;

                    eurSum += sum.Value;
                    eurOkSum += sumok.Value;
                    // Both callbacks are tied to the group's first model, whichever shape in the
                    // group owns the property.
                    AddProcessChangedCallback(sum, process.First().Model);
                    AddProcessChangedCallback(sumok, process.First().Model);
                }
                // ReSharper disable once StringLiteralTypo
                processData[process.First().Model as ProcessModel] =
                    $"{eurSum:0.00} EUR/Dnet\n{eurOkSum:0.00} EUR/ok-p.\n\n";
            }



            var globalProperties = Globals.VascoAddIn.ActivePageController.Model.GlobalProperties
                .GetPropertiesByNamespace(nameSpace);
            var kpi = (globalProperties.KPIReutilizationCosts as PropertyModel<KPIReutilizationCosts>).Value.GetPropertiesByNamespace(nameSpace);
            var costOkprop = kpi.ReutilizationCostOk as PropertyModel<double>;
            var ratioprop = kpi.ReutilizationCostRatio as PropertyModel<double>;
            // The summary is read from the global KPI, not worked out from the per-process sums
            // above.
            costOk = costOkprop.Value;
            ratio = ratioprop.Value;
        }


        protected override void LabelSummary(Shape shape)
        {
            AddLineText(shape, $"S-ratio: {ratio:0.00} %/ok-p.\nS-Costs: {costOk:0.00} EUR/ok-p.", 0);
        }

        /// <summary>
        /// Connections get no text, so connectionData stays empty.
        /// </summary>
        public override void LabelConnection(Shape line, int index)
        {
        }

        public override void LabelProcessSink(Shape line, ProcessModel process, Sinktype sinkType)
        {
            try
            {
                // Only the right-hand sink is labelled. A process with no entry in processData
                // throws on lookup, the catch swallows it, and that process is left unlabelled.
                if (sinkType == Sinktype.Right)
                    // ReSharper disable once StringLiteralTypo
                    AddLineText(line, processData[process]);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
