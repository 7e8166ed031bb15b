/*
 * Builds a Visio data line that sums electrical intensity along the value stream. The path runs
 * from the first supplier, through the first model of each process series, to the first customer,
 * with an internal flow between each step. InitData rebuilds that path, re-registers change
 * callbacks and, for each series, stores a kWh label for its first process while adding to a
 * running total. LabelProcessSink, LabelSummary and GetSummaryData only read those results, so
 * InitData must run before them.
 */
using Microsoft.Office.Interop.Visio;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;
using static RalraRa.Globals;
using RalraRa.Model.DataLines;
using System;
using System.Collections.Generic;
using RalraRa.Shapes;
using System.Linq;
using System.Dynamic;

namespace AdvancedVascoPlugin.Visio.DataLines
{
    public class EnergyLine : DataLine
    {
        /// <summary>
        /// Selects the property namespace that supplies ElectricalIntensity; process names are
        /// always read from the "Vasco" namespace.
        /// </summary>
        private string nameSpace = "";
        private double totalEnergy;

        public EnergyLine(Page page, string nameSpace) : base(page, "VASCO.EnergyLine", "Energy Line")
        {
            processData = new Dictionary<ProcessModel, string>();
            this.nameSpace = nameSpace;
        }

        ~EnergyLine()
        {
            //Remove observer when destroyed, othervise there could be a memory leak.
            UnregisterObservers();
        }

        protected override void SetPath()
        {
            var controller = VascoAddIn.ActivePageController;

            VSMPath path = new VSMPath();

            path.Add(controller.VSM.Suppliers.First());
            path.Add(new InternalFlowModel());
            foreach (var series in controller.ProcessesEx)
            {
                path.Add(series.First().Model);
                path.Add(new InternalFlowModel());
            }
            path.Add(controller.VSM.Customers.First());

            this.Path = path;
        }

        protected override void InitData()
        {
            SetPath();
            var controller = VascoAddIn.ActivePageController;

            processData = new Dictionary<ProcessModel, string>();
            totalEnergy = 0;

            // Callbacks are dropped before the loop re-adds them, so each rebuild leaves one set
            // rather than stacking duplicates.
            UnregisterObservers();
            foreach (var series in controller.ProcessesEx)
            {
                // The series is keyed in processData by its first part's model, which is also the
                // model SetPath puts on the path.
                ProcessModel curProcess = null;
                var powerMax = 0.0;

                // Intensities are summed per process name within one series, and the series value
                // is the largest name total. For example, parts A=2, A=3 and B=4 give A=5 and B=4,
                // so powerMax is 5.
                var meansPower = new Dictionary<string, double>();
                foreach (var part in series)
                {
                    var process = part.Model as ProcessModel;
                    if (curProcess == null)
                    {
                        curProcess = process;
                    }
                    {
                        var procps = process.GetPropertiesByNamespace("Vasco");
                        var procName = procps.ProcessName as PropertyModel<string>;
                        AddProcessChangedCallback(procName, process);
                        if (!meansPower.ContainsKey(procName.Value)) meansPower.Add(procName.Value, 0.0);


                        var ps = process.GetPropertiesByNamespace(nameSpace);
                        var energyIntensity = ps.ElectricalIntensity as PropertyModel<double>;
                        AddProcessChangedCallback(energyIntensity, process);

                        meansPower[procName.Value] += energyIntensity.Value;
                    }


                    foreach (var value in meansPower.Values)
                    {
                        powerMax = Math.Max(powerMax, value);
                    }


                }
                totalEnergy += powerMax;
                processData.Add(curProcess, string.Format("{0} kWh\n", powerMax));
            }
        }

        protected override void LabelSummary(Shape shape)
        {
            DataLine.AddLineText(shape, string.Format("\n{0} kWh", totalEnergy));
        }

        public override void LabelConnection(Shape line, int index)
        {
        }

        public override void LabelProcessSink(Shape line, ProcessModel process, Sinktype sinkType)
        {
            try
            {
                // Only End sinks get text. A process missing from processData throws here, and the
                // empty catch leaves that line unlabeled.
                if (sinkType == Sinktype.End)
                {
                    DataLine.AddLineText(line, processData[process]);
                }
            }
            catch (Exception)
            {

            }
        }

        public override object GetSummaryData()
        {
            dynamic data = new ExpandoObject();
            data.TotalEnergy = totalEnergy;
            data.VA = new List<string>();
            // A null Path makes the comparison false, so the loop is skipped; supplier, flow and
            // customer entries fail the cast and are passed over.
            for (var index = 0; index < Path?.Count; index++)
            {
                var process = Path[index] as ProcessModel;
                if (process != null)
                {
                    data.VA.Add(processData[process]);
                }
            }
            data.NVA = new List<string>();

            return data;
        }
    }
}
