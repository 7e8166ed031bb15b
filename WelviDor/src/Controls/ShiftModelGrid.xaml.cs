/*
 * Shows and edits a list of shift models in a WPF DataGrid. InitViewModel must be called first:
 * setting Config adds one text column per labelled field, and setting ShiftModelPropertyModel
 * fills ViewModel with each model's "Vasco" property set as rows, which the grid finds through
 * DataContext = this. The add and remove buttons change the underlying list, reassign the property
 * to rebuild the rows, then fire a change notification. Finished cell edits fire the same
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using WelnoVex.Config;
using WelnoVex.Models;
using WelviDor.Converters;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for ShiftModelGrid.xaml
    /// </summary>
    public partial class ShiftModelGrid : UserControl
    {
        private ModelConfig _config;
        private VascoModel _vascoModel;
        private PropertyModel<List<ShiftModel>> _shiftModelPropertyModel;
        /// <summary>
        /// Starts as a fresh, empty model, and InitViewModel replaces it only when a key model is
        /// passed in.
        /// </summary>
        private PropertyModel<string> SelectedShiftModelKey { get; set; } = new PropertyModel<string>();
        private Type _shiftModelType;

        public ObservableCollection<object> ViewModel { get; set; } = new ObservableCollection<object>();

        private ModelConfig Config
        {
            get { return _config; }
            set { _config = value; UpdateDatagrid(); }
        }

        private VascoModel VascoModel
        {
            get { return _vascoModel; }
            set { _vascoModel = value; }
        }

        public PropertyModel<List<ShiftModel>> ShiftModelPropertyModel
        {
            get { return _shiftModelPropertyModel; }
            // Any assignment, even of the same instance, clears and refills the rows, and the add
            // and remove handlers depend on this.
            set { _shiftModelPropertyModel = value; ViewModel.Clear(); foreach (var s in _shiftModelPropertyModel.Value) ViewModel.Add(s.GetPropertiesByNamespace("Vasco")); }
        }

        private Type ShiftModelType
        {
            get { return _shiftModelType; }
            set { _shiftModelType = value; }
        }


        /// <summary>
        /// Config is set before the list so the columns exist before rows are added.
        /// </summary>
        public void InitViewModel(VascoModel vascoModel, ModelConfig config, Type shiftModelType, PropertyModel<List<ShiftModel>> shiftModelPropertyModel, PropertyModel<string> selectedShiftModelKey = null)
        {
            Config = config;
            VascoModel = vascoModel;
            ShiftModelType = shiftModelType;
            ShiftModelPropertyModel = shiftModelPropertyModel;
            if (selectedShiftModelKey != null) SelectedShiftModelKey = selectedShiftModelKey;
        }


        public ShiftModelGrid()
        {
            InitializeComponent();
            // Config is still null here, so this returns at once and the columns come later from
            // InitViewModel.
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
                // For example, label "Length" with unit "m" gives the header "Length [m]". A field
                // with an empty label and an empty unit gets no column.
                if (def.Unit != "")
                    label += " [" + def.Unit + "]";
                if (label != "")
                {
                    // The path binds to the Value of the property named by the field Id in the
                    // row's property set, for example "Speed.Value".
                    var binding = new Binding(def.Id + ".Value");
                    // The source is written only when the cell loses focus, not on every
                    // keystroke.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

                    binding.StringFormat = def.PropertyForm.Format;
                    if(def.Unit == "%")
                    {
                        binding.Converter = new PercentageToDoubleConverter();
                    }
                    // This check runs after the percentage check, so a time-span field replaces
                    // any percentage converter, and the converter receives the whole field
                    // definition as its parameter.
                    if(def.Type == "ZenmerexTimeSpan")
                    {
                        binding.ConverterParameter = def;
                        binding.Converter = new VascoTimeSpanToString();
                    }
                    // Calculated fields are read-only and drawn in dark slate gray, so they stand
                    // apart from editable black cells.
                    DataGrid.Columns.Add(new DataGridTextColumn() { Header = label, Binding = binding, IsReadOnly = def.IsCalculated, Foreground = def.IsCalculated ? new SolidColorBrush(Colors.DarkSlateGray) :new SolidColorBrush(Colors.Black) });

                }
            }
        }


        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // make sure to refresh stuff! 
            if (ShiftModelPropertyModel != null)
                ShiftModelPropertyModel.FirePropertyChanged();
        }

        private void Button_Click_RemoveShiftModel(object sender, RoutedEventArgs e)
        {
            // The row is a property set whose type is not known at compile time, so its members
            // are reached through dynamic.
            dynamic selectedItem = DataGrid.SelectedItem;
            if(selectedItem != null)
            {
                PropertyModel<string> propertyModel = selectedItem.ShiftModelID as PropertyModel<string>;

                ShiftModel shiftModelToRemove = null;

                // The selected item is a generic view model whose type is not known here.
                // Only the identifier "ShiftModelID" from the "Vasco" namespace is known, so that one is compared.
                // So here I search in the ViewModel, for the instance of the ShiftModel I want to remove.
                foreach (var model in ShiftModelPropertyModel.Value)
                {
                    dynamic modelProperties = model.GetPropertiesByNamespace("Vasco");
                    var shiftModelId = modelProperties.ShiftModelID as PropertyModel<string>;

                    // If several models share the ID, the last one wins. If none match, the
                    // variable stays null and Remove changes nothing.
                    if (shiftModelId.Value == propertyModel.Value)
                    {
                        shiftModelToRemove = model;
                    }
                }

                // Remove the model from the actual shift model configuration list... and notify everyone
                ShiftModelPropertyModel.Value.Remove(shiftModelToRemove);
                // Assigning the property to itself runs its setter, which rebuilds the grid rows
                // from the changed list.
                var tmpModel = ShiftModelPropertyModel;
                ShiftModelPropertyModel = tmpModel;
                ShiftModelPropertyModel.FirePropertyChanged();
            }
            
        }

        private void Button_Click_AddNewShiftModel(object sender, RoutedEventArgs e)
        {
            // Create a new instance of the configured shift model type.

            ShiftModel shiftModel = Activator.CreateInstance(ShiftModelType, new object[] { VascoModel, Guid.NewGuid().ToString(), ShiftModelPropertyModel }) as ShiftModel;

            // The new model was built through reflection, so ShiftModelType must have a public
            // constructor taking the model, a new GUID string as ID, and the list property.
            ShiftModelPropertyModel.Value.Add(shiftModel);
            var tmpModel = ShiftModelPropertyModel;
            ShiftModelPropertyModel = tmpModel;
            ShiftModelPropertyModel.FirePropertyChanged();
        }
    }
}
