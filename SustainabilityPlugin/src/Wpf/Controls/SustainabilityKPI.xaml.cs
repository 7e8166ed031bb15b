/*
 * Keeps a dynamically typed property set and a namespace, so that its buttons can manage
 * primary-resource disposal KPIs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SustainabilityPlugin.Core.Models.KPI;
using WelnoVex.Models;
using WelviDor.Config;

namespace SustainabilityPlugin.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for SustainabilityKPI.xaml
    /// </summary>
    public partial class SustainabilityKPI : UserControl
    {
        private string nameSpace = "";
        /// <summary>
        /// Typed dynamic, so the member lookups in the handlers are resolved only at runtime.
        /// </summary>
        private dynamic sustainProperties;

        public SustainabilityKPI(dynamic sustainProperties, string nameSpace)
        {
            this.InitializeComponent();
            this.sustainProperties = sustainProperties;
            this.nameSpace = nameSpace;
            
        }

        private void Button_Click_AddNewPrimaryResources(object sender, RoutedEventArgs e)
        {
            var disposalPrimary = sustainProperties.KPIDisposalPrimary;

            // Fetches the config registered for the KPIDisposalPrimary type under this control's
            // namespace.
            var config = ModelBase.GetConfig(typeof(KPIDisposalPrimary), nameSpace);
        }

        private void Button_Click_RemovePrimaryResources(object sender, RoutedEventArgs e)
        {

        }
    }
}
