/*
 * Shows and edits a list of transportation system models in a WPF DataGrid, using the same pattern
 * as the shift model grid. InitViewModel sets Config, which builds the columns, and then the list
 * property, whose setter fills ViewModel with each model's "Vasco" property set. The add and
 * remove buttons change the list, call UpdateViewModel, and fire a change notification. Removal
 * goes by the grid's selected index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WelnoVex.Config;
using WelnoVex.Models;
using WelviDor.Converters;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for TransportationSystemsGrid.xaml
    /// </summary>
    public partial class TransportationSystemsGrid : UserControl
    {
        private ModelConfig _config;

        public ObservableCollection<object> ViewModel { get; set; } = new ObservableCollection<object>();

        private ModelConfig Config
        {
            get { return _config; }
            set { _config = value; UpdateDatagrid(); }
        }

        private PropertyModel<List<TransportationSystemModel>> _transportationSystemModels;
        public PropertyModel<List<TransportationSystemModel>> TransportationSystemModels 
        { 
            get 
            { 
                return _transportationSystemModels; 
            } 
            set 
            { 
                _transportationSystemModels = value;
                UpdateViewModel();
            } 
        }

        /// <summary>
        /// Rows are added in list order, so grid row i matches list item i. The remove handler
        /// relies on this.
        /// </summary>
        private void UpdateViewModel()
        {
            ViewModel.Clear(); foreach (var s in _transportationSystemModels.Value) ViewModel.Add(s.GetPropertiesByNamespace("Vasco"));
        }

        public void InitViewModel(ModelConfig config, PropertyModel<List<TransportationSystemModel>> transportSystemPropertyModels)
        {
            Config = config;
            TransportationSystemModels = transportSystemPropertyModels;
        }

        public TransportationSystemsGrid()
        {
            InitializeComponent();
            // Config is null during construction, so this returns without adding columns.
            UpdateDatagrid();

            DataContext = this;
        }

        public void UpdateDatagrid()
        {
            if (Config == null)
                return;
            

            foreach (WelviDor.Config.VsmFieldDefinition def in Config.Fields.Values)
            {
                string label = def.PropertyForm.Label;
                // For example, "Width" with unit "%" gives "Width [%]" and also gets the
                // percentage converter below.
                if (def.Unit != "")
                    label += " [" + def.Unit + "]";
                if(label != "")
                {
                    var binding = new Binding(def.Id + ".Value");
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                    binding.StringFormat = def.PropertyForm.Format;

                    if (def.Unit == "%")
                    {
                        binding.Converter = new PercentageToDoubleConverter();
                    }

                   
                    // Calculated fields are read-only. Unlike the shift grid, time spans get no
                    // converter here.
                    DataGrid.Columns.Add(new DataGridTextColumn() { Header = label, Binding = binding, IsReadOnly = def.IsCalculated });
                    
                }
            }
        }

        /// <summary>
        /// Notifies listeners after a cell edit. The edited value itself is written when the cell
        /// loses focus.
        /// </summary>
        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // make sure to refresh stuff! 
            if (TransportationSystemModels != null)
                TransportationSystemModels.FirePropertyChanged();


        }

        private void Button_Click_AddTransportationSystem(object sender, RoutedEventArgs e)
        {
            // The new row uses the parameterless constructor's defaults. The model is notified
            // afterward.
            TransportationSystemModels.Value.Add(new TransportationSystemModel());
            // The rows are rebuilt before notifying, so listeners see the new row in the grid.
            UpdateViewModel();
            TransportationSystemModels.FirePropertyChanged();
        }

        private void Button_Click_RemoveTransportationSystem(object sender, RoutedEventArgs e)
        {
            var selectedIndex = DataGrid.SelectedIndex;
            // SelectedIndex is -1 when no row is selected, so nothing is removed.
            if (selectedIndex < 0)
                return;
            TransportationSystemModels.Value.RemoveAt(selectedIndex);
            UpdateViewModel();
            TransportationSystemModels.FirePropertyChanged();
        }
    }
}
