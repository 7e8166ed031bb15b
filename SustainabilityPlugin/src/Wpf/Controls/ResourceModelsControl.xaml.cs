/*
 * WPF user control that hands out three grids, declared in its XAML markup, through read-only
 * properties.
 */
using System.Windows.Controls;

namespace SustainabilityPlugin.Wpf.Controls {
	public partial class ResourceModelsControl : UserControl {
		public ResourceModelGrid ResourceModelGrid => this.ResourceModelGridControl;
		public ResourceModelGrid SecondaryModelWasteControl => this.SecondaryModelWasteGrid;
		public ResourceModelGrid PackagingWasteControl => this.PackagingGrid;

		public ResourceModelsControl() {
			// Loads the XAML and assigns the named grid fields that the properties return.
			InitializeComponent();
		}

	}
}
