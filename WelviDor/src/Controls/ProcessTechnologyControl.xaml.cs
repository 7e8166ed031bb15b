/*
 * Code-behind for a view that edits technologies and each technology's reference values through a
 * TechnologyViewModel taken from DataContext. Button handlers change the model's lists in place
 * and then call the matching Update method on the view model. On unload the control calls
 * FirePropertyChanged on TechnologyModels. Text boxes become editable only on double click, and
 * Return moves focus onward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelnoVex.Models;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using GalneVik.Utilities;
using WelviDor.ViewModels;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for ProcessTechnologyControl.xaml
    /// </summary>
    public partial class ProcessTechnologyControl : UserControl
    {

        public ProcessTechnologyControl()
        {
            InitializeComponent();
            // The compare-operator combo holds the enum's description strings from EnumEx, not
            // OperatorType values.
            List<string> operators = EnumEx.GetDescriptions(typeof(TechnologyModel.OperatorType)).ToList();
            CompareOperatorCombo.ItemsSource = operators; 
        }

        private void Button_Click_AddNewReferenceValue(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as TechnologyViewModel;

            // A new row starts from placeholder values: property name "-", GreaterThan with
            // threshold 0, and the highlight colour as a comma-separated component string.
            model.SelectedTechnology.ReferenceValues.Add(new TechnologyModel.ReferenceValue()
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
            var model = this.DataContext as TechnologyViewModel;

            model.SelectedTechnology.ReferenceValues.Remove(ReferenceValueGrid.SelectedItem as TechnologyModel.ReferenceValue);
            model.UpdateReferenceValues();
        }

        private void Button_Click_AddTechnology(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as TechnologyViewModel;
            // Each new technology gets a fresh GUID string as Id and an empty ReferenceValues
            // list, so later adds of reference values have a list to go into.
            model.Model.TechnologyModels.Value.Add(new TechnologyModel()
            {
                Id = Guid.NewGuid().ToString(),
                Name = "<enter technology name>",
                ReferenceValues = new List<TechnologyModel.ReferenceValue>()
            });
            model.UpdateTechnologies();
        }

        private void Button_Click_RemoveTechnology(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as TechnologyViewModel;
            model.Model.TechnologyModels.Value.Remove(model.SelectedTechnology);
            model.UpdateTechnologies();
        }

        private void TextBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (sender as TextBox).Focusable = true;
            var senderTextBox = sender as TextBox;
            // Focusable is set before Focus because a non-focusable TextBox cannot take keyboard
            // focus; the caret then goes after the last character.
            senderTextBox.Focus();
            senderTextBox.CaretIndex = senderTextBox.Text.Length;
        }


        /// <summary>
        /// Losing keyboard focus ends editing and resets Focusable to false until the next double
        /// click.
        /// </summary>
        private void TextBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                (sender as TextBox).Focusable = false;
        }

        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (sender as TextBox).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marking the key handled stops the TextBox from processing Return itself; moving
                // focus away fires the focus-lost handler that ends editing.
                e.Handled = true;
            }
        }

        private void ReferenceValueGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as TechnologyViewModel;
            if (viewModel != null)
            {
                // Reads the control's own DataContext rather than the grid's, and leaves the
                // combo's items unchanged when it is not a TechnologyViewModel.
                PropertyNameCombo.ItemsSource = viewModel.PropertyFields;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as TechnologyViewModel;
            // Fired once on unload, after any in-place Add and Remove calls made while the control
            // was shown.
            viewModel.Model.TechnologyModels.FirePropertyChanged();
        }
    }

    public static class Extensions
    {
        public static T TryFindParent<T>(this DependencyObject child)
        where T : DependencyObject
        {
            // Climbs one visual parent per call and returns the nearest ancestor of type T, or
            // null at the tree root; the starting element itself is never tested.
            var parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;
            var parent = parentObject as T;
            if (parent != null) return parent;
            return TryFindParent<T>(parentObject);
        }
    }
}
