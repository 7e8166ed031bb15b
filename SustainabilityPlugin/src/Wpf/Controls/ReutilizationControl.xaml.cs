/*
 * Edits the reuse, recycle, recovery and disposal cost and revenue values of one process model.
 * The constructor hands each of the eight VascoPropertyControls its matching property from the
 * model's property set for the given namespace. The stack panels and the tab control are exposed
 * so that outside code can add content to them. Switching tabs copies the chosen tab's header into
 * the usage label.
 */
using SustainabilityPlugin.Core.Models;
using System.Windows;
using System.Windows.Controls;
using WelnoVex.Config;
using WelnoVex.Models;
using WelviDor.Config;
using WelviDor.Controls;

namespace SustainabilityPlugin.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ReutilizationControl.xaml
    /// </summary>
    public partial class ReutilizationControl : UserControl
    {
        public StackPanel CostsGrid => Costs;
        public StackPanel RevenuesGrid => Revenues;
        public StackPanel EnergyGrid => Energy;

        public StackPanel ReuseGrid => Reuse;
        public StackPanel RecycleGrid => Recycle;
        public StackPanel RecoveryGrid => Recovery;
        public StackPanel DisposalGrid => Disposal;

        public TabControl cycleTabcontrol => cycleTabControl;

        /// <summary>
        /// Reading the properties once per namespace here links the controls to that namespace's
        /// values only.
        /// </summary>
        public ReutilizationControl(ProcessModel model, string nameSpace)
        {
            InitializeComponent();

            var props = model.GetPropertiesByNamespace(nameSpace);

            // The `as` cast gives null when the property is not a PropertyModel<double>.
            ReuseCost.VsmField = props.ReuseCost as PropertyModel<double>;
            ReuseRevenue.VsmField = props.ReuseRevenue as PropertyModel<double>;

            RecycleCost.VsmField = props.RecycleCost as PropertyModel<double>;
            RecycleRevenue.VsmField = props.RecycleRevenue as PropertyModel<double>;

            RecoveryCost.VsmField = props.RecoveryCost as PropertyModel<double>;
            RecoveryRevenue.VsmField = props.RecoveryRevenue as PropertyModel<double>;

            DisposalCost.VsmField = props.DisposalCost as PropertyModel<double>;
            DisposalRevenue.VsmField = props.DisposalRevenue as PropertyModel<double>;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors too, so only events raised by a
            // TabControl update the label.
            if (e.Source is TabControl)
            {
                var control = (e.Source) as TabControl;

                this.usage.Content = (control.SelectedItem as TabItem).Header;
            }
        }

        private void VascoPropertyControl_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }

}
