/*
 * Keeps a page's list of data line entries in step with the static DataLineAdded and
 * DataLineRemoved events of DataLineManager. The list is a property registered in the "Vasco"
 * namespace, so it is saved with the page's other properties. An added line becomes a hidden entry
 * ordered after the highest existing order. A removed line's entry is dropped, and later orders
 * shift down to close the gap. The constructor subscribes to both events and Detach unsubscribes,
 * so a page must be detached once it is no longer used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using WelnoVex;
using WelnoVex.Graph;
using WelnoVex.Models;
using WelnoVex.Models.Serialization;
using RalraRa.Model.DataLines;

namespace RalraRa.Models
{
    public class PageModel : VascoModel
    {
        /// <summary>
        /// A static delegate field shared by all pages; its arguments carry a list of data line
        /// entries.
        /// </summary>
        public static EventHandler<DataLineVisibilityChangedEventArgs> DataLineVisibilityChanged;

        public class DataLineVisibilityChangedEventArgs : EventArgs
        {
            public List<DataLineModel> dataLines;
        }

        /// <summary>
        /// Entries created by these handlers are numbered 1, 2, 3 and so on: each add takes the
        /// highest order plus one, and each removal shifts the higher orders down by one.
        /// </summary>
        public PropertyModel<List<DataLineModel>> DataLinesVisible = new PropertyModel<List<DataLineModel>>();

        public PageModel()
        {
            List<DataLineModel> emptyDataLinesList = new List<DataLineModel>();
            this.DataLinesVisible.Name = "DataLinesVisible";
            // Starts empty, so the first data line added gets order 1.
            this.DataLinesVisible.Value = emptyDataLinesList;
            var collection = this.GetPropertiesByNamespace("Vasco");
            // Registers the list under the "Vasco" namespace so it is serialized with the other
            // properties.
            collection.DataLinesVisible = DataLinesVisible;

            // The static events hold the page and notify it until Detach, when it is discarded.
            DataLineManager.DataLineAdded += DataLineAdded;
            DataLineManager.DataLineRemoved += DataLineRemoved;
        }

        /// <summary>
        /// Stops the data line events for a page that is discarded.
        /// </summary>
        public void Detach()
        {
            DataLineManager.DataLineAdded -= DataLineAdded;
            DataLineManager.DataLineRemoved -= DataLineRemoved;
        }

        public override void SetupGraphCalculations(VsmCalculation GC)
        {
            base.SetupGraphCalculations(GC);
        }

        public override void DisableGraphCalculations()
        {
            base.DisableGraphCalculations();
        }

        private void DataLineAdded(object sender, DataLine line)
        {
            // SingleOrDefault throws if two entries share this ID.
            DataLineModel dlm = this.DataLinesVisible.Value.Where(x => x.DataLineId.Value == line.DataLineID).SingleOrDefault();
            if (dlm != null)
            {
                // An entry with both an order and a name means the line is already tracked, so a
                // repeated add changes nothing. An entry missing either is dropped and rebuilt at
                // the end of the order.
                if (dlm.Order != null && dlm.Name != null)
                    return;
                else
                {
                    this.DataLinesVisible.Value.Remove(dlm);
                }
            }
            var orderedDataLines = this.DataLinesVisible.Value.Where(x => x.Order != null);

            int max = 0;
            // Example: orders 1, 2 and 4 give a max of 4 and a new order of 5; with no ordered
            // entries the new order is 1.
            if (orderedDataLines.Count() > 0)
            {
                max = orderedDataLines.Max(x => x.Order.Value);
            }
            // New entries start hidden; Visible must be set elsewhere to show the line.
            DataLineModel dataLine = new DataLineModel(this)
            {
                Visible = new PropertyModel<bool>() { Name = "Visible", Value = false },
                DataLineId = new PropertyModel<string>() { Name = "DataLineId", Value = line.DataLineID },
                Order = new PropertyModel<int>() { Name = "Order", Value = max + 1 },
                Name = new PropertyModel<string>() { Name = "Name", Value = line.DataLineName }

            };

            this.DataLinesVisible.Value.Add(dataLine);
        }

        private void DataLineRemoved(object sender, DataLine line)
        {
            // Stays -1 when no entry matches; that case returns before the renumbering.
            int order = -1;
            DataLineModel removedDataLineModel = null;
            // The loop does not stop at the first match, so if IDs repeat the last match is
            // removed.
            foreach (var dlm in this.DataLinesVisible.Value)
            {
                if (dlm.DataLineId.Value == line.DataLineID)
                {
                    removedDataLineModel = dlm;
                    // An entry without an order leaves the others' orders as they are.
                    order = dlm.Order != null ? dlm.Order.Value : int.MaxValue;
                }
            }
            if (removedDataLineModel == null)
            {
                return;
            }
            this.DataLinesVisible.Value.Remove(removedDataLineModel);
            // Example: with orders 1, 2 and 3, removing order 2 turns 3 into 2 and leaves 1 as it
            // is.
            foreach (var dlm in this.DataLinesVisible.Value)
            {
                if (dlm.Order != null && dlm.Order.Value > order)
                {
                    dlm.Order.Value = dlm.Order.Value - 1;
                }
            }
        }
    }
}
