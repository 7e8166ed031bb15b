/*
 * Holds the command objects and cached images that InitCommands creates and wires to ribbon
 * controls, plus the handlers those controls call. The plug-in dialog reconciles each plug-in's
 * loaded state with its start-up flag, loading or unloading it and keeping a registry entry per
 * plug-in in step. Buffer insertion and the flow-length toggle share the toggle's Checked state,
 * which is read at click time.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using RalraRa;

namespace VASCO
{
    public partial class MainRibbon
    {
        /// <summary>
        /// Each command field is assigned in InitCommands, which MainRibbon_Load runs before
        /// subscribing to document opening, so handlers that use these fields rely on that order.
        /// </summary>
        private RalraRa.Commands.ToggleInternalFlowPushPullCommand cmdInternalFlowPushPull;
        private RalraRa.Commands.AddVsmShape cmdAddVsmObject;
        private RalraRa.Commands.AddConnection cmdAddConnection;
        private RalraRa.Commands.ChangeBufferStencil cmdChangeBufferStencil;
        private RalraRa.Commands.ActivateCalculationMode cmdChangeCalculationMode;
        private RalraRa.Commands.PluginMenu cmdPluginMenu;
        private RalraRa.Commands.PropertiesEdit cmdEditProperties;
        private RalraRa.Commands.MultiPropertiesEdit cmdMultiEditProperties;
        private RalraRa.Commands.DataLineEdit cmdDataLineManager;
        private RalraRa.Commands.GlobalPropertiesOpen cmdGlobalPropertiesFormOpen;
        private RalraRa.Commands.NewZenmerexDocument cmdNewVascoDocument;
        private RalraRa.Commands.XMLSerialization xmlSerialization;

        /// <summary>
        /// Loaded from resources in InitCommands and null before it runs; the calculation pair
        /// feeds the calculation button, the flow pair the length toggle.
        /// </summary>
        private System.Drawing.Image _calculationOnImage;
        private System.Drawing.Image _calculationOffImage;
        private System.Drawing.Image _longFlowImage;
        private System.Drawing.Image _shortFlowImage;

        #region Plugins

        private void plugins_Click(object sender, RibbonControlEventArgs e)
        {
            var plugins = WelnoVex.Plugins.PluginManager.Instance.GetVascoPlugins();

            var oldIsEnabled = plugins.ToDictionary(x => x.PluginGuid, x => x.IsEnabled);
            WelviDor.Views.PluginForm pluginForm = new WelviDor.Views.PluginForm(plugins);
            pluginForm.ShowDialog();

            // Calculation is switched off after the dialog closes and before any plug-in is loaded
            // or unloaded.
            cmdChangeCalculationMode.Execute(false);

            foreach (var plugin in plugins)
            {
                // Only plug-ins of this type are reconciled; any others returned by the manager
                // are skipped.
                var vascoPlugin = plugin as RalraRa.Plugins.RalraRaPlugins;
                if (vascoPlugin == null)
                    continue;
                // When the two flags differ, LoadOnStartup decides the direction: for example
                // IsEnabled true with LoadOnStartup false unloads the plug-in, the reverse loads
                // it.
                if (vascoPlugin.IsEnabled != vascoPlugin.LoadOnStartup)
                {
                    if (vascoPlugin.LoadOnStartup)
                    {
                        InitializePlugin(vascoPlugin);
                    }
                    else
                    {
                        // If Uninitialize throws, the namespace event is not raised and the loop
                        // continues with the next plug-in.
                        try
                        {
                            vascoPlugin.Uninitialize();
                            RalraRa.Globals.ActiveNamespacesChanged?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            WelnoVex.LOG.Fatal($"Unloading of plugin '{vascoPlugin.Name}' failed!", ex);
                        }
                    }
                }
                
                // Runs for every plug-in not set to load on start-up, whether or not its state
                // changed above.
                if(!vascoPlugin.LoadOnStartup)
                {
                    // delete key only if exists
                    if (Utilities.ReadRegistryKey(vascoPlugin.Name) != null)
                    {
                        Utilities.DeleteRegistryKey(vascoPlugin.Name);
                    }
                }

            }
        }

        /// <summary>
        /// Loads a plug-in and records in the registry that it is loaded on start-up.
        /// </summary>
        internal void InitializePlugin(RalraRa.Plugins.RalraRaPlugins vascoPlugin)
        {
            try
            {
                // The parameters hand plug-ins the ribbon factory, the add-in and the dynamic
                // plug-in menu so they can add their own menu items.
                vascoPlugin.Initialize(new RalraRa.Plugins.VascoPluginVisioParameters
                {
                    factory = Globals.Factory,
                    vascoAddIn = Globals.ThisAddIn.VascoAddIn,
                    pluginMenu = this.getPluginMenu()
                });
                // The registry entry is written only after Initialize and the namespace event
                // succeed; either exception path skips it.
                RalraRa.Globals.ActiveNamespacesChanged?.Invoke(this, EventArgs.Empty);

                // set saved enable state
                Utilities.WriteRegistryKey(vascoPlugin.Name, 1);
            }
            catch (WelnoVex.Plugin.PluginLicenseException)
            {
                WelnoVex.LOG.Info("...invalid license " + vascoPlugin.Name + "!");
            }
            catch (Exception ex)
            {
                WelnoVex.LOG.Error("...could not load plugin " + vascoPlugin.Name, ex);
            }
            finally
            {
                WelnoVex.LOG.Info($"...plugin '{vascoPlugin.Name}' loaded!");
            }
        }
        #endregion

        #region Buffers

        private void AddBuffer(object sender, RibbonControlEventArgs e, string stencilName, RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType position)
        {
            // The stencil name is "Buffer", "Inventory" or "Supermarket" as passed by the
            // InitCommands handlers; the model type is always BufferModel.
            this.cmdAddVsmObject.Execute(new RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter
            {
                Position = position,
                ModelType = typeof(WelnoVex.Models.BufferModel).AssemblyQualifiedName,
                StencilName = stencilName,
                LongFlowConnection = this.button_ToggleInternalFlowLength.Checked
            });
        }
        #endregion

        #region Tabs

        /// <summary>
        /// Wired only to the flow-length toggle, so the cast holds; Checked true shows the short
        /// image, false the long one.
        /// </summary>
        private void Button_Click_ToggleInternalFlowLength(object sender, RibbonControlEventArgs e)
        {
            (sender as RibbonToggleButton).Image =
                (sender as RibbonToggleButton).Checked ?
                this._shortFlowImage :
                this._longFlowImage;
        }
        private void Button_Click_About(object sender, RibbonControlEventArgs e)
        {
            AboutForm aboutForm = new AboutForm();
            aboutForm.ShowDialog();
        }
        private void export_Click(object sender, RibbonControlEventArgs e)
        {
        }
        #endregion
    }
}
