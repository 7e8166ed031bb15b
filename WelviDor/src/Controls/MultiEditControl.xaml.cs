/*
 * Builds a data grid's columns at run time from the keys of the view model's first item, with one
 * column per key. Setting ViewModel sets the DataContext and rebuilds the columns. The first key
 * becomes a row-header column and each later key a property-editor column, all bound two-way so
 * edits reach the item at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WelnoVex.Models;
using WelviDor.ViewModels;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for MultiEditControl.xaml
    /// </summary>
    public partial class MultiEditControl : UserControl
    {
        private ViewModelBase _viewModel;
        /// <summary>
        /// Every assignment, including the one in the constructor, clears and recreates the grid
        /// columns.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
            set {
                _viewModel = value;
                this.DataContext = _viewModel;
                InitializeDatagrid();
            }
        }

        public MultiEditControl(ViewModelBase viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        public void InitializeDatagrid()
        {
            // A null view model leaves the existing columns untouched.
            if (ViewModel == null)
            {
                return;
            }

            MultiPropertyGrid.Columns.Clear();

            bool firstColumn = true;

            // The view model must be a MultiPropertiesViewModel with at least one item, because
            // the cast result is used without a null check and First throws on an empty sequence.
            // Only the first item's keys shape the columns. For example, keys Name, Width and
            // Height give one row-header column bound to Name and two editor columns bound to
            // Width and Height.
            foreach (string key in (((ViewModel as MultiPropertiesViewModel).Items.First() as IDictionary<string, object>).Keys))
            {
                if (firstColumn)
                {
                    DataTemplate template = new DataTemplate();
                    template.DataType = typeof(PropertyModel);

                    FrameworkElementFactory factory = new FrameworkElementFactory(typeof(MultiEditRowHeader));
                    factory.Name = "MyHeader";
                    // UpdateSourceTrigger.PropertyChanged pushes each change to the source as it
                    // happens, not when the cell loses focus.
                    Binding b = new Binding(key);
                    b.Mode = BindingMode.TwoWay;
                    b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    factory.SetBinding(MultiEditRowHeader.RowHeaderProperty, b);
                    template.VisualTree = factory;

                    Style style = (Style)this.MultiPropertyGrid.Resources["NoTabStopColumn"];
                    DataGridTemplateColumn clmn = new DataGridTemplateColumn();
                    clmn.Header = "";
                    clmn.IsReadOnly = false;
                    clmn.CellTemplate = template;
                    clmn.CellStyle = style;
                    MultiPropertyGrid.Columns.Add(clmn);
                }
                else
                {
                    DataTemplate template = new DataTemplate();
                    template.DataType = typeof(PropertyModel);

                    FrameworkElementFactory factory = new FrameworkElementFactory(typeof(VascoPropertyControl));
                    factory.Name = "MyVascoPropertyControl";
                    Binding b = new Binding(key);
                    b.Mode = BindingMode.TwoWay;
                    b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    factory.SetBinding(VascoPropertyControl.VsmFieldProperty, b);
                    template.VisualTree = factory;

                    // Both branches use the NoTabStopColumn cell style from the grid's resources
                    // and leave the header empty.
                    Style style = (Style)this.MultiPropertyGrid.Resources["NoTabStopColumn"];
                    DataGridTemplateColumn clmn = new DataGridTemplateColumn();
                    clmn.Header = "";
                    clmn.IsReadOnly = false;
                    clmn.CellTemplate = template;
                    clmn.CellStyle = style;
                    MultiPropertyGrid.Columns.Add(clmn);
                }

                firstColumn = false;
            }
        }

        private void MultiPropertyGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // When more than one cell is selected, moving the current cell puts it straight into
            // edit mode.
            if (dataGrid?.SelectedCells?.Count > 1)
            {
                dataGrid.BeginEdit();
            }
        }
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

    }
}
