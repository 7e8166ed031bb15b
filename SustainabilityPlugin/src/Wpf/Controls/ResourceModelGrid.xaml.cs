/*
 * Shows a list of resource entries as an editable grid whose columns come from a model config.
 * Setting Config rebuilds the columns. Each column is a template column whose cell holds a
 * VascoPropertyControl, bound two-way to the field Id on the row. Setting
 * ResourceManagementPropertyModel refills ViewModel with each entry's property set for the current
 * namespace. Ending a cell edit or moving the current cell calls FirePropertyChanged on the list
 * model, so its listeners hear about grid edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SustainabilityPlugin.Core.Models;
using WelnoVex.Models;
using WelviDor.Config;
using WelviDor.Controls;
using WelnoVex.Config;

namespace SustainabilityPlugin.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ResourceModelGrid.xaml
    /// </summary>
    public partial class ResourceModelGrid : UserControl
    {
        /// <summary>
        /// Namespace used to pick each entry's property set. InitViewModel must set it before the
        /// list is assigned, because the list setter reads it.
        /// </summary>
        private string nameSpace;        

        /// <summary>
        /// Row collection for the grid. It is cleared and refilled as a whole whenever the list
        /// model is replaced.
        /// </summary>
        public ObservableCollection<object> ViewModel { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// Starts as a new empty model and is replaced only when InitViewModel gets a non-null key.
        /// </summary>
        private WelnoVex.Models.PropertyModel<string> SelectedResourceModelKey { get; set; } = new PropertyModel<string>();

        private WelnoVex.Config.ModelConfig _config;


        private WelnoVex.Config.ModelConfig Config {
            get {
                return _config;
            }
            // Assigning a config at once regenerates the columns from its field definitions.
            set {
                _config = value;
                UpdateDatagrid();
            }
        }

        private PropertyModel<List<ResourceManagement>> _resourceManagement;

        public PropertyModel<List<ResourceManagement>> ResourceManagementPropertyModel
        {
            get { return _resourceManagement; }
            set
            {
                _resourceManagement = value;
                // Clearing first means reassigning the list replaces the rows instead of appending
                // to them.
                ViewModel.Clear();

                foreach (var element in _resourceManagement.Value)
                {
                    ViewModel.Add(element.GetPropertiesByNamespace(nameSpace));
                }
            }
        }

        public void InitViewModel(WelnoVex.Config.ModelConfig config,
            WelnoVex.Models.PropertyModel<List<ResourceManagement>> resourceManagementPropertyModel,
            string nameSpace,
            WelnoVex.Models.PropertyModel<string> selectedResourceModelKey = null)
        {
            this.nameSpace = nameSpace;

            // Config is set before the list, so the columns exist when the rows arrive.
            Config = config;

            ResourceManagementPropertyModel = resourceManagementPropertyModel;

            if (selectedResourceModelKey != null)
            {
                SelectedResourceModelKey = selectedResourceModelKey;
            }
        }

        public ResourceModelGrid()
        {
            InitializeComponent();
            // Config is still null here, so this call returns at once and the columns come later
            // from InitViewModel.
            UpdateDatagrid();

            // Makes the control itself the binding source for its XAML.
            DataContext = this;
        }

        public void UpdateDatagrid()
        {
            if (Config == null)
            {
                return;
            }

            DataGrid.Columns.Clear();

            foreach (WelviDor.Config.VsmFieldDefinition definition in Config.Fields.Values)
            {
                var label = definition.PropertyForm.Label;

                // For example, label "Mass" with unit "kg" becomes "Mass [kg]".
                if (definition.Unit != "")
                {
                    label = label + " [" + definition.Unit + "]";
                }

                // A unit always leaves the label non-empty, so only fields with neither label nor
                // unit get no column.
                if (label == "") continue;

                // Create Visual Tree
                DataTemplate cellTemplate = new DataTemplate();
                cellTemplate.DataType = typeof(PropertyModel);

                FrameworkElementFactory PropControl = new FrameworkElementFactory(typeof(VascoPropertyControl));

                PropControl.Name = "MyVascoPropertyControl";

                // The path is the field Id, resolved against each row's property set. A null Id
                // becomes an empty path.
                Binding b = new Binding(definition.Id ?? "");

                b.Mode = System.Windows.Data.BindingMode.TwoWay;

                b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                PropControl.SetBinding(VascoPropertyControl.VsmFieldProperty, b);

                cellTemplate.VisualTree = PropControl;

                // The cell style is looked up in the grid's XAML resources, and the same instance
                // is shared by all columns.
                var cellStyle = (Style)DataGrid.Resources["NoTabStopColumn"];

                DataGridTemplateColumn column = new DataGridTemplateColumn()
                {
                    Header = label,
                    IsReadOnly = false,
                    CellTemplate = cellTemplate,
                    CellStyle = cellStyle
                };

                DataGrid.Columns.Add(column);
            }
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (ResourceManagementPropertyModel != null)
            {
                ResourceManagementPropertyModel.FirePropertyChanged();
            }
        }

        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            ResourceManagementPropertyModel.FirePropertyChanged();
        }
    }
}
