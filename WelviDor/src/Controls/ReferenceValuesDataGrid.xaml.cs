/*
 * Code-behind for a grid that edits the global reference values of a GlobalReferenceViewModel
 * taken from DataContext. It uses the same add and remove flow as the technology editor: change
 * Model.GlobalReferenceValues.Value in place, then call UpdateReferenceValues.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalneVik.Utilities;
using WelnoVex.Models;
using WelviDor.ViewModels;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for ReferenceValuesDataGrid.xaml
    /// </summary>
    public partial class ReferenceValuesDataGrid : UserControl
    {

        public ReferenceValuesDataGrid()
        {
            InitializeComponent();
            List<string> operators = EnumEx.GetDescriptions(typeof(TechnologyModel.OperatorType)).ToList();
            // Operator choices are the enum's description strings from EnumEx.
            CompareOperatorCombo.ItemsSource = operators; 
        }

        private void Button_Click_AddNewReferenceValue(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as GlobalReferenceViewModel;

            // New entries use the same defaults as in the technology editor: placeholder name "-",
            // GreaterThan and threshold 0.
            model.Model.GlobalReferenceValues.Value.Add(new TechnologyModel.ReferenceValue()
            {
                PropertyModelName = "-",
                CompareOperator = TechnologyModel.OperatorType.GreaterThan,
                Threshold = 0,
                HighlightColor = "0,0,255", //blue
            });
            model.UpdateReferenceValues();
        }

        private void Button_Click_RemoveReferenceValue(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as GlobalReferenceViewModel;
            model.Model.GlobalReferenceValues.Value.Remove(ReferenceValueGrid.SelectedItem as TechnologyModel.ReferenceValue);
            model.UpdateReferenceValues();
        }

        private void ReferenceValueGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as GlobalReferenceViewModel;
            if (viewModel != null)
            {
                // Property names come from the view model's PropertyFields. The combo keeps its
                // old items when the DataContext is of another type.
                PropertyNameCombo.ItemsSource = viewModel.PropertyFields;
            }
        }


    }
}
