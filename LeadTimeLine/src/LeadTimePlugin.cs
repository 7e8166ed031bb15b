using WelnoVex.Models;
using WelnoVex.Plugin;
using RalraRa;
using RalraRa.Model.DataLines;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalraRa.Plugins;

namespace LeadTimeLine
{
    /// <summary>
    /// Exported through MEF as a VascoPlugin so the host can discover and load this class.
    /// </summary>
    [Export(typeof(VascoPlugin))]
    public class LeadTimePlugin : RalraRaPlugins, System.IDisposable
    {
        private ZenmerexAddIn vascoAddIn;

        public override string Name { get { return "Lead Time Line Plugin"; } }

        public override string Namespace { get { return "LeadTime_Plugin"; } }

        public override string Description { get {
                return "This plugin adds the lead time to the Vasco Data Lines.";
            } }

        public override System.Guid PluginGuid { get { return System.Guid.Parse("ee2e9e30-7d31-4b15-923e-f75e97466909"); } }

        public void Dispose()
        {

        }

        public override void Initialize(object VascoPluginParameters)
        {
            // The parameters must be VascoPluginVisioParameters; any other type makes parameters null
            // and the next line throws.
            VascoPluginVisioParameters parameters = VascoPluginParameters as VascoPluginVisioParameters;
            vascoAddIn = parameters.vascoAddIn;

            // The data line is only created when a document opens, not during initialization.
            vascoAddIn.OnDocumentOpened += OnDocumentOpened;
            IsEnabled = true;
        }

        public override void Uninitialize()
        {
            // Unsubscribe first so no new line is added while the existing one is being removed.
            vascoAddIn.OnDocumentOpened -= OnDocumentOpened;

            var manager = DataLineManager.Instance;
            // A fresh instance is passed for removal, so the manager has to match lines by
            // identity data rather than by reference.
            LeadTimeLine lt = new LeadTimeLine(Globals.Application.ActivePage, Namespace);
            manager.RemoveDataLineFromManager(lt);
            IsEnabled = false;
        }

        /// <summary>
        /// Function is called to add Lead Time Line to a Data Line Manager.
        /// </summary>
        /// <param name="args">Arguments received from RalraRa</param>
        internal void OnDocumentOpened(object sender, OnDocumentOpenedArgs args)
        {
            var manager = DataLineManager.Instance;
            LeadTimeLine lt = new LeadTimeLine(Globals.Application.ActivePage, Namespace);
            // Each opened document adds another line built for the page active at that moment.
            manager.AddDataLineToManager(lt);
        }

        /// <summary>
        /// This function is called to show new tabs in Vasco.
        /// </summary>
        /// <returns>return a HashSet with the new tabs to show and the buttons</returns>
        public override HashSet<string> VascoTabs()
        {
            return new HashSet<string>();
        }
    }
}
