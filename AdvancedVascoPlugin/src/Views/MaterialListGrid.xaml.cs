/*
 * Code-behind for a grid that edits a list of material items held in one PropertyModel. The grid
 * binds to the model's list directly, so add and remove change that list in place. They then reset
 * DataContext to null and back to force a rebind, because a plain List raises no change
 * notifications. Each edit path ends with FirePropertyChanged so that holders of the model learn
 * of the change.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AdvancedVascoPlugin.Model;
using WelnoVex.Models;
using static RalraRa.Globals;

namespace AdvancedVascoPlugin.Views
{
    /// <summary>
    /// Eingabemaske für die Materialliste eines dynamischen Property
    /// </summary>
    public partial class MaterialListGrid
    {
        #region View Properties
        private PropertyModel<List<MaterialListItem>> Model;

        #endregion

        #region Constructor
        /// <summary>
        /// Neue Instanz der Klasse initialisieren
        /// </summary>
        public MaterialListGrid(PropertyModel<List<MaterialListItem>> materialList)
        {
            InitializeComponent();
            Model = materialList;
            DataContext = Model.Value;
        } 
        #endregion

        #region Button Actions
        
        /// <summary>
        /// Remove-Action
        /// </summary>
        private void Button_Click_RemoveReferenceValue(object sender, RoutedEventArgs e)
        {
            object currentSelectedItem = MaterialList.SelectedItem;
            if (currentSelectedItem != null)
            {
                // A selection that is not a MaterialListItem becomes null through as; Remove then
                // finds nothing and the list stays unchanged.
                Model.Value.Remove(currentSelectedItem as MaterialListItem);
                DataContext = null;
                DataContext = Model.Value;

                Model.FirePropertyChanged();
            }
        }
        
        /// <summary>
        /// Add-Action
        /// </summary>
        private void Button_Click_AddNewReferenceValue(object sender, RoutedEventArgs e)
        {
            // New items are bound to the active page's model, unlike items made with the
            // parameterless constructor.
            Model.Value.Add(new MaterialListItem(VascoAddIn.ActivePageController.Model.ZenmerexModel));
            DataContext = null;
            DataContext = Model.Value;

            Model.FirePropertyChanged();
        }

        /// <summary>
        /// This handler, the focus-loss handler and the cell-change handler all notify, so one edit
        /// may fire several notifications.
        /// </summary>
        private void MaterialList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            Model.FirePropertyChanged();
        }

        private void VascoPropertyControl_LostFocus(object sender, RoutedEventArgs e)
        {
            Model.FirePropertyChanged();
        }

        private void MaterialList_CurrentCellChanged(object sender, System.EventArgs e)
        {
            Model.FirePropertyChanged();
        }


        #endregion

        private void Button_Click_ImportReferenceValue(object sender, RoutedEventArgs e)
        {
        }
    }
}
