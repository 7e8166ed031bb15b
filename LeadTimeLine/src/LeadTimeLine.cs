using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using WelnoVex.Data;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Model.DataLines;
using Microsoft.Office.Interop.Visio;


namespace LeadTimeLine
{
    public class LeadTimeLine : DataLine
    {
        private string timeunit;
        private double leadTimeFactoryDays;
        private double totalProcessTime;

        public LeadTimeLine(Page page, string nameSpace) : base(page, "VASCO.LeadtimeLine", "Lead Time Line")
        {
            // Both collections start empty, so lookups before they are filled throw and are
            // swallowed by the label methods.
            connectionData = new List<string>();
            processData = new Dictionary<ProcessModel, string>();

            // The unit shown after the total processing time in the summary label.
            timeunit = "s";
        }

        ~LeadTimeLine()
        {
            // The critical path property holds the handler recorded in _registeredHandlers, so a
            // line is collected only after UnregisterObservers, which the data line manager calls
            // when it takes the line off or removes it.
            UnregisterObservers();
        }

        /// <summary>
        /// Method sets the path on which the data line is based.
        /// </summary>
        override protected void SetPath()
        {
            // Resolved dynamically, so a missing "CriticalPath" property fails at runtime rather
            // than at compile time.
            dynamic pathProperty = Globals.VascoAddIn.ActivePageController.Model
                .GlobalProperties.GetPropertiesByNamespace("Vasco");
            PropertyModel<VSMPath> criticalPath = pathProperty.CriticalPath as PropertyModel<VSMPath>;
            criticalPath.PropertyChanged += CriticalPath_PropertyChanged;
            // Recorded so the finalizer can detach this handler later.
            _registeredHandlers.Add(criticalPath, CriticalPath_PropertyChanged);

            Path = criticalPath.Value;
        }

        /// <summary>
        /// Walks the critical path as KPIPlugin's lead time does: each connection carries the largest
        /// per-part buffer range before its process, each process its process time.
        /// </summary>
        protected override void InitData()
        {
            SetPath();
            connectionData = new List<string>();
            processData = new Dictionary<ProcessModel, string>();
            leadTimeFactoryDays = 0;
            totalProcessTime = 0;
            var wips = new Dictionary<string, double>();
            foreach (var model in Path ?? new VSMPath())
            {
                if (model is ProcessModel process)
                {
                    double wip = wips.Values.DefaultIfEmpty(0).Max();
                    leadTimeFactoryDays += wip;
                    connectionData.Add(string.Format("{0:0.#} fd", wip));
                    wips.Clear();

                    dynamic processProperties = process.GetPropertiesByNamespace("Vasco");
                    double time = (processProperties.ProcessTime as PropertyModel<ZenmerexTimeSpan>).Value.Convert(timeunit);
                    totalProcessTime += time;
                    processData[process] = string.Format("{0:0.#} {1}", time, timeunit);
                }
                else if (model is BufferModel buffer)
                {
                    dynamic bufferProperties = buffer.GetPropertiesByNamespace("Vasco");
                    string key = (bufferProperties.PartIdentifier as PropertyModel<string>).Value ?? "";
                    wips[key] = (wips.ContainsKey(key) ? wips[key] : 0) + (bufferProperties.RangeOfBuffer as PropertyModel<double>).Value;
                }
            }
        }

        /// <summary>
        /// Function is called when the path or its attributes have changed.
        /// </summary>
        void CriticalPath_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redrawing changes the selection, so it is saved here and restored afterwards.
            Selection selection = Globals.Application.ActiveWindow.Selection;
            // Undraw before Draw so the old shapes are not duplicated at the same position.
            Undraw();
            Draw(_xPos, _yPos);
            try
            {
                Globals.Application.ActiveWindow.Selection = selection;
            }
            catch (Exception ex)
            {
                // Restoring can fail when the saved selection refers to shapes that no longer
                // exist; that is traced, not rethrown.
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Function is always called to draw the lead time text.
        /// </summary>
        /// <param name="shape">the shape for which the summary needs to be written.</param>
        protected override void LabelSummary(Shape shape)
        {
            // Lead time with one optional decimal, so 12.35 shows as "LT: 12.4 fd".
            AddLineText(shape, string.Format("LT: {0:0.#} fd\nTPT: {1:0.#} {2}", leadTimeFactoryDays, totalProcessTime, timeunit));
        }

        /// <summary>
        /// Function is called to write text on the lines above the data venders.
        /// </summary>
        /// <param name="line">The line on which the text must be written.</param>
        /// <param name="index">The index of which the 'lead time connection' model must be written on the line.</param>
        public override void LabelConnection(Shape line, int index)
        {
            try
            {
                // An index outside connectionData leaves the line unlabeled rather than throwing.
                AddLineText(line, connectionData[index]);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Function is called to write processes times on lines containing process sinks.
        /// This is done on the lines above the processes.
        /// </summary>
        /// <param name="line">The line on which the text must be written.</param>
        /// <param name="process">The process on which line it must be drawn.</param>
        public override void LabelProcessSink(Shape line, ProcessModel process, Sinktype sinkType)
        {
            try
            {
                // Only process sinks get a time label; other sink types stay blank.
                if (sinkType == Sinktype.Process)
                { 
                    AddLineText(line, processData[process]);
                }
            }
            catch (Exception)
            {
            }
        }

        public override dynamic GetSummaryData()
        {
            dynamic dynamicDataSet = new ExpandoObject();
            dynamicDataSet.TotalProcessTime = totalProcessTime;
            dynamicDataSet.leadTimeFactoryDays = leadTimeFactoryDays;
            dynamicDataSet.VA = new List<string>();
            // Process times are listed in path order, skipping path elements that are not
            // processes.
            for(int i = 0; i < Path?.Count; i++)
            {
                ProcessModel process = Path[i] as ProcessModel;
                if(process != null)
                {
                    dynamicDataSet.VA.Add(processData[process]);
                }
            }
            // Returns the live list, so later changes to connectionData show up in this result.
            dynamicDataSet.NVA = connectionData;
            return dynamicDataSet;
        }
    }
}
