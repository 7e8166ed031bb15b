/*
 * Keeps one shared list of data lines and redraws them when the document mode or the page's
 * visible data lines change. In calculation mode every registered line is undrawn and the visible
 * ones are drawn again, stacked upward. In any other mode they are only undrawn. Lines stay in the
 * list across redraws; only RemoveDataLineFromManager drops one, and the static events report
 * additions and removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Visio;
using WelnoVex.Models;
using Application = Microsoft.Office.Interop.Visio.Application;
using Task = System.Threading.Tasks.Task;
using RalraRa.Models;

namespace RalraRa.Model.DataLines
{
    public class DataLineManager
    {
        private static readonly DataLineManager _instance;

        /// <summary>
        /// The static constructor builds the only instance, so the event subscriptions in the
        /// private constructor happen once.
        /// </summary>
        static DataLineManager()
        {
            _instance = new DataLineManager();
        }

        private List<DataLine> _activeDataLines = new List<DataLine>();

        private DataLineManager()
        {
            VascoDocument.VascoModeChanged += (es, ea) => { UpdateDataLines(); };
            PageModel.DataLineVisibilityChanged += (es, ea) => { UpdateDataLines(ea.dataLines); };
        }

        public static DataLineManager Instance => _instance;

        public static EventHandler<DataLine> DataLineAdded;

        public static EventHandler<DataLine> DataLineRemoved;

        public List<DataLine> getDataLines()
        {
            return _activeDataLines;
        }

        public void AddDataLineToManager(DataLine line)
        {
            // Lines are keyed by DataLineID; a second line with a known ID is not kept, but the
            // event is raised again, so the pages of a newly opened drawing learn of the line too.
            if (!_activeDataLines.Select(x => x.DataLineID).Contains(line.DataLineID))
            {
                _activeDataLines.Add(line);
            }   
            DataLineAdded?.Invoke(this, line);

            UpdateDataLines();
        }

        public void RemoveDataLineFromManager(DataLine line)
        {

            // SingleOrDefault would throw on duplicate IDs; AddDataLineToManager's ID check keeps
            // the list free of them.
            var existingDataLine = _activeDataLines.SingleOrDefault(x => x.DataLineID == line.DataLineID);
            if (existingDataLine != null)
            {
                existingDataLine.UnregisterObservers();
                existingDataLine.Undraw();
                _activeDataLines.Remove(existingDataLine);
                DataLineRemoved?.Invoke(this, line);
            }

            UpdateDataLines();
        }

        public void UpdateDataLines(List<DataLineModel> lines = null)
        {
            // With no list given, the active page's visible data lines are used.
            if (lines == null)
                lines = Globals.VascoAddIn?.ActivePageController?.Model.DataLinesVisible.Value;
            if (Globals.VascoAddIn?.ActiveZenmerexDocument?.Mode == VascoDocument.ModeType.CalculationMode)
            {
                RemoveDataLines();
                DrawDataLine(lines);
            }
            else
            {
                RemoveDataLines();
            }
        }

        private void RemoveDataLines()
        {
            foreach (var line in _activeDataLines)
            {
                line.UnregisterObservers();
                line.Undraw();
            }
        }

        public void DrawDataLine(List<DataLineModel> dataLineModels)
        {
            // Lines are drawn at x 2, stacked upward from 2.4 in descending Order; only entries
            // with an Order and Visible set take part. Example: two lines with zero offsets land
            // at 2.4 and 2.9, and a bottom offset of 0.1 on the second moves it to 3.0.
            double yPos = 2.4;
            const double lineSpacing = 0.5;
            const double xMargin = 2;
            dataLineModels = dataLineModels.Where(x => x.Order != null && x.Visible.Value).OrderByDescending(x => x.Order.Value)
                .ToList();
            foreach (var item in dataLineModels)
            {
                // Single throws unless exactly one registered line has the model's ID, so a line
                // must be added to the manager before it can be shown.
                var dataLine = _activeDataLines.Single(x => x.DataLineID == item.DataLineId.Value);
                dataLine.SetPage(Globals.Application.ActivePage);
                yPos += dataLine.yBottomOffset;
                dataLine.Draw(xMargin, yPos);
                yPos += lineSpacing + dataLine.yTopOffset;
            }
        }
    }
}
