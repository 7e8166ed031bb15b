/*
 * Shows a model's general properties in a tabbed window. Assigning GeneralPropertiesViewModel
 * wires the page shift and customer shift grids, their selection combos and the transportation
 * systems to the VascoModel behind the view model. The constructor then sets more tab contexts
 * from that same model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VASCO.Models;
using WelviDor.Controls;
using WelnoVex.Models;

namespace WelviDor.Views
{
    /// <summary>
    /// Interaction logic for GeneralPropertiesForm.xaml
    /// </summary>
    public partial class GeneralPropertiesForm : Window
    {
        /// <summary>
        /// Backs a selection combo. SelectedItem is the model's own selected-key property, and
        /// Items is a list of ids copied once when the view model is set.
        /// </summary>
        private class ComboViewModel
        {
            public PropertyModel<string> SelectedItem { get; set; }
            public List<string> Items { get; set; } = new List<string>();
        }

        public GeneralPropertiesViewModel GeneralPropertiesViewModel
        {
            get { return _generalPropertiesViewModel; }
            set { 
                this._generalPropertiesViewModel = value;
                // The model must be a VascoModel, because the calls below use it without a null
                // check.
                var model = this._generalPropertiesViewModel.Model as VascoModel;

                // Each shift grid gets the config for its row type under "Vasco", the model's list
                // of shift models and the property that holds the selected key.
                ShiftModelGrid.InitViewModel(
                    model,
                    ModelBase.GetConfig(typeof(PageShiftModel), "Vasco"),
                    typeof(PageShiftModel),
                    model.PageShiftModels,
                    model.SelectedPageShiftModelKey);

                var vm = new ComboViewModel();
                vm.SelectedItem = model.SelectedPageShiftModelKey;
                // Items is filled only here, so ids of shift models added later appear only after
                // the view model is assigned again.
                model.PageShiftModels.Value.ForEach(p => vm.Items.Add(p.Id));
                SelectedShiftModel.DataContext = vm;

                CustomerShiftModelGrid.InitViewModel(
                    model,
                    ModelBase.GetConfig(typeof(CustomerShiftModel), "Vasco"),
                    typeof(CustomerShiftModel),
                    model.CustomerShiftModels,
                    model.SelectedCustomerShiftModelKey);

                var cvm = new ComboViewModel();
                cvm.SelectedItem = model.SelectedCustomerShiftModelKey;
                model.CustomerShiftModels.Value.ForEach(p => cvm.Items.Add(p.Id));
                SelectedCustomerShiftModel.DataContext = cvm;

                // init the transportationsystems
                TransportationSystems.InitViewModel(
                    ModelBase.GetConfig(typeof(TransportationSystemModel), "Vasco"),
                    model.TransportationSystems
                    );

                // The window's DataContext is set last, after every child control has its own
                // context.
                this.DataContext = _generalPropertiesViewModel;
            }
        }

        private GeneralPropertiesViewModel _generalPropertiesViewModel;

        public GeneralPropertiesForm(string windowTitle, GeneralPropertiesViewModel viewModel)
        {
            InitializeComponent();

            // This must come before the lines below because they read the model through this
            // property.
            GeneralPropertiesViewModel = viewModel;
            this.Title = windowTitle;

            ProcessTechnologies.DataContext = new ViewModels.TechnologyViewModel(GeneralPropertiesViewModel.Model as VascoModel);
            GlobalReferenceValues.DataContext = new ViewModels.GlobalReferenceViewModel(GeneralPropertiesViewModel.Model as VascoModel);

            FactoryDays.DataContext = (GeneralPropertiesViewModel.Model as VascoModel).FactoryDays;
            
        }

        public void AddNewTab(object header, ContentControl content = null)
        {
            this.tabControl1.Items.Add(new TabItem { Header = header, Content = content });
        }

        private static string[] _hiddenColumns = { };

        private Dictionary<string, string> DisplayName2PropertyName = new Dictionary<string, string>();

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
