/*
 * Shows the data lines and lets the user move one line up or down by swapping its order number
 * with a neighbour's. After each click the shared list is re-sorted by order and rebound, so the
 * property model and the list box both hold the new sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelnoVex.Models;

namespace WelviDor.Views
{
    /// <summary>
    /// Interaction logic for DataLineForm.xaml
    /// </summary>
    public partial class DataLineForm : Window
    {
        private PropertyModel<List<DataLineModel>> _dataLineModel;

        public DataLineForm(PropertyModel<List<DataLineModel>> dataLineModel)
        {
            InitializeComponent();
            _dataLineModel = dataLineModel;

            updateModel();

        }

        void Button_Click_OrderUp(object sender, RoutedEventArgs e)
        {
            var selected = (sender as Button).DataContext as DataLineModel;
            if (selected != null)
            {
                // The neighbour is the line whose order is one less: selected 3 finds 2, the
                // values swap, and the selected line becomes 2. With no match, as at the top or
                // across a gap, the order stays the same.
                var next = _dataLineModel.Value.SingleOrDefault(x => x.Order.Value == (selected.Order.Value - 1));
                if (next != null)
                {
                    var store = selected.Order.Value;
                    selected.Order.Value = next.Order.Value;
                    next.Order.Value = store;
                }
            }
            updateModel();
        }

        void Button_Click_OrderDown(object sender, RoutedEventArgs e)
        {
            var selected = (sender as Button).DataContext as DataLineModel;
            if (selected != null)
            {
                var next = _dataLineModel.Value.SingleOrDefault(x => x.Order.Value == (selected.Order.Value + 1));
                if (next != null)
                {
                    var store = selected.Order.Value;
                    selected.Order.Value = next.Order.Value;
                    next.Order.Value = store;
                }
            }
            updateModel();
        }
        private void updateModel()
        {
            // Sorting builds a new list, so the model's value is replaced rather than changed in
            // place.
            _dataLineModel.Value = _dataLineModel.Value.OrderBy(x => x.Order.Value).ToList();
            DataLineListBox.ItemsSource = _dataLineModel.Value;
        }



        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


    }
}
