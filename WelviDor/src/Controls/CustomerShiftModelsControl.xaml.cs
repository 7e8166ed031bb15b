/*
 * Code-behind for a WPF user control whose content comes from its XAML.
 */
using System.Windows.Controls;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for CustomerShiftModelsControl.xaml
    /// </summary>
    public partial class CustomerShiftModelsControl : UserControl
    {
        public CustomerShiftModelsControl()
        {
            // Loads the XAML content; named elements are null before this call.
            InitializeComponent();
        }
    }
}
