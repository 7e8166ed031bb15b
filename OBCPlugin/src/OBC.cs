/*
 * Places a bar chart frame on the active Visio page and keeps it in step with the document's mode,
 * acting as a plugin exported through MEF. Initialize takes the add-in from its parameters. If a
 * page is open, it loads the stencil and builds the chart at once; otherwise it waits for
 * OnDocumentOpened to do so. addOBCToActivePage replaces obc with a new OBCShape each time it
 * runs, either bound to an existing frame or empty. A switch into calculation mode rebuilds that
 * chart, and any other mode deletes the frame. Uninitialize removes both event subscriptions, and
 * Dispose calls it only while IsEnabled is true.
 */
using System;
using System.IO;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Config;
using RalraRa.Plugins;
using System.ComponentModel.Composition;
using Microsoft.Office.Interop.Visio;
using static RalraRa.Utilities;
using WelnoVex;

namespace OBCPlugin
{
    [Export(typeof(WelnoVex.Plugin.VascoPlugin))]
    public class OBC : RalraRaPlugins, IDisposable
    {
        /// <summary>
        /// Set in Initialize and dereferenced by every handler, so Initialize must run before
        /// anything else.
        /// </summary>
        private ZenmerexAddIn vascoAddIn;

        /// <summary>
        /// Key under which the frame info box is stored on the page controller; it is handed to
        /// each OBCShape, which uses it for its own lookups.
        /// </summary>
        private string visioShapeKey = "OBCPlugin_Info";

        /// <summary>
        /// Stays null until addOBCToActivePage runs, hence the null-conditional calls in
        /// Uninitialize and OnCalculationsEnabled.
        /// </summary>
        private OBCShape obc = null;

        public override string Description
        {
            get
            {
                return "Operator Balance Chart (OBC).";
            }
        }

        public override string Name
        {
            get
            {
                return "OBC Plugin";
            }
        }

        public override string Namespace
        {
            get
            {
                return "Plugin_OBC";
            }
        }

        public override Guid PluginGuid
        {
            get
            {
                return Guid.Parse("f4b30fa4-a440-4c71-8cd0-532b60c733da");
            }
        }

        public override void Initialize(object VascoPluginParameters)
        {
            // Requires a VascoPluginVisioParameters argument; with any other type the cast yields
            // null and the next line throws.
            var parameters = VascoPluginParameters as VascoPluginVisioParameters;

            vascoAddIn = parameters.vascoAddIn;
            // Only with a page already open is the chart placed now; otherwise the
            // OnDocumentOpened subscription below places it later.
            if (Globals.Application.ActivePage != null)
            {
                StencilDocuments.LoadStencil(Path.Combine(Configuration.PluginPath, "OBCPlugin", "Template", "OBCStencil.vss"), Namespace, true);
                addOBCToActivePage();
            }

            vascoAddIn.OnDocumentOpened += OnDocumentOpened;
            VascoDocument.VascoModeChanged += VascoDocument_VascoModeChanged;


            // IsEnabled decides whether Dispose still has to unsubscribe.
            IsEnabled = true;
        }


        public override void Uninitialize()
        {
            vascoAddIn.OnDocumentOpened -= OnDocumentOpened;
            VascoDocument.VascoModeChanged -= VascoDocument_VascoModeChanged;
            // Stops the property observers before the frame they redraw is deleted.
            obc?.ClearOBC();
            vascoAddIn.ActivePageController?.DeleteInfoBox(visioShapeKey);

            IsEnabled = false;
        }

        /// <summary>
        /// Calculation mode rebuilds the chart; any other mode removes the frame from the page.
        /// </summary>
        private void VascoDocument_VascoModeChanged(object sender, EventArgs e)
        {
            // Senders that are not a VascoDocument are ignored.
            var doc = sender as VascoDocument;
            if (doc != null)
            {
                if (doc.Mode == VascoDocument.ModeType.CalculationMode)
                {
                    OnCalculationsEnabled();
                }
                else
                {
                    OnCalculationsDisabled();
                }
            }
        }

        private void OnDocumentOpened(object sender, OnDocumentOpenedArgs args)
        {
            StencilDocuments.LoadStencil(Path.Combine(Configuration.PluginPath, "OBCPlugin", "Template", "OBCStencil.vss"), Namespace, true);
            addOBCToActivePage();
        }

        private void addOBCToActivePage()
        {
            // Without an active page controller there is no frame to look up or create.
            if (vascoAddIn.ActivePageController == null)
            {
                return;
            }

            // Null when the page holds no frame under this key yet.
            var frameShape = vascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);

            // OBCShape keeps this property object and reads its Value again on every rebuild.
            var criticalPath = vascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace("Vasco").CriticalPath as WelnoVex.Models.PropertyModel<WelnoVex.Graph.VSMPath>;

            if (frameShape == null)
            {
                // Only when no frame exists is the stencil also opened as a docked document before
                // a chart is built from scratch.
                Globals.Application.Documents.OpenEx(Path.Combine(Configuration.PluginPath, "OBCPlugin", "Template", "OBCStencil.vss"), (short)VisOpenSaveArgs.visOpenDocked);

                obc = new OBCShape(Namespace, visioShapeKey, criticalPath, vascoAddIn);
                obc.RebuildObc();
            }
            else
            {
                // The existing frame is passed so that its bar shapes are collected and reused
                // instead of being dropped again.
                obc = new OBCShape(Namespace, visioShapeKey, criticalPath, vascoAddIn, frameShape);
                obc.RebuildObc();
            }

            // The frame is looked up again, as RebuildObc adds it when none existed.
            vascoAddIn.ActivePageController.GetInfoBox(visioShapeKey)?.MarkActive();
        }

        private void OnCalculationsEnabled()
        {
            obc?.RebuildObc();
        }

        private void OnCalculationsDisabled()
        {
            // Deletes only the frame and keeps obc, so a later rebuild re-adds a frame through
            // RebuildObc.
            vascoAddIn.ActivePageController?.DeleteInfoBox(visioShapeKey);
        }

        public void Dispose()
        {
            // After Uninitialize, IsEnabled is false, so a second Dispose does nothing.
            if(IsEnabled)
            {
                try
                {
                    Uninitialize();
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown.
                    LOG.Error("Plugin OBC: Displose failed!", ex);
                }
            }
        }
    }
}
