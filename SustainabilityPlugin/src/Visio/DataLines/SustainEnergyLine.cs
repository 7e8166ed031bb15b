/*
 * Builds and refreshes the text for an energy data line drawn along a value stream map page.
 * InitData walks the page's process groups and, for each group, sums direct consumption, direct
 * plus indirect consumption, reutilized energy, and the energy of buffers and internal flows lying
 * left of its processes. It stores each sum as formatted text keyed by the group's first process
 * model, and it totals five global KPI summaries. The label overrides only read what InitData
 * stored, so InitData must run before them. InitData also subscribes to a global change property
 * whose handler reruns InitData and then ReLabel.
 */
using SustainabilityPlugin.Core.Models.KPI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Model.DataLines;
using RalraRa.Shapes;
using SustainabilityPlugin.Core.Models;

namespace SustainabilityPlugin.Visio.DataLines
{
    public class SustainEnergyLine : DataLine
    {
        /// <summary>
        /// Per-group direct plus indirect consumption, keyed by the group's first process model,
        /// written with two decimals followed by a newline.
        /// </summary>
        private Dictionary<ProcessModel, string> processStairData;
        /// <summary>
        /// Per-group reutilized energy (the sum of SumEnergyOk), written as a newline followed by
        /// two decimals.
        /// </summary>
        private Dictionary<ProcessModel, string> processCycleData;
        /// <summary>
        /// Per-group unit caption; every group gets the same fixed string.
        /// </summary>
        private Dictionary<ProcessModel, string> processInvisibleCycleData;
        /// <summary>
        /// Total of the SumKWH values of the five global KPI summaries, shown by LabelSummary.
        /// </summary>
        private double sumKWH;
        /// <summary>
        /// Total of the SumCDE values of the same five summaries.
        /// </summary>
        private double sumCDE;

        /// <summary>
        ///   contains information for initializing the KPIs and more
        /// </summary>
        /// <param name="page">current visio page</param>
        /// <param name="nameSpace">Summary plugin namespace</param>
        public SustainEnergyLine(Microsoft.Office.Interop.Visio.Page page, string nameSpace) : base(page, "VASCO.SustainEnergyLine", "Sustain Energy Line")
        {
            // nameSpace selects which plugin property set is read from buffers, flows, processes
            // and global properties; direct process values are read from the fixed Advanced_Plugin
            // set instead.
            this.nameSpace = nameSpace;
            // The flags select which sink kinds this line carries; the maps start empty, so a
            // lookup made before InitData finds no entry rather than a null map.
            normedDataLine = true;
            stairDataLine = true;
            cycleDataLine = true;
            dashedConnection = true;
            hasInvisibleStraightShape = true;
            processData = new Dictionary<ProcessModel, string>();
            processStairData = new Dictionary<ProcessModel, string>();
            processCycleData = new Dictionary<ProcessModel, string>();
            processInvisibleCycleData = new Dictionary<ProcessModel, string>();
            connectionData = new List<string>();
            yTopOffset = 0.15;
            yBottomOffset = 0.15;
        }

        ~SustainEnergyLine()
        {
            // The finalizer runs on the garbage collector's thread. A line is collected only once
            // its observers are detached, which UnregisterObservers does when it is taken off.
            UnregisterObservers();
        }

        /// <summary>
        /// creates a path of Processes
        /// </summary>
        protected override void SetPath()
        {
            var controller = Globals.VascoAddIn.ActivePageController;
            // The path alternates models: the first supplier, an empty internal flow, each group's
            // first model followed by another empty flow, and finally the first customer. With two
            // groups this gives supplier, flow, P1, flow, P2, flow, customer. First() throws if
            // the page has no supplier or no customer.
            var path = new VSMPath();
            path.Add(controller.VSM.Suppliers.First());
            path.Add(new InternalFlowModel(null));
            foreach (var state in controller.ProcessesEx)
            {
                path.Add(state.First().Model);
                path.Add(new InternalFlowModel(null));
            }
            path.Add(controller.VSM.Customers.First());
            Path = path;
        }

        /// <summary>
        /// this event is probably called if any kpi changes occurs. updates the datalines
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SustainEnergyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Data is rebuilt and relabelled only while the line is drawn, i.e. in calculation mode.
            if (Globals.VascoAddIn.ActiveZenmerexDocument.Mode == VascoDocument.ModeType.CalculationMode)
            {
                // InitData comes before ReLabel because the labels only read the maps and totals
                // that InitData rebuilds.
                InitData();
                ReLabel();
            }
        }

        /// <summary>
        ///   gathers data for the datalines
        /// </summary>
        protected override void InitData()
        {
            // SetPath is rerun so the path follows any processes added or removed since the last
            // build.
            SetPath();
            var controller = Globals.VascoAddIn.ActivePageController;
            // Every output is replaced with a fresh instance, so each rebuild starts from empty
            // maps and zero totals.
            processData = new Dictionary<ProcessModel, string>();
            processStairData = new Dictionary<ProcessModel, string>();
            processCycleData = new Dictionary<ProcessModel, string>();
            processInvisibleCycleData = new Dictionary<ProcessModel, string>();
            connectionData = new List<string>();
            sumKWH = 0.0;
            sumCDE = 0.0;

            // Observers recorded by the previous build are detached before this build attaches its
            // own.
            UnregisterObservers();

            // This list is shared across all groups, so each buffer or internal flow shape is
            // counted once, for the first process visited that lies to its right. Later processes
            // skip that shape.
            var usesBuffers = new List<ZenmerexShape>();

            foreach (var processVascoShapes in controller.ProcessesEx)
            {
                // Per-group accumulators, reset for each group and summed over every shape in it.
                double connectorStructure = 0.0;
                double sumEV = 0.0;
                double sumCDEProcess = 0.0;
                double sumKWHProcess = 0.0;

                foreach (var process in processVascoShapes)
                {
                    var processModel = process.Model;
                    foreach (var bufferShape in controller.GetShapes<BufferModel>())
                    {
                        // A shape counts only if its pin lies strictly left of the process, in
                        // inches; a shape at the same X is not counted for that process.
                        if (bufferShape.Shape.PinX("inch") < process.Shape.PinX("inch"))
                        {
                            if (usesBuffers.Contains(bufferShape))
                                continue;

                            var bufferProperties = bufferShape.Model.GetPropertiesByNamespace(nameSpace);
                            PropertyModel<double> Electricity = bufferProperties.Current as PropertyModel<double>;
                            PropertyModel<double> Gas = bufferProperties.Gas as PropertyModel<double>;
                            PropertyModel<double> CompressedAir = bufferProperties.CompressedAir as PropertyModel<double>;
                            // Change callbacks are attached only for buffers, each tied to the
                            // buffer model.
                            AddConnectionChangedCallback(Electricity, bufferShape.Model);
                            AddConnectionChangedCallback(Gas, bufferShape.Model);
                            AddConnectionChangedCallback(CompressedAir, bufferShape.Model);
                            // Example: Current 2, Gas 1 and CompressedAir 0.5 add 3.5 to the
                            // group's connection value.
                            connectorStructure += Electricity.Value + Gas.Value + CompressedAir.Value;
                            usesBuffers.Add(bufferShape);
                        }
                    }

                    // Internal flows are summed the same way and share the same used list, but
                    // they get no change callbacks.
                    foreach (var ifShape in controller.GetShapes<InternalFlowModel>())
                    {
                        if (ifShape.Shape.PinX("inch") < process.Shape.PinX("inch"))
                        {
                            if (usesBuffers.Contains(ifShape))
                                continue;

                            var ifProperties = ifShape.Model.GetPropertiesByNamespace(nameSpace);
                            PropertyModel<double> Electricity = ifProperties.Current as PropertyModel<double>;
                            PropertyModel<double> Gas = ifProperties.Gas as PropertyModel<double>;
                            PropertyModel<double> CompressedAir = ifProperties.CompressedAir as PropertyModel<double>;
                            connectorStructure += Electricity.Value + Gas.Value + CompressedAir.Value;
                            usesBuffers.Add(ifShape);
                        }
                    }

                    // Direct values come from the Advanced_Plugin property set, while indirect and
                    // reutilization values come from this line's namespace.
                    var processProperties = process.Model.GetPropertiesByNamespace("Advanced_Plugin");
                    var processKPIProperties = process.Model.GetPropertiesByNamespace(nameSpace);

                    var electricityDirect = processProperties.ElectricityDirect as PropertyModel<double>;
                    var compressedAirDirect = processProperties.CompressedAirDirect as PropertyModel<double>;
                    var gasDirect = processProperties.GasDirect as PropertyModel<double>;
                    // Example: direct values of 1.5, 0.25 and 0.3 add 2.05.
                    sumCDEProcess += electricityDirect.Value + compressedAirDirect.Value + gasDirect.Value;

                    var secondaryResource = (processKPIProperties.SecondaryResourcesIndirect as PropertyModel<SecondaryResourcesIndirect>).Value.GetPropertiesByNamespace(nameSpace);
                    var indirectElectricity = secondaryResource.Current as PropertyModel<double>;
                    var indirectCompressedAir = secondaryResource.CompressedAir as PropertyModel<double>;
                    var indirectGas = secondaryResource.Gas as PropertyModel<double>;
                    // This is the same direct sum plus the three indirect values from the
                    // secondary resources. With indirect values of 0.5, 0 and 0.2 and the direct
                    // 2.05 above, 2.75 is added.
                    sumKWHProcess += (electricityDirect.Value + compressedAirDirect.Value + gasDirect.Value) + indirectElectricity.Value + indirectCompressedAir.Value + indirectGas.Value;

                    var reutilizationEnergyProperties = (processKPIProperties.ReutilizationEnergy as PropertyModel<ReutilizationEnergy>).Value.GetPropertiesByNamespace(nameSpace);
                    var sumEnergyOk = reutilizationEnergyProperties.SumEnergyOk as PropertyModel<double>;
                    sumEV += sumEnergyOk.Value;
                }

                // Only the group's first model is used as a key, matching the model SetPath places
                // on the path for that group.
                processInvisibleCycleData[processVascoShapes.First().Model as ProcessModel] = "kWh/ok-p.\n";
                // Example: 2.05 is written as 2.05 followed by a newline, while the cycle text
                // puts the newline first.
                processData[processVascoShapes.First().Model as ProcessModel] = string.Format("{0:0.00}\n", sumCDEProcess);
                processStairData[processVascoShapes.First().Model as ProcessModel] = string.Format("{0:0.00}\n", sumKWHProcess);
                processCycleData[processVascoShapes.First().Model as ProcessModel] = string.Format("\n{0:0.00}", sumEV);

                // One connection entry is added per group, in ProcessesEx order, with two
                // decimals; for example 3.5 becomes 3.50.
                connectionData.Add(string.Format("{0:0.00}", connectorStructure));
            }

            // The page totals are taken from the five global KPI summaries, not from the per-group
            // sums above.
            var globalProperties = Globals.VascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace(nameSpace);
            var summaryProperties = (globalProperties.KPIProcessDirect as PropertyModel<KPIProcessDirect>)
                .Value.GetPropertiesByNamespace(nameSpace);
            var sumKWH1 = summaryProperties.SumKWH as PropertyModel<double>;
            var sumCDE1 = summaryProperties.SumCDE as PropertyModel<double>;

            var summaryProperties2 = (globalProperties.KPIProcessIndirect as PropertyModel<KPIProcessIndirect>)
                .Value.GetPropertiesByNamespace(nameSpace);
            var sumKWH2 = summaryProperties2.SumKWH as PropertyModel<double>;
            var sumCDE2 = summaryProperties2.SumCDE as PropertyModel<double>;

            var summaryProperties3 = (globalProperties.KPIProcessCycles as PropertyModel<KPIProcessCycles>)
                .Value.GetPropertiesByNamespace(nameSpace);
            var sumKWH3 = summaryProperties3.SumKWH as PropertyModel<double>;
            var sumCDE3 = summaryProperties3.SumCDE as PropertyModel<double>;

            var summaryProperties4 = (globalProperties.KPITransport as PropertyModel<KPITransport>)
                .Value.GetPropertiesByNamespace(nameSpace);
            var sumKWH4 = summaryProperties4.SumKWH as PropertyModel<double>;
            var sumCDE4 = summaryProperties4.SumCDE as PropertyModel<double>;

            var summaryProperties5 = (globalProperties.KPIBuffer as PropertyModel<KPIBuffer>)
                .Value.GetPropertiesByNamespace(nameSpace);
            var sumKWH5 = summaryProperties5.SumKWH as PropertyModel<double>;
            var sumCDE5 = summaryProperties5.SumCDE as PropertyModel<double>;

            // Example: SumKWH values of 1, 2, 0.5, 0 and 0.25 give a total of 3.75.
            this.sumKWH = sumKWH1.Value + sumKWH2.Value + sumKWH3.Value + sumKWH4.Value + sumKWH5.Value;
            this.sumCDE = sumCDE1.Value + sumCDE2.Value + sumCDE3.Value + sumCDE4.Value + sumCDE5.Value;

            // reAdd Callbacks
           var eventObserver = globalProperties.SustainEnergyLineChanged as PropertyModel<string>;
            // InitData runs on every change, so the handler is removed before it is added. This
            // keeps exactly one subscription on the global change property; it is recorded so that
            // UnregisterObservers detaches it when the line is taken off or removed.
            eventObserver.PropertyChanged -= SustainEnergyChanged_PropertyChanged;
            eventObserver.PropertyChanged += SustainEnergyChanged_PropertyChanged;
            _registeredHandlers[eventObserver] = SustainEnergyChanged_PropertyChanged;
        }

        /// <summary>
        ///   sets formatted information next to endpin of datalines
        /// </summary>
        /// <param name="shape">textshape</param>
        protected override void LabelSummary(Microsoft.Office.Interop.Visio.Shape shape)
        {
            // Four decimals are shown, so a CDE total of 0.12345 is written as 0.1235.
            AddLineText(shape, string.Format("CDE {0:0.0000} kgCO2/ok-p.\nS-EI: {1:0.0000} kWh/ok-p.", sumCDE, sumKWH), 0);
        }

        public override void LabelConnection(Microsoft.Office.Interop.Visio.Shape line, int index)
        {
            
        }

        /// <summary>
        ///   sets formatted information on given dataline position
        ///   for sinks depending on the datatype
        /// </summary>
        /// <param name="line">datalineshape</param>
        /// <param name="process">process with kpis representend by the given dataline</param>
        /// <param name="sinkType">datatype to format the information for</param>
        public override void LabelProcessSink(Microsoft.Office.Interop.Visio.Shape line, ProcessModel process, Sinktype sinkType)
        {
            // If a process is missing from the chosen map, the lookup throws and the exception is
            // swallowed here, leaving the line without text. Sink kinds other than these four add
            // nothing.
            try
            {
                // Normed shows the direct sum, Stair the direct plus indirect sum, Cycle the
                // reutilized energy, and InvisbleCycle the unit caption.
                if (sinkType == Sinktype.Normed)
                {
                    AddLineText(line, processData[process], 0);
                }
                else if (sinkType == Sinktype.Stair)
                {
                    AddLineText(line, processStairData[process], 0);
                }
                else if (sinkType == Sinktype.Cycle)
                {
                    AddLineText(line, processCycleData[process], 0);
                }else if (sinkType == Sinktype.InvisbleCycle)
                {
                     AddLineText(line, processInvisibleCycleData[process], 0);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
