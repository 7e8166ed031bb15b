/*
 * Loads a drawing stencil file from the plugin directory into the host's stencils under this
 * plugin's namespace. Initialize subscribes to the add-in's document-opened event and loads the
 * stencil at once if a page controller is already active; each later document open loads it again.
 * Uninitialize unsubscribes, unloads the stencil by namespace and clears IsEnabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using WelnoVex;
using WelnoVex.Plugin;
using RalraRa;
using RalraRa.Config;
using static RalraRa.Utilities;
using RalraRa.Plugins;
using MSOffice = Microsoft.Office.Core;
using MSVisio = Microsoft.Office.Interop.Visio;

namespace DrawStencilPlugin
{
    /// <summary>
    /// MEF discovers this class through the export as a VascoPlugin.
    /// </summary>
    [Export(typeof(VascoPlugin))]
    public class DrawStencilPlugin : RalraRaPlugins, IDisposable
    {

        #region Fields

        public override String Description { get { return "Adds Drawing Stencils to Vasco"; } }

        public override String Name { get { return "Draw Stencil Plugin"; } }

        public override String Namespace { get { return "DrawStencil_Plugin"; } }

        public override Guid PluginGuid { get { return Guid.Parse("83c779c7-7e00-480d-9c13-ff6190f447b9"); } }

        public void Dispose()
        {
            //nothing to dispose
        }

        ZenmerexAddIn vascoAddIn;

        public override void Initialize(object VascoPluginParameters)
        {
            // The as cast yields null for any other parameter type, which makes the next line
            // throw.
            VascoPluginVisioParameters parameters = VascoPluginParameters as VascoPluginVisioParameters;
            vascoAddIn = parameters.vascoAddIn;
            vascoAddIn.OnDocumentOpened += OnDocumentOpened;
            if (vascoAddIn.ActivePageController != null)
            {
                StencilDocuments.LoadStencil(Path.Combine(Configuration.PluginPath, "DrawStencilPlugin", "VASCO-DrawStencil.vss"), Namespace, false);
            }
            this.IsEnabled = true;
        }

        internal void OnDocumentOpened(Object sender, OnDocumentOpenedArgs args)
        {
            StencilDocuments.LoadStencil(Path.Combine(Configuration.PluginPath, "DrawStencilPlugin", "VASCO-DrawStencil.vss"), Namespace, false);
        }
        public override void Uninitialize()
        {
            // Unsubscribing first keeps later document opens from reloading the stencil after it
            // is unloaded.
            vascoAddIn.OnDocumentOpened -= OnDocumentOpened;
            StencilDocuments.UnloadStencil(Namespace);
            this.IsEnabled = false;
        }

        public override HashSet<string> VascoTabs()
        {
            // Returns null rather than an empty set.
            return null;
        }

        #endregion Fields

    }
}
