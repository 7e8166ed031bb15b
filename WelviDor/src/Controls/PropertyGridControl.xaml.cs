/*
 * Hosts an Xceed PropertyGrid that shows only the object GetPropertiesByNamespace returns for the
 * current Namespace. Setting ViewModel also sets DataContext and reloads the grid. The search and
 * sort switches pass straight through to the grid. Pressing F1 opens the help topic of the
 * selected property when that property carries a PropertyViewModel.
 */
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit;
using WelnoVex.Models;
using WelviDor.ViewModels;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for PropertyGridControl.xaml
    /// </summary>
    public partial class PropertyGridControl : UserControl
    {
        private ViewModelBase _viewModel;
        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                this.DataContext = _viewModel;

                // show only properties underneath the configured namespace
                _propertyGrid.SelectedObject = _viewModel?.GetPropertiesByNamespace(Namespace);
            }
        }

        public string Namespace { get; set; }

        public PropertyGridControl(ViewModelBase viewModel =null,
            string nameSpace = "Vasco",
            bool showSearchBox = true,
            bool showSortOptions = true)

        {
            InitializeComponent();
            Namespace = nameSpace;
            ShowSearchBox = showSearchBox;
            ShowSortOptions = showSortOptions;
            // Assigned last because the setter reads Namespace. Changing Namespace later does not
            // refresh the grid until ViewModel is set again.
            ViewModel = viewModel;
        }

        public bool ShowSearchBox
        {
            get { return _propertyGrid.ShowSearchBox; }
            set { _propertyGrid.ShowSearchBox = value; }
        }

        public bool ShowSortOptions
        {
            get { return _propertyGrid.ShowSortOptions; }
            set { _propertyGrid.ShowSortOptions = value; }
        }

        private void _propertyGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //if show help topic
            if(e.Key == System.Windows.Input.Key.F1)
            {
                //bring up help if there is 
                var propertyItem = _propertyGrid.SelectedPropertyItem as PropertyItem;
                // Only a CustomPropertyItem whose Value is a PropertyViewModel leads to help. Any
                // other selection, or none, makes F1 do nothing here, and the key is not marked
                // handled.
                var customPropertyItem = propertyItem as Xceed.Wpf.Toolkit.PropertyGrid.CustomPropertyItem;
                var viewModel = customPropertyItem?.Value as PropertyViewModel;
                if (viewModel != null)
                    HelpProvider.ShowHelpTopic(viewModel.HelpTopic);
            }
        }
    }
}
