/*
 * Serves as a property-grid editor by returning itself from ResolveEditor. When a
 * VascoPropertyControl is double-clicked, it builds a DependencyNode tree from the clicked
 * property's model and that model's nested Dependencies. It then shows the tree in a modal
 * FormulaDependencyForm.
 */
using System;
using System.Linq;
using Xceed.Wpf;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Dynamic;
using System.Windows.Controls;
using WelnoVex.Models;
using System.Windows;
using WelviDor.Views;
using WelviDor.ViewModels;
using System.Windows.Input;
using WelviDor.Config;

namespace WelviDor.Controls
{
    public partial class PropertyControl : UserControl, ITypeEditor
    {
        public PropertyControl()
        {
            InitializeComponent();
        }

        public System.Windows.FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            return this;
        }

        /// <summary>
        /// Depth-first walk that adds each dependency as a child of node and then recurses into it.
        /// A null Dependencies list ends that branch.
        /// </summary>
        private void DependencyWalker(DependencyNode node, PropertyModel model)
        {
            if (model.Dependencies == null)
                return;
            foreach (var dep in model.Dependencies)
            {
                // Uses the form label of a VsmFieldDefinition when there is one, and falls back to
                // the dependency's Name otherwise.
                string label = (dep.FieldDefinition as VsmFieldDefinition)?.PropertyForm.Label;
                if (label == null)
                    label = dep.Name;

                var vsmType = "";
                // A dependency without a FieldDefinition gets no node, and its own dependencies
                // are not walked either.
                if (dep.FieldDefinition != null)
                {
                    // Keeps only the last dot-separated segment of the config type's name, so
                    // "A.B.CurveConfig" becomes "CurveConfig".
                    vsmType = (dep.FieldDefinition as VsmFieldDefinition).ModelConfigType.ToString().Split('.').Last();
                    var depNode = new DependencyNode { Label = label, VsmType = vsmType, Model = dep };
                    node.AddDependency(depNode);
                    DependencyWalker(depNode, dep);
                }
            }
        }

        private void VascoPropertyControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var propControl = sender as VascoPropertyControl;

            var item = propControl.DataContext as PropertyItem;
            var modelVm = item.Value as PropertyViewModel;
            // The root is labelled from the view model. VsmType is null when the field definition
            // is not a VsmFieldDefinition.
            var depNode = new DependencyNode { Label = modelVm.Label, VsmType = (modelVm.Model.FieldDefinition as VsmFieldDefinition)?.ModelConfigType.ToString().Split('.').Last(), Model = modelVm.Model };
            DependencyWalker(depNode, modelVm.Model);

            var dialog = new FormulaDependencyForm(depNode);
            // Blocks until the dependency dialog is closed.
            dialog.ShowDialog();
        }
    }
}
