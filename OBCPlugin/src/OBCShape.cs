/*
 * Draws a bar chart inside a frame info box, with one bar shape for each process model on the
 * critical path. Each bar's cells hold times as a percentage of the largest time found. RebuildObc
 * reads the path and computes the maxima. It then makes sure a frame exists and matches the bar
 * count to the process count, dropping and grouping new bars or deleting extra ones. Finally it
 * places and fills each bar and widens the frame. During a rebuild it subscribes to the time and
 * utilisation properties of every process, so any change to them triggers another full rebuild.
 * registeredHandlers records those subscriptions so that the next rebuild, or ClearOBC, can remove
 * them first.
 */
using Microsoft.Office.Interop.Visio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;

namespace OBCPlugin
{
    public class OBCShape
    {
        private ZenmerexAddIn vascoAddIn;

        private PropertyModel<VSMPath> criticalPath;
        /// <summary>
        /// Bars in left-to-right order; index i belongs to the i-th process model of the last
        /// rebuild.
        /// </summary>
        private List<Shape> obcBars = new List<Shape>();
        private string visioShapeKey;
        private string nameSpace;
        /// <summary>
        /// Records every subscription made during a rebuild so that UnregisterObservers can undo
        /// all of them.
        /// </summary>
        private Dictionary<PropertyModel, PropertyChangedEventHandler> registeredHandlers =
            new Dictionary<PropertyModel, PropertyChangedEventHandler>();

        /// <summary>
        /// Matched as a name prefix, because Visio appends a ".n" suffix to the names of duplicate
        /// shapes.
        /// </summary>
        private string shapeName = "OBC.Bar Chart";

        public OBCShape(string nameSpace, string visioShapeKey, PropertyModel<VSMPath> criticalPath, ZenmerexAddIn vascoAddIn,  Shape frameShape = null)
        {
            this.vascoAddIn = vascoAddIn;
            this.criticalPath = criticalPath;
            this.visioShapeKey = visioShapeKey;
            this.nameSpace = nameSpace;

            if (frameShape != null)
            {
                BindToVisioShape(frameShape);
            }
        }

        /// <summary>
        /// Any change to an observed property redraws the whole chart.
        /// </summary>
        private void OBCShape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RebuildObc();
        }

        public void BindToVisioShape(Shape frameShape)
        {
            // Only direct children of the frame are scanned, and their order in Shapes becomes the
            // bar order.
            foreach (Shape shape in frameShape.Shapes)
            {
                if (shape.Name.StartsWith(shapeName))
                {
                    obcBars.Add(shape);
                }
            }
        }

        /// <summary>
        /// Only stops observing; the frame and the bars stay on the page.
        /// </summary>
        public void ClearOBC()
        {
            UnregisterObservers();
        }

        public void RebuildObc()
        {
            // A null path returns early and leaves the shapes and the current subscriptions
            // untouched.
            VSMPath vsmPath = this.criticalPath.Value;
            if (vsmPath == null)
            {
                return;
            }

            // Example: maxima of 40 s ATT, 50 s CTT and 60 s cycle time give a denominator of 60.
            double maxAtt = 0.0;
            double maxCtt = 0.0;
            double maxCycleTime = 0.0;
            List<ProcessModel> processModelList = new List<ProcessModel>();

            foreach (ModelBase item in vsmPath)
            {
                // Path items that are not a ProcessModel are skipped, so only process models get
                // bars.
                ProcessModel processModel = item as ProcessModel;
                if(processModel != null)
                {
                    processModelList.Add(processModel);
                    var processProperties = processModel.GetPropertiesByNamespace("Vasco");

                    var att = processProperties.ATT as PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>;
                    var ctt = processProperties.CTT as PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>;
                    var cycleTime = processProperties.CycleTime as PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>;
                    var utilisationProcess = processProperties.UtilisationProcess as PropertyModel<double>;

                    maxAtt = Math.Max(maxAtt, att.Value.Seconds);
                    maxCtt = Math.Max(maxCtt, ctt.Value.Seconds);
                    maxCycleTime = Math.Max(maxCycleTime, cycleTime.Value.Seconds);
                }
            }

            // The common scale is the largest of all three maxima; if every time is 0 it is 1, so
            // every bar is 0 rather than a division by zero.
            double denominator = Math.Max(maxAtt, Math.Max(maxCtt, maxCycleTime));
            if (denominator == 0)
            {
                denominator = 1;
            }

            // Old subscriptions are removed before the loop below adds new ones, so each rebuild
            // holds one set per process.
            UnregisterObservers();

            Page page = Globals.Application.ActivePage;
            Shape frameShape = vascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);
            // A frame that is missing or reports ID 0 is replaced with a new one. The cached bars
            // are dropped with it, since they belonged to the old frame.
            if (frameShape == null || frameShape.ID == 0)
            {
                frameShape = vascoAddIn.ActivePageController.AddInfoBox(nameSpace, visioShapeKey, "OBC.Frame");
                obcBars.Clear();
            }

            frameShape.Text = "";

            bool invalid = false;
            // If any cached bar has ID 0, the whole cache is discarded. The remaining bars are
            // deleted and every bar is dropped again, which keeps the bar order consistent.
            foreach (Shape shape in obcBars)
            {
                if (shape.ID == 0)
                {
                    invalid = true;
                }
            }

            if (invalid)
            {
                foreach (Shape shape in obcBars)
                {
                    if (shape.ID != 0)
                    {
                        shape.Delete();
                    }
                }

                obcBars.Clear();
            }

            int obcBarsCount = obcBars.Count();
            int processCount = processModelList.Count();

            frameShape.SetLocPinX(0, "inch");
            frameShape.SetLocPinY(0, "inch");

            // Example: 5 processes and 3 cached bars mean 2 new bars are dropped and each is
            // grouped into the frame.
            if (processCount > obcBarsCount)
            {
                for (int i = 0; i < processCount - obcBarsCount; i++)
                {
                    // Dropped at 2,2 inches; the loop below moves it to its real position.
                    var newshape = Utilities.DropShapeToPage(shapeName, 2, 2, nameSpace);
                    obcBars.Add(newshape);
                    newshape.BringToFront();

                    // Selecting the frame and the new bar and then calling AddToGroup makes the
                    // bar a member of the frame's group.
                    var selection = page.CreateSelection(VisSelectionTypes.visSelTypeEmpty, VisSelectMode.visSelModeSkipSuper);
                    selection.Select(frameShape, (short)VisSelectArgs.visSelect);
                    selection.Select(newshape, (short)VisSelectArgs.visSelect);
                    selection.AddToGroup();
                }
            }

            else if (processCount < obcBarsCount)
            {
                // The extra bars are collected first, so that removing them does not shift the
                // indices being read. Example: 3 processes and 5 bars delete the bars at indices 3
                // and 4.
                var toBeDeleted = new List<Shape>();
                for (int i = processCount; i < obcBarsCount; i++)
                {
                    toBeDeleted.Add(obcBars[i]);
                }

                foreach (var shape in toBeDeleted)
                {
                    obcBars.Remove(shape);
                    shape.DeleteEx((short)VisDeleteFlags.visDeleteNormal);
                }
            }

            // Bar pins run 0.6 inch apart from 0.4, giving 0.4, 1.0 and 1.6 for three processes.
            double locPinX = 0.4;
            for (int i = 0; i < processModelList.Count(); i++)
            {
                var processModel = processModelList[i];
                var shape = obcBars[i];
                shape.SetPinY(0.15748, "inch");
                shape.SetPinX(locPinX, "inch");

                locPinX += 0.6;

                var processProperties = processModel.GetPropertiesByNamespace("Vasco");
                var cycleTime = processProperties.CycleTime as PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>;
                var ctt = processProperties.CTT as PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>;
                var att = processProperties.ATT as PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>;
                var processNumber = processProperties.ProcessNumber as PropertyModel<string>;
                var utilisationProcess = processProperties.UtilisationProcess as PropertyModel<double>;

                // The VA value comes from cycle time; nva stays 0, so the NVA cell always receives
                // 0.
                double va = cycleTime.Value.Seconds;
                double nva = 0;

                if (double.IsNaN(va))
                {
                    va = 0;
                }

                if (double.IsNaN(nva))
                {
                    nva = 0;
                }

                // Written as a formula. Example: CTT 30 s at utilisation 0.5 with a denominator of
                // 60 gives "=25".
                obcBars[i].CellsU["Prop.YamazumiBarChart_CTT"].SetValue(string.Format("={0}", (ctt.Value.Seconds*100*utilisationProcess.Value) / denominator));
                obcBars[i].CellsU["Prop.YamazumiBarChart_APTT"].SetValue(string.Format("={0}", (att.Value.Seconds *100*utilisationProcess.Value) / denominator));
                // Written as a quoted string with no percentage scaling: ATT 40 s at utilisation
                // 0.5 gives "20".
                obcBars[i].CellsU["Prop.YamazumiBarChart_ProcessAPTT"].SetValue(string.Format("\"{0}\"", att.Value.Seconds * utilisationProcess.Value));
                obcBars[i].CellsU["Prop.YamazumiBarChart_VA"].SetValue(string.Format("={0}", (va * 100) / denominator));
                obcBars[i].CellsU["Prop.YamazumiBarChart_NVA"].SetValue(string.Format("={0}", (nva * 100) / denominator));
                obcBars[i].CellsU["Prop.YamazumiBarChart_ProcessID"].SetValue(processNumber.Value);

                // One subscription for each of the four properties of this process, all recorded
                // in registeredHandlers.
                AddObcChangedCallback(cycleTime);
                AddObcChangedCallback(ctt);
                AddObcChangedCallback(att);
                AddObcChangedCallback(utilisationProcess);
            }

            // Example: 3 processes give a frame width of 0.7 + 2.1 = 2.8 inches.
            double width = 0.7 + processCount * 0.7;

            frameShape.SetWidth(width, "inch");

            frameShape.UpdateAlignmentBox();

            // Hands the resized frame back to the page controller under the same key.
            vascoAddIn.ActivePageController.UpdateInfoBox(visioShapeKey, frameShape);
        }

        private void AddObcChangedCallback(PropertyModel property)
        {
            property.PropertyChanged += OBCShape_PropertyChanged;
            // Dictionary.Add throws ArgumentException if the same property is registered twice
            // before a clear.
            registeredHandlers.Add(property, OBCShape_PropertyChanged);
        }

        private void UnregisterObservers()
        {
            foreach (var propertyHandlerpair in registeredHandlers)
            {
                // Each handler is removed through the exact delegate that was stored with it.
                propertyHandlerpair.Key.PropertyChanged -= propertyHandlerpair.Value;
            }

            registeredHandlers.Clear();
        }
    }
}
