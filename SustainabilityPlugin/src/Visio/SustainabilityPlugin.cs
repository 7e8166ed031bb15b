/*
 * Adds a sustainability extension to the host add-in: on start-up it hooks host events, loads its
 * configuration from the licence (or from a local data file), attaches namespace-specific property
 * models to the active page, registers three data lines and adds a ribbon menu with a KPI button.
 * LoadConfig opens the Excel workbook named by the licence, and AddFurtherModels turns its sheets
 * into model definitions. AddFieldsToCurrentPage, AddKPI and InjectProcessModelFields then read
 * those definitions through ModelBase.GetConfig, so configuration must be loaded before any fields
 * are added. The event handlers extend each newly opened document and each new process model, and
 * add "Sustainability", "Re-utilization cycles" and CDE tabs to the host's property forms.
 * Uninitialize removes the handlers, the data lines and the ribbon menu again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using Microsoft.Office.Tools.Ribbon;
using OfficeOpenXml;
using SustainabilityPlugin.Core.Models;
using SustainabilityPlugin.Core.Models.KPI;
using SustainabilityPlugin.Visio.DataLines;
using SustainabilityPlugin.Wpf.Controls;
using WelnoVex;
using WelnoVex.Models;
using WelnoVex.Plugin;
using RalraRa;
using RalraRa.Config;
using RalraRa.Model.DataLines;
using WelviDor.Controls;
using WelviDor.ViewModels;
using WelviDor.Views;
using RalraRa.Plugins;

namespace SustainabilityPlugin.Visio
{
    /// <summary>
    /// The MEF Export attribute publishes this class under the VascoPlugin contract, so a
    /// composition container that imports that contract can discover and create it.
    /// </summary>
    [Export(typeof(VascoPlugin))]
    public class SustainabilityPlugin : RalraRaPlugins, IDisposable
    {
        /// <summary>
        /// The host add-in that raises the document, property-form and global-property-form events
        /// and supplies Licence and ActivePageController; it is set in Initialize and set to null
        /// in Uninitialize, so handlers that still run afterwards would see null.
        /// </summary>
        private ZenmerexAddIn vascoAddIn;

        /// <summary>
        /// The host-supplied ribbon menu; the plugin's own menu (ribCtrl) is added to its Items in
        /// Initialize and removed from them in Uninitialize.
        /// </summary>
        private RibbonMenu ribbon;
        
        /// <summary>
        /// Full path of the workbook the definitions are read from, under the plugin folder;
        /// AddFurtherModels opens it, so it must be set before that call.
        /// </summary>
        private string sustainFile;

        /// <inheritdoc />
        public override string Description => "This plugin enhances Vasco with sustainibility.";

        /// <inheritdoc />
        public override string Name => "Sustainability Vasco Plugin";

        /// <inheritdoc />
        public override string Namespace => "Sustainability_Plugin";

        /// <inheritdoc />
        public override Guid PluginGuid => Guid.Parse("56dc1d49-f233-4d89-8e39-385fc64c983e");

        /// <inheritdoc />
        public override string StartupMessage => startupMessage;

        /// <inheritdoc />
        public void Dispose()
        {
        }

        /// <inheritdoc />
        public override void Initialize(object VascoPluginParameters)
        {
            // Any exception during start-up is caught and only logged, so a failed start never
            // reaches the IsEnabled assignment and the host keeps running.
            try
            {
                // The as-cast gives null when the host passes another parameter type; the next
                // line then throws NullReferenceException, which the catch below logs.
                var pluginParameters = VascoPluginParameters as VascoPluginVisioParameters;
                vascoAddIn = pluginParameters.vascoAddIn;
                ribbon = pluginParameters.pluginMenu;
                // These three subscriptions are mirrored by the three removals at the start of
                // Uninitialize, so adding a handler here means removing it there too.
                vascoAddIn.OnPropertiesFormOpen += OnPropertiesFormOpen;
                vascoAddIn.OnDocumentOpened += OnDocumentOpened;
                vascoAddIn.OnGlobalPropertiesFormOpen += OnGlobalPropertiesFormOpen;
                // Must run before fields are added: AddFieldsToCurrentPage and AddKPI look up
                // definitions through ModelBase.GetConfig, and on the licensed path
                // AddFurtherModels builds those definitions during this call.
                LoadConfig();
                // With no page open at start-up, the fields are added later by OnDocumentOpened,
                // which also gives them to every document opened afterwards.
                if (vascoAddIn.ActivePageController != null)
                {
                    AddFieldsToCurrentPage(vascoAddIn.ActivePageController);
                }

                // ModelBaseCreated is static, so every model created anywhere raises it, including
                // models in other documents; OnModelBaseCreated acts only on process models.
                // Because the event is static it keeps this instance reachable until Uninitialize
                // unsubscribes.
                ModelBase.ModelBaseCreated += OnModelBaseCreated;

                //Add ribbon items
                ribbon.Visible = true;

                // The menu is created through the host's ribbon factory rather than constructed
                // directly, and it is kept in ribCtrl so Uninitialize can remove exactly this item
                // from the host menu.
                this.ribCtrl = pluginParameters.factory.GetRibbonFactory().CreateRibbonMenu();
                this.ribCtrl.Label = "Sustainability Plugin";
                this.ribCtrl.Name = "sustainabilityPlugin";
                this.ribbon.Items.Add(ribCtrl);

                // The KPI button sits inside the plugin's menu; its lambda forwards the click
                // arguments unchanged to sustainKPI.
                this.kpiCtrl = pluginParameters.factory.GetRibbonFactory().CreateRibbonButton();
                this.kpiCtrl.Label = "Sustainability KPI";
                this.kpiCtrl.Name = "sustainabilityKpi";
                this.kpiCtrl.Click += (os, oe) => this.sustainKPI(os, oe);
                this.ribCtrl.Items.Add(kpiCtrl);

                // Reached only when every step above completed without throwing.
                IsEnabled = true;
            }
            catch (Exception e)
            {
                // The exception is swallowed after the message and stack trace are logged at Info
                // level; nothing is shown to the user.
                LOG.Info($"{e.Message}\n\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// Loads the config from the licence and the respective config files if needed
        /// </summary>
        private void LoadConfig()
        {
            // ConfigLoaded is set only at the end of the licensed path, so a second call after a
            // successful licensed load does nothing.
            if (!ConfigLoaded)
            {
                // The XPath picks the Plugin element whose Namespace child equals this plugin's
                // Namespace. The null-conditional operator makes a missing licence document
                // produce null as well, which sends both cases to the local-file fallback.
                var pluginLic = (XmlElement)vascoAddIn.Licence?.SelectSingleNode($"/Licencse/Plugins/Plugin[Namespace=\"{Namespace}\"]");
                if (pluginLic == null)
                {
                    // Fallback without a licence entry: the local data file is read with an empty
                    // hash under this Namespace, and Read's boolean result decides whether the
                    // plugin may run.
                    var readLocalState = Configuration.Instance.Read(Path.Combine(Configuration.PluginPath, "SustainabilityPlugin", "SustainAppData.dat"), "", Namespace);
                    if (!readLocalState)
                    {
                        // Stored for the StartupMessage property, so the host can report why the
                        // plugin did not start.
                        startupMessage = "Plugin not included in current license.";
                        LOG.Info($"Invalid plugin license {Namespace}");

                        // Uninitialize removes the event handlers subscribed in Initialize just
                        // before LoadConfig, along with the data lines and the ribbon item.
                        Uninitialize();
                        return;
                    }
                    // This branch stores the workbook path and returns before AddFurtherModels,
                    // recompileNameSpace and the ConfigLoaded flag, all of which run only on the
                    // licensed path below.
                    sustainFile = Path.Combine(Configuration.PluginPath, "SustainabilityPlugin", "SustainAppData.dat");
                    return;
                }

                // The Namespace child text of the matched licence element is compared with this
                // plugin's Namespace once more; a mismatch takes the same rejection path as a
                // failed local read.
                if (pluginLic.GetElementsByTagName("Namespace")[0].InnerText != Namespace)
                {
                    startupMessage = "Plugin not included in current license.";
                    LOG.Info($"Invalid plugin license {Namespace}");

                    Uninitialize();
                    return;
                }

                // Config holds the workbook file name relative to the plugin folder, and Hash is
                // passed to Configuration.Read together with that file.
                var config = pluginLic.GetElementsByTagName("Config")[0].InnerText;
                var hash = pluginLic.GetElementsByTagName("Hash")[0].InnerText;
                Configuration.Instance.Read(Path.Combine(Configuration.PluginPath, "SustainabilityPlugin", config), hash, Namespace);
                // The same path is kept in sustainFile because AddFurtherModels, called next,
                // opens it again as an Excel package.
                sustainFile = Path.Combine(Configuration.PluginPath, "SustainabilityPlugin", config);
                AddFurtherModels();
                // Runs after AddFurtherModels so that the recompile sees the definitions just read
                // from the workbook.
                ModelBase.recompileNameSpace(Namespace);
                ConfigLoaded = true;
            }
        }

        /// <summary>
        /// A simple Callback for the Ribbon Button to call Sustainability KPI
        /// </summary>
        /// <param name="os">Button callback object</param>
        /// <param name="oe">Button EventArgs</param>
        private void sustainKPI(object os, RibbonControlEventArgs oe)
        {
            // The page's namespace properties are accessed by member name and resolved at run
            // time. The KPI members read below exist only after AddKPI has run for the active
            // page, which happens in AddFieldsToCurrentPage.
            var kpiProperties = vascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace(Namespace);
            // The KPI control exposes named content slots; each block below fills one slot with a
            // property grid for one KPI model.
            var kpiControl = new SustainabilityKPI(kpiProperties, Namespace);

            // Every block follows the same pattern: cast the stored member to its
            // PropertyModel<T>, wrap its Value in a ViewModelBase, rebind that to this Namespace,
            // and show it in a PropertyGridControl. If the member holds another type, the as-cast
            // gives null and .Value throws.
            var viewModelCosts = new ViewModelBase((kpiProperties.KPIReutilizationCosts as PropertyModel<KPIReutilizationCosts>).Value);
            viewModelCosts.RebindModel(Namespace);
            // The costs grid is created with both boolean flags true, while the other nine KPI
            // grids pass false, false.
            kpiControl.reutilizationCost.Content = new PropertyGridControl(viewModelCosts, Namespace, true, true);

            var viewModelRevenues = new ViewModelBase((kpiProperties.KPIReutilizationRevenues as PropertyModel<KPIReutilizationRevenues>).Value);
            viewModelRevenues.RebindModel(Namespace);
            kpiControl.reutilizationRevenue.Content = new PropertyGridControl(viewModelRevenues, Namespace, false, false);

            var viewModelProcessDirect = new ViewModelBase((kpiProperties.KPIProcessDirect as PropertyModel<KPIProcessDirect>).Value);
            viewModelProcessDirect.RebindModel(Namespace);
            kpiControl.processDirect.Content = new PropertyGridControl(viewModelProcessDirect, Namespace, false, false);

            var viewModelProcessIndirect = new ViewModelBase((kpiProperties.KPIProcessIndirect as PropertyModel<KPIProcessIndirect>).Value);
            viewModelProcessIndirect.RebindModel(Namespace);
            kpiControl.processIndirect.Content = new PropertyGridControl(viewModelProcessIndirect, Namespace, false, false);

            var viewModelProcessCycle = new ViewModelBase((kpiProperties.KPIProcessCycles as PropertyModel<KPIProcessCycles>).Value);
            viewModelProcessCycle.RebindModel(Namespace);
            kpiControl.processCycle.Content = new PropertyGridControl(viewModelProcessCycle, Namespace, false, false);

            var viewModelTransport = new ViewModelBase((kpiProperties.KPITransport as PropertyModel<KPITransport>).Value);
            viewModelTransport.RebindModel(Namespace);
            kpiControl.transport.Content = new PropertyGridControl(viewModelTransport, Namespace, false, false);

            var viewModelBuffer = new ViewModelBase((kpiProperties.KPIBuffer as PropertyModel<KPIBuffer>).Value);
            viewModelBuffer.RebindModel(Namespace);
            kpiControl.buffer.Content = new PropertyGridControl(viewModelBuffer, Namespace, false, false);

            // The last three slots show the disposal KPIs for primary, secondary and packaging
            // resources, each built the same way as the grids above.
            var viewModelPrimary = new ViewModelBase((kpiProperties.KPIDisposalPrimary as PropertyModel<KPIDisposalPrimary>).Value);
            viewModelPrimary.RebindModel(Namespace);
            kpiControl.primaryResources.Content = new PropertyGridControl(viewModelPrimary, Namespace, false, false);

            var viewModelSecondary = new ViewModelBase((kpiProperties.KPIDisposalSecondary as PropertyModel<KPIDisposalSecondary>).Value);
            viewModelSecondary.RebindModel(Namespace);
            kpiControl.secondaryResources.Content = new PropertyGridControl(viewModelSecondary, Namespace, false, false);

            var viewModelPackaging = new ViewModelBase((kpiProperties.KPIDisposalPackaging as PropertyModel<KPIDisposalPackaging>).Value);
            viewModelPackaging.RebindModel(Namespace);
            kpiControl.packagingResources.Content = new PropertyGridControl(viewModelPackaging, Namespace, false, false);

            var window = new Window
            {
                Title = "Sustainability KPIs",
                Content = kpiControl
            };

            // ShowDialog is modal and returns only when the user closes the window; nothing is
            // read back from the control afterwards.
            window.ShowDialog();
        }

        /// <summary>
        /// Builds definitions for 25 model types, 15 resource and re-utilization types and 10 KPI
        /// types, from worksheets of the same workbook. The returned definitions are kept only in
        /// locals, so any lasting effect comes from what createDefinitionFromExcel does with the
        /// definition object it receives.
        /// </summary>
        private void AddFurtherModels()
        {
            // File.OpenRead throws when the file is missing. The using blocks dispose the package
            // and then the stream when the loop over sheets ends, including on an exception.
            using (var stream = File.OpenRead(sustainFile))
            using (var package = new ExcelPackage(stream))
            {
                // The sheet name passed here is "ResourceManagement", not the type name
                // PrimaryResourceManagement; every other sheet below is named exactly like its
                // type.
                var pDef = ModelBase.GetConfig(typeof(PrimaryResourceManagement), Namespace);
                pDef = Configuration.Instance.createDefinitionFromExcel(package, pDef, "ResourceManagement");

                var sDef = ModelBase.GetConfig(typeof(SecondaryResourcesWaste), Namespace);
                sDef = Configuration.Instance.createDefinitionFromExcel(package, sDef, "SecondaryResourcesWaste");

                var siDef = ModelBase.GetConfig(typeof(SecondaryResourcesIndirect), Namespace);
                siDef = Configuration.Instance.createDefinitionFromExcel(package, siDef, "SecondaryResourcesIndirect");

                var pwDef = ModelBase.GetConfig(typeof(PackagingWaste), Namespace);
                pwDef = Configuration.Instance.createDefinitionFromExcel(package, pwDef, "PackagingWaste");

                var reDef = ModelBase.GetConfig(typeof(ReutilizationCosts), Namespace);
                reDef = Configuration.Instance.createDefinitionFromExcel(package, reDef, "ReutilizationCosts");

                var rreDef = ModelBase.GetConfig(typeof(ReutilizationRevenues), Namespace);
                rreDef = Configuration.Instance.createDefinitionFromExcel(package, rreDef, "ReutilizationRevenues");

                var ergDef = ModelBase.GetConfig(typeof(ReutilizationEnergy), Namespace);
                ergDef = Configuration.Instance.createDefinitionFromExcel(package, ergDef, "ReutilizationEnergy");

                var rruDef = ModelBase.GetConfig(typeof(ReutilizationReuse), Namespace);
                rruDef = Configuration.Instance.createDefinitionFromExcel(package, rruDef, "ReutilizationReuse");

                var rrcDef = ModelBase.GetConfig(typeof(ReutilizationRecycle), Namespace);
                rrcDef = Configuration.Instance.createDefinitionFromExcel(package, rrcDef, "ReutilizationRecycle");

                var rrsDef = ModelBase.GetConfig(typeof(ReutilizationRecovery), Namespace);
                rrsDef = Configuration.Instance.createDefinitionFromExcel(package, rrsDef, "ReutilizationRecovery");

                var rrdDef = ModelBase.GetConfig(typeof(ReutilizationDisposal), Namespace);
                rrdDef = Configuration.Instance.createDefinitionFromExcel(package, rrdDef, "ReutilizationDisposal");

                // The CDE definition is the one AddKPI later uses to fill the page-level CDE
                // object shown in the global properties form.
                var cdeDef = ModelBase.GetConfig(typeof(CarbonDioxideEquivalents), Namespace);
                cdeDef = Configuration.Instance.createDefinitionFromExcel(package, cdeDef, "CarbonDioxideEquivalents");

                // The SustainProcess, SustainBuffer and SustainFlow definitions describe the step
                // objects that InjectProcessModelFields places in the four re-utilization cycles.
                var sprocessDef = ModelBase.GetConfig(typeof(SustainProcess), Namespace);
                sprocessDef = Configuration.Instance.createDefinitionFromExcel(package, sprocessDef, "SustainProcess");

                var sbufferDef = ModelBase.GetConfig(typeof(SustainBuffer), Namespace);
                sbufferDef = Configuration.Instance.createDefinitionFromExcel(package, sbufferDef, "SustainBuffer");

                var sflowDef = ModelBase.GetConfig(typeof(SustainFlow), Namespace);
                sflowDef = Configuration.Instance.createDefinitionFromExcel(package, sflowDef, "SustainFlow");

                // The ten KPI definitions from here on supply the fields that AddKPI adds to the
                // page's KPI objects, which sustainKPI then shows.
                var kpireCosts = ModelBase.GetConfig(typeof(KPIReutilizationCosts), Namespace);
                kpireCosts = Configuration.Instance.createDefinitionFromExcel(package, kpireCosts, "KPIReutilizationCosts");

                var kpireRevenues = ModelBase.GetConfig(typeof(KPIReutilizationRevenues), Namespace);
                kpireRevenues = Configuration.Instance.createDefinitionFromExcel(package, kpireRevenues, "KPIReutilizationRevenues");

                var kpiProcessDirect = ModelBase.GetConfig(typeof(KPIProcessDirect), Namespace);
                kpiProcessDirect = Configuration.Instance.createDefinitionFromExcel(package, kpiProcessDirect, "KPIProcessDirect");

                var kpiProcessIndirect = ModelBase.GetConfig(typeof(KPIProcessIndirect), Namespace);
                kpiProcessIndirect = Configuration.Instance.createDefinitionFromExcel(package, kpiProcessIndirect, "KPIProcessIndirect");

                var kpiProcessCycle = ModelBase.GetConfig(typeof(KPIProcessCycles), Namespace);
                kpiProcessCycle = Configuration.Instance.createDefinitionFromExcel(package, kpiProcessCycle, "KPIProcessCycles");

                var kpiTransport = ModelBase.GetConfig(typeof(KPITransport), Namespace);
                kpiTransport = Configuration.Instance.createDefinitionFromExcel(package, kpiTransport, "KPITransport");

                var kpiBuffer = ModelBase.GetConfig(typeof(KPIBuffer), Namespace);
                kpiBuffer = Configuration.Instance.createDefinitionFromExcel(package, kpiBuffer, "KPIBuffer");

                var kpiPrimary = ModelBase.GetConfig(typeof(KPIDisposalPrimary), Namespace);
                kpiPrimary = Configuration.Instance.createDefinitionFromExcel(package, kpiPrimary, "KPIDisposalPrimary");

                var kpiSecondary = ModelBase.GetConfig(typeof(KPIDisposalSecondary), Namespace);
                kpiSecondary = Configuration.Instance.createDefinitionFromExcel(package, kpiSecondary, "KPIDisposalSecondary");

                var kpiPacking = ModelBase.GetConfig(typeof(KPIDisposalPackaging), Namespace);
                kpiPacking = Configuration.Instance.createDefinitionFromExcel(package, kpiPacking, "KPIDisposalPackaging");
            }
        }

        /// <inheritdoc />
        public override void Uninitialize()
        {
            // Mirrors the subscriptions made in Initialize, including the static ModelBaseCreated
            // event, so the host and ModelBase stop calling into this instance.
            vascoAddIn.OnPropertiesFormOpen -= OnPropertiesFormOpen;
            vascoAddIn.OnDocumentOpened -= OnDocumentOpened;
            vascoAddIn.OnGlobalPropertiesFormOpen -= OnGlobalPropertiesFormOpen;
            ModelBase.ModelBaseCreated -= OnModelBaseCreated;
            // DataLineManager is a shared singleton; the same instance received the lines in
            // AddFieldsToCurrentPage.
            var dataLineManager = DataLineManager.Instance;
            // Removal passes newly built line objects for the currently active page, not the
            // instances that were added; which registered lines are removed depends on how
            // RemoveDataLineFromManager matches them.
            var disposalLine = new DisposalLine(Globals.Application.ActivePage, Namespace);
            dataLineManager.RemoveDataLineFromManager(disposalLine);

            var energyLine = new SustainEnergyLine(Globals.Application.ActivePage, Namespace);
            dataLineManager.RemoveDataLineFromManager(energyLine);

            var costLine = new SustainCostLine(Globals.Application.ActivePage, Namespace);
            dataLineManager.RemoveDataLineFromManager(costLine);
            // The null-conditional operator covers a ribbon that was never stored; Remove receives
            // ribCtrl even if the menu was not created yet.
            ribbon?.Items.Remove(ribCtrl);
            ribbon = null;
            vascoAddIn = null;
            // IsEnabled goes back to false, matching the true set only at the end of a successful
            // Initialize.
            IsEnabled = false;
        }

        /// <inheritdoc />
        public override HashSet<string> VascoTabs()
        {
            // These two headers are the tab names that OnPropertiesFormOpen passes to AddTabItem.
            return new HashSet<string>(new[] { "Sustainability", "Re-utilization cycles" });
        }

        internal void OnDocumentOpened(object sender, OnDocumentOpenedArgs args)
        {
            // Each document opened gets its own page model, so each one gets the fields.
            try
            {
                AddFieldsToCurrentPage(vascoAddIn.ActivePageController);
            }
            catch (CalculationException x) when (!x.Handled)
            {
                // The exception filter shows the message box only for calculation failures not
                // marked Handled; a CalculationException with Handled set fails the filter and is
                // logged by the general catch below instead.
                MessageBox.Show("Calculation failed!", Name);
            }
            catch (Exception x)
            {
                // Any other failure while extending the new document is logged and not rethrown,
                // so opening the document goes on.
                LOG.Info(x.ToString());
            }
        }

        /// <summary>
        /// Add modelfield to the current page controller
        /// </summary>
        /// <param name="activePageController"></param>
        private void AddFieldsToCurrentPage(PageController activePageController)
        {
            // The GlobalProperties definition for this Namespace supplies the page-level fields;
            // only the Value of each Fields entry is used, not its key.
            var globalConfig = ModelBase.GetConfig(typeof(GlobalProperties), Namespace);
            var globals = activePageController.Model.GlobalProperties.GetPropertiesByNamespace(Namespace);
            var dataLineManager = DataLineManager.Instance;

            foreach (var globalProperty in globalConfig.Fields)
            {
                activePageController.Model.GlobalProperties.AddNewPropertyModelToModel(Namespace, globalProperty.Value);
            }

            // AddKPI runs after the page-level fields are added and writes the CDE and KPI objects
            // into the same namespace property set.
            AddKPI(activePageController);

            // Every model on the page receives the fields configured for its runtime type before
            // its calculations are set up; process models additionally get the injected resource
            // and cycle lists through AddFieldToModel.
            foreach (var modelBase in activePageController.Model.AllModels)
            {
                AddFieldToModel(modelBase);
                modelBase.SetupLocalCalculations();
            }

            // The page-level calculations are set up last, after every model on the page already
            // has its fields and calculations.
            activePageController.Model.GlobalProperties.SetupLocalCalculations();

            // Three data lines are registered for the application's active page; Uninitialize
            // removes lines of these same three types.
            var disposalLine = new DisposalLine(Globals.Application.ActivePage, Namespace);
            dataLineManager.AddDataLineToManager(disposalLine);

            var energyLine = new SustainEnergyLine(Globals.Application.ActivePage, Namespace);
            dataLineManager.AddDataLineToManager(energyLine);

            var costLine = new SustainCostLine(Globals.Application.ActivePage, Namespace);
            dataLineManager.AddDataLineToManager(costLine);
        }

        /// <summary>
        /// Sets up the CDE object and nine KPI objects on the page's namespace properties. Each
        /// gets a new PropertyModel with a fresh value and a fixed name, is filled with its type's
        /// configured fields, and then gets its calculations set up. Because each call assigns new
        /// objects, any existing ones, with their values, are replaced.
        /// </summary>
        private void AddKPI(PageController activePageController)
        {
            var globalProperties =
                activePageController.Model.GlobalProperties.GetPropertiesByNamespace(Namespace);


            // Named "CDE" and read back by that member name in OnGlobalPropertiesFormOpen.
            globalProperties.CDE = new PropertyModel<CarbonDioxideEquivalents>();
            globalProperties.CDE.Value = new CarbonDioxideEquivalents();
            globalProperties.CDE.Name = "CDE";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(CarbonDioxideEquivalents), Namespace).Fields)
            {
                globalProperties.CDE.Value.AddNewPropertyModelToModel(Namespace, calcProperty.Value);
            }

            // Calculations are set up only after all configured fields have been added to the
            // value.
            globalProperties.CDE.SetupLocalCalculations();

            // The nine KPI members from here on are the ones sustainKPI reads by name, so their
            // member names must stay in step with that method.
            globalProperties.KPIReutilizationCosts = new PropertyModel<KPIReutilizationCosts>();
            globalProperties.KPIReutilizationCosts.Value = new KPIReutilizationCosts();
            globalProperties.KPIReutilizationCosts.Name = "KPIReutilizationCosts";

            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIReutilizationCosts), Namespace).Fields)
            {
                globalProperties.KPIReutilizationCosts.Value.AddNewPropertyModelToModel(Namespace,
                    calcProperty.Value);
            }

            globalProperties.KPIReutilizationCosts.SetupLocalCalculations();

            globalProperties.KPIReutilizationRevenues = new PropertyModel<KPIReutilizationRevenues>();
            globalProperties.KPIReutilizationRevenues.Value = new KPIReutilizationRevenues();
            globalProperties.KPIReutilizationRevenues.Name = "KPIReutilizationRevenues";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIReutilizationRevenues), Namespace).Fields)
            {
                globalProperties.KPIReutilizationRevenues.Value.AddNewPropertyModelToModel(Namespace,
                    calcProperty.Value);
            }

            globalProperties.KPIReutilizationRevenues.SetupLocalCalculations();

            globalProperties.KPIProcessDirect = new PropertyModel<KPIProcessDirect>();
            globalProperties.KPIProcessDirect.Value = new KPIProcessDirect();
            globalProperties.KPIProcessDirect.Name = "KPIProcessDirect";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIProcessDirect), Namespace).Fields)
            {
                globalProperties.KPIProcessDirect.Value.AddNewPropertyModelToModel(Namespace, calcProperty.Value);
            }

            globalProperties.KPIProcessDirect.SetupLocalCalculations();

            globalProperties.KPIProcessIndirect = new PropertyModel<KPIProcessIndirect>();
            globalProperties.KPIProcessIndirect.Value = new KPIProcessIndirect();
            globalProperties.KPIProcessIndirect.Name = "KPIProcessIndirect";

            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIProcessIndirect), Namespace).Fields)
            {
                globalProperties.KPIProcessIndirect.Value.AddNewPropertyModelToModel(Namespace, calcProperty.Value);
            }

            globalProperties.KPIProcessIndirect.SetupLocalCalculations();

            globalProperties.KPIProcessCycles = new PropertyModel<KPIProcessCycles>();
            globalProperties.KPIProcessCycles.Value = new KPIProcessCycles();
            globalProperties.KPIProcessCycles.Name = "KPIProcessCycles";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIProcessCycles), Namespace).Fields)
            {
                globalProperties.KPIProcessCycles.Value.AddNewPropertyModelToModel(Namespace, calcProperty.Value);
            }

            globalProperties.KPIProcessCycles.SetupLocalCalculations();

            globalProperties.KPITransport = new PropertyModel<KPITransport>();
            globalProperties.KPITransport.Value = new KPITransport();
            globalProperties.KPITransport.Name = "KPITransport";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPITransport), Namespace).Fields)
            {
                globalProperties.KPITransport.Value.AddNewPropertyModelToModel(Namespace, calcProperty.Value);
            }

            globalProperties.KPITransport.SetupLocalCalculations();

            globalProperties.KPIBuffer = new PropertyModel<KPIBuffer>();
            globalProperties.KPIBuffer.Value = new KPIBuffer();
            globalProperties.KPIBuffer.Name = "KPIBuffer";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIBuffer), Namespace).Fields)
            {
                globalProperties.KPIBuffer.Value.AddNewPropertyModelToModel(Namespace, calcProperty.Value);
            }

            globalProperties.KPIBuffer.SetupLocalCalculations();

            // The three disposal KPIs for primary, secondary and packaging resources fill the last
            // three slots of the KPI window.
            globalProperties.KPIDisposalPrimary = new PropertyModel<KPIDisposalPrimary>();
            globalProperties.KPIDisposalPrimary.Value = new KPIDisposalPrimary();
            globalProperties.KPIDisposalPrimary.Name = "KPIDisposalPrimary";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIDisposalPrimary), Namespace).Fields)
            {
                globalProperties.KPIDisposalPrimary.Value.AddNewPropertyModelToModel(Namespace,
                    calcProperty.Value);
            }

            globalProperties.KPIDisposalPrimary.SetupLocalCalculations();

            globalProperties.KPIDisposalSecondary = new PropertyModel<KPIDisposalSecondary>();
            globalProperties.KPIDisposalSecondary.Value = new KPIDisposalSecondary();
            globalProperties.KPIDisposalSecondary.Name = "KPIDisposalSecondary";
            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIDisposalSecondary), Namespace).Fields)
            {
                globalProperties.KPIDisposalSecondary.Value.AddNewPropertyModelToModel(Namespace,
                    calcProperty.Value);
            }

            globalProperties.KPIDisposalSecondary.SetupLocalCalculations();

            globalProperties.KPIDisposalPackaging = new PropertyModel<KPIDisposalPackaging>();
            globalProperties.KPIDisposalPackaging.Value = new KPIDisposalPackaging();
            globalProperties.KPIDisposalPackaging.Name = "KPIDisposalPackaging";

            foreach (var calcProperty in ModelBase.GetConfig(typeof(KPIDisposalPackaging), Namespace).Fields)
            {
                globalProperties.KPIDisposalPackaging.Value.AddNewPropertyModelToModel(Namespace, calcProperty.Value);
            }

            globalProperties.KPIDisposalPackaging.SetupLocalCalculations();
        }

        /// <summary>
        /// Adds the fields configured for the model's exact runtime type under this Namespace. Only
        /// a model whose type is exactly ProcessModel gets the injected lists here; a subclass of
        /// ProcessModel does not.
        /// </summary>
        private void AddFieldToModel(ModelBase modelbase)
        {
            var config = ModelBase.GetConfig(modelbase.GetType(), Namespace);
            foreach (var props in config.Fields)
            {
                modelbase.AddNewPropertyModelToModel(Namespace, props.Value);
            }

            if (modelbase.GetType() == typeof(ProcessModel))
            {
                InjectProcessModelFields(modelbase as ProcessModel);
            }
        }

        /// <summary>
        /// Attaches the resource lists, the four re-utilization cycles and the costs, revenues and
        /// energy objects to a process model. The existence check makes this run once per model,
        /// even though both OnModelBaseCreated and AddFieldToModel may call it for the same model.
        /// </summary>
        private void InjectProcessModelFields(ProcessModel modelbase)
        {
            var globalProperties = modelbase.GetPropertiesByNamespace(Namespace);
            // The namespace property set is cast to IDictionary<string, object> to test for a key;
            // if PrimaryResources is present, the method returns early without checking any of the
            // other members.
            if (((IDictionary<string, object>)globalProperties).ContainsKey("PrimaryResources"))
            {
                return;
            }
            // Three primary resource entries are created, each given the process model, the
            // Namespace, a display label and the PropertyModel list that owns it; the first
            // constructor argument is always null here.
            globalProperties.PrimaryResources =
                new PropertyModel<List<ResourceManagement>>();
            globalProperties.PrimaryResources.Name = "PrimaryResources";
            globalProperties.PrimaryResources.Value = new List<ResourceManagement>();
            globalProperties.PrimaryResources.Value.Add(new PrimaryResourceManagement(null, modelbase, Namespace, "1st Primary", globalProperties.PrimaryResources));
            globalProperties.PrimaryResources.Value.Add(new PrimaryResourceManagement(null, modelbase, Namespace, "2nd Primary", globalProperties.PrimaryResources));
            globalProperties.PrimaryResources.Value.Add(new PrimaryResourceManagement(null, modelbase, Namespace, "3rd Primary", globalProperties.PrimaryResources));
            // Five secondary waste entries: three named resources and two generic "Other" slots.
            globalProperties.SecondaryResourcesWaste =
                new PropertyModel<List<ResourceManagement>>();
            globalProperties.SecondaryResourcesWaste.Name = "SecondaryResourcesWaste";
            globalProperties.SecondaryResourcesWaste.Value = new List<ResourceManagement>();
            globalProperties.SecondaryResourcesWaste.Value.Add(new SecondaryResourcesWaste(null, modelbase, Namespace, "Solvents", globalProperties.SecondaryResourcesWaste));
            globalProperties.SecondaryResourcesWaste.Value.Add(new SecondaryResourcesWaste(null, modelbase, Namespace, "Drinking water", globalProperties.SecondaryResourcesWaste));
            globalProperties.SecondaryResourcesWaste.Value.Add(new SecondaryResourcesWaste(null, modelbase, Namespace, "Process water", globalProperties.SecondaryResourcesWaste));
            globalProperties.SecondaryResourcesWaste.Value.Add(new SecondaryResourcesWaste(null, modelbase, Namespace, "Other 1", globalProperties.SecondaryResourcesWaste));
            globalProperties.SecondaryResourcesWaste.Value.Add(new SecondaryResourcesWaste(null, modelbase, Namespace, "Other 2", globalProperties.SecondaryResourcesWaste));

            // Unlike the lists, this is a single object created with its parameterless
            // constructor; no configured fields are added to it here.
            globalProperties.SecondaryResourcesIndirect =
                new PropertyModel<SecondaryResourcesIndirect>();
            globalProperties.SecondaryResourcesIndirect.Name = "SecondaryResourcesIndirect";
            globalProperties.SecondaryResourcesIndirect.Value = new SecondaryResourcesIndirect();
            // Four packaging waste entries: two named materials and two generic "Other" slots.
            globalProperties.PackagingWaste =
                new PropertyModel<List<ResourceManagement>>();
            globalProperties.PackagingWaste.Name = "PackagingWaste";
            globalProperties.PackagingWaste.Value = new List<ResourceManagement>();
            globalProperties.PackagingWaste.Value.Add(new PackagingWaste(null, modelbase, Namespace, "Cardboard packaging", globalProperties.PackagingWaste));
            globalProperties.PackagingWaste.Value.Add(new PackagingWaste(null, modelbase, Namespace, "Synthetic materials", globalProperties.PackagingWaste));
            globalProperties.PackagingWaste.Value.Add(new PackagingWaste(null, modelbase, Namespace, "Other 1", globalProperties.PackagingWaste));
            globalProperties.PackagingWaste.Value.Add(new PackagingWaste(null, modelbase, Namespace, "Other 2", globalProperties.PackagingWaste));

            // All four cycles (reuse, recycle, recovery, disposal) get the same nine numbered
            // steps: transports at positions 1, 3, 5, 7 and 9, buffers at 2, 4 and 8, and a
            // process at 6, which makes five flows, three buffers and one process. Each step holds
            // a back-reference to its owning list.
            globalProperties.ReutilizationReuse =
                new PropertyModel<List<ResourceManagement>>();
            globalProperties.ReutilizationReuse.Name = "ReutilizationReuse";
            globalProperties.ReutilizationReuse.Value = new List<ResourceManagement>();
            globalProperties.ReutilizationReuse.Value.Add(new SustainFlow(null, modelbase, Namespace, "1. Transport", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainBuffer(null, modelbase, Namespace, "2. Buffer", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainFlow(null, modelbase, Namespace, "3. Transport", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainBuffer(null, modelbase, Namespace, "4. Buffer", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainFlow(null, modelbase, Namespace, "5. Transport", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainProcess(null, modelbase, Namespace, "6. Process", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainFlow(null, modelbase, Namespace, "7. Transport", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainBuffer(null, modelbase, Namespace, "8. Buffer", globalProperties.ReutilizationReuse));
            globalProperties.ReutilizationReuse.Value.Add(new SustainFlow(null, modelbase, Namespace, "9. Transport", globalProperties.ReutilizationReuse));
            // Recycle cycle, built with the same nine-step sequence as the reuse cycle.
            globalProperties.ReutilizationRecycle =
                new PropertyModel<List<ResourceManagement>>();
            globalProperties.ReutilizationRecycle.Name = "ReutilizationRecycle";
            globalProperties.ReutilizationRecycle.Value = new List<ResourceManagement>();
            globalProperties.ReutilizationRecycle.Value.Add(new SustainFlow(null, modelbase, Namespace, "1. Transport", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainBuffer(null, modelbase, Namespace, "2. Buffer", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainFlow(null, modelbase, Namespace, "3. Transport", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainBuffer(null, modelbase, Namespace, "4. Buffer", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainFlow(null, modelbase, Namespace, "5. Transport", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainProcess(null, modelbase, Namespace, "6. Process", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainFlow(null, modelbase, Namespace, "7. Transport", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainBuffer(null, modelbase, Namespace, "8. Buffer", globalProperties.ReutilizationRecycle));
            globalProperties.ReutilizationRecycle.Value.Add(new SustainFlow(null, modelbase, Namespace, "9. Transport", globalProperties.ReutilizationRecycle));
            // Recovery cycle, built with the same nine-step sequence.
            globalProperties.ReutilizationRecovery =
                new PropertyModel<List<ResourceManagement>>();
            globalProperties.ReutilizationRecovery.Name = "ReutilizationRecovery";
            globalProperties.ReutilizationRecovery.Value = new List<ResourceManagement>();
            globalProperties.ReutilizationRecovery.Value.Add(new SustainFlow(null, modelbase, Namespace, "1. Transport", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainBuffer(null, modelbase, Namespace, "2. Buffer", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainFlow(null, modelbase, Namespace, "3. Transport", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainBuffer(null, modelbase, Namespace, "4. Buffer", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainFlow(null, modelbase, Namespace, "5. Transport", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainProcess(null, modelbase, Namespace, "6. Process", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainFlow(null, modelbase, Namespace, "7. Transport", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainBuffer(null, modelbase, Namespace, "8. Buffer", globalProperties.ReutilizationRecovery));
            globalProperties.ReutilizationRecovery.Value.Add(new SustainFlow(null, modelbase, Namespace, "9. Transport", globalProperties.ReutilizationRecovery));
            // Disposal cycle, built with the same nine-step sequence.
            globalProperties.ReutilizationDisposal =
                new PropertyModel<List<ResourceManagement>>();
            globalProperties.ReutilizationDisposal.Name = "ReutilizationDisposal";
            globalProperties.ReutilizationDisposal.Value = new List<ResourceManagement>();
            globalProperties.ReutilizationDisposal.Value.Add(new SustainFlow(null, modelbase, Namespace, "1. Transport", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainBuffer(null, modelbase, Namespace, "2. Buffer", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainFlow(null, modelbase, Namespace, "3. Transport", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainBuffer(null, modelbase, Namespace, "4. Buffer", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainFlow(null, modelbase, Namespace, "5. Transport", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainProcess(null, modelbase, Namespace, "6. Process", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainFlow(null, modelbase, Namespace, "7. Transport", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainBuffer(null, modelbase, Namespace, "8. Buffer", globalProperties.ReutilizationDisposal));
            globalProperties.ReutilizationDisposal.Value.Add(new SustainFlow(null, modelbase, Namespace, "9. Transport", globalProperties.ReutilizationDisposal));

            // Costs, revenues and energy each get one object constructed with the process model,
            // filled with that type's configured fields and then given its calculations;
            // OnPropertiesFormOpen shows each of them in its own property grid.
            globalProperties.ReutilizationCosts =
                new PropertyModel<ReutilizationCosts>();
            globalProperties.ReutilizationCosts.Value = new ReutilizationCosts(null, modelbase);
            globalProperties.ReutilizationCosts.Name = "ReutilizationCosts";

            foreach (var costs in ModelBase.GetConfig(typeof(ReutilizationCosts), Namespace).Fields)
            {
                globalProperties.ReutilizationCosts.Value.AddNewPropertyModelToModel(Namespace, costs.Value);
            }

            globalProperties.ReutilizationCosts.SetupLocalCalculations();

            globalProperties.ReutilizationRevenues =
                new PropertyModel<ReutilizationRevenues>();
            globalProperties.ReutilizationRevenues.Value = new ReutilizationRevenues(null, modelbase);
            globalProperties.ReutilizationRevenues.Name = "ReutilizationRevenues";

            foreach (var revenues in ModelBase.GetConfig(typeof(ReutilizationRevenues), Namespace).Fields)
            {
                globalProperties.ReutilizationRevenues.Value.AddNewPropertyModelToModel(Namespace, revenues.Value);
            }

            globalProperties.ReutilizationRevenues.SetupLocalCalculations();

            globalProperties.ReutilizationEnergy =
                new PropertyModel<ReutilizationEnergy>();
            globalProperties.ReutilizationEnergy.Value = new ReutilizationEnergy(null, modelbase);
            globalProperties.ReutilizationEnergy.Name = "ReutilizationEnergy";

            foreach (var energy in ModelBase.GetConfig(typeof(ReutilizationEnergy), Namespace).Fields)
            {
                globalProperties.ReutilizationEnergy.Value.AddNewPropertyModelToModel(Namespace, energy.Value);
            }

            globalProperties.ReutilizationEnergy.SetupLocalCalculations();
        }

        /// <summary>
        /// The first parameter is named vascoAddIn, so inside this method that name refers to the
        /// event sender, not the field. The view model comes from the static PropertiesFormHelper
        /// rather than from the event arguments.
        /// </summary>
        internal void OnPropertiesFormOpen(object vascoAddIn, PropertiesFormOpenArgs args)
        {
            var viewModel = PropertiesFormHelper.ViewModel;
            // The checks compare exact runtime types, so subclasses of these model types match
            // none of the branches.
            if (viewModel.Model.GetType() == typeof(ProcessModel) || viewModel.Model.GetType() == typeof(InternalFlowModel) || viewModel.Model.GetType() == typeof(BufferModel) || viewModel.Model.GetType() == typeof(ExternalFlowModel))
            {
                if (viewModel.Model.GetType() == typeof(BufferModel))
                {
                    // Buffers and internal flows get a single "Sustainability" tab: the form's own
                    // view model is rebound to this Namespace and shown in a property grid.
                    PropertiesFormHelper.ViewModel.RebindModel(Namespace);
                    var propertyGrid = new PropertyGridControl(viewModel, Namespace, true, true);
                    PropertiesFormHelper.AddTabItem("Sustainability", propertyGrid);
                }
                else if (viewModel.Model.GetType() == typeof(InternalFlowModel))
                {
                    PropertiesFormHelper.ViewModel.RebindModel(Namespace);
                    var propertyGrid = new PropertyGridControl(viewModel, Namespace, true, true);
                    PropertiesFormHelper.AddTabItem("Sustainability", propertyGrid);
                }
                else if (viewModel.Model.GetType() == typeof(ProcessModel))
                {
                    // Process models get two tabs. The members read here are the ones
                    // InjectProcessModelFields sets, and each as-cast must match the type stored
                    // there, or the later .Value calls throw.
                    var processProperties = viewModel.Model.GetPropertiesByNamespace(Namespace);
                    var primaryValue = processProperties.PrimaryResources as PropertyModel<List<ResourceManagement>>;
                    var secondaryWasteValue =
                        processProperties.SecondaryResourcesWaste as
                            PropertyModel<List<ResourceManagement>>;
                    var secondaryIndirectValue =
                        processProperties.SecondaryResourcesIndirect as
                            PropertyModel<SecondaryResourcesIndirect>;
                    var packagingValue = processProperties.PackagingWaste as PropertyModel<List<ResourceManagement>>;
                    // The resource control uses list editors for primary, secondary waste and
                    // packaging entries, each initialised with its element type's definition and
                    // the owning list, plus a property grid for the single indirect object.
                    var resourceGrid = new ResourceModelsControl();
                    resourceGrid.ResourceModelGrid.InitViewModel(ModelBase.GetConfig(typeof(PrimaryResourceManagement), Namespace), primaryValue,
                        Namespace);
                    resourceGrid.SecondaryModelWasteControl.InitViewModel(ModelBase.GetConfig(typeof(SecondaryResourcesWaste), Namespace), secondaryWasteValue,
                        Namespace);
                    var viewModelSecondaryIndirect = new ViewModelBase(secondaryIndirectValue.Value);
                    viewModelSecondaryIndirect.RebindModel(Namespace);
                    resourceGrid.SecondaryResourcesIndirect.Children.Add(new PropertyGridControl(viewModelSecondaryIndirect, Namespace, false, false));
                    resourceGrid.PackagingWasteControl.InitViewModel(ModelBase.GetConfig(typeof(PackagingWaste), Namespace), packagingValue,
                        Namespace);
                    // The resource tab is added before the re-utilization control is built, so it
                    // comes first in the form.
                    PropertiesFormHelper.AddTabItem("Sustainability", resourceGrid);

                    var reusePropertiesValue = processProperties.ReutilizationReuse as PropertyModel<List<ResourceManagement>>;
                    var recyclePropertiesValue = processProperties.ReutilizationRecycle as PropertyModel<List<ResourceManagement>>;
                    var recoveryPropertiesValue = processProperties.ReutilizationRecovery as PropertyModel<List<ResourceManagement>>;
                    var disposalPropertiesValue = processProperties.ReutilizationDisposal as PropertyModel<List<ResourceManagement>>;

                    var costPropertiesValue =
                        processProperties.ReutilizationCosts as PropertyModel<ReutilizationCosts>;
                    var revenuesPropertiesValue =
                        processProperties.ReutilizationRevenues as
                            PropertyModel<ReutilizationRevenues>;

                    var energyPropertiesValue =
                        processProperties.ReutilizationEnergy as PropertyModel<ReutilizationEnergy>;

                    // The re-utilization control receives the process model itself; its cost,
                    // revenue and energy panels get property grids built the same way as the KPI
                    // grids.
                    var reutilizationControl = new ReutilizationControl(viewModel.Model as ProcessModel, Namespace);
                    var viewModelReCosts = new ViewModelBase(costPropertiesValue.Value);
                    viewModelReCosts.RebindModel(Namespace);
                    reutilizationControl.CostsGrid.Children.Add(new PropertyGridControl(viewModelReCosts, Namespace, false, false));

                    var viewModelReRevenues = new ViewModelBase(revenuesPropertiesValue.Value);
                    viewModelReRevenues.RebindModel(Namespace);
                    reutilizationControl.RevenuesGrid.Children.Add(new PropertyGridControl(viewModelReRevenues, Namespace, false, false));

                    var viewModelReEnergy = new ViewModelBase(energyPropertiesValue.Value);
                    viewModelReEnergy.RebindModel(Namespace);
                    reutilizationControl.Energy.Children.Add(new PropertyGridControl(viewModelReEnergy, Namespace, false, false));
                    // Each cycle's entries are copied into a new List<ModelBase> because the
                    // multi-edit view model takes that list type; the step objects themselves are
                    // the same instances stored on the process model.
                    var reuse = new List<ModelBase>();

                    reusePropertiesValue.Value.ForEach(x => { reuse.Add(x); });
                    // The type list names the three step types the multi-edit view is given,
                    // matching the SustainProcess, SustainFlow and SustainBuffer entries in every
                    // cycle.
                    reutilizationControl.ReuseGrid.Children.Add(new MultiEditControl(new MultiPropertiesViewModel(reuse,
                        new List<Type>
                        {
                            typeof(SustainProcess),
                            typeof(SustainFlow),
                            typeof(SustainBuffer),
                        })));
                    var recycle = new List<ModelBase>();
                    recyclePropertiesValue.Value.ForEach(x => { recycle.Add(x); });
                    reutilizationControl.RecycleGrid.Children.Add(new MultiEditControl(new MultiPropertiesViewModel(recycle,
                        new List<Type>
                        {
                            typeof(SustainProcess),
                            typeof(SustainFlow),
                            typeof(SustainBuffer),
                        })));

                    var recovery = new List<ModelBase>();
                    recoveryPropertiesValue.Value.ForEach(x => { recovery.Add(x); });
                    reutilizationControl.RecoveryGrid.Children.Add(new MultiEditControl(new MultiPropertiesViewModel(recovery,
                        new List<Type>
                        {
                            typeof(SustainProcess),
                            typeof(SustainFlow),
                            typeof(SustainBuffer),
                        })));

                    var disposal = new List<ModelBase>();
                    disposalPropertiesValue.Value.ForEach(x => { disposal.Add(x); });
                    reutilizationControl.DisposalGrid.Children.Add(new MultiEditControl(new MultiPropertiesViewModel(disposal,
                        new List<Type>
                        {
                            typeof(SustainProcess),
                            typeof(SustainFlow),
                            typeof(SustainBuffer),
                        })));

                    // This header matches the second tab name returned by VascoTabs.
                    PropertiesFormHelper.AddTabItem("Re-utilization cycles", reutilizationControl);
                }
            }
        }

        /// <summary>
        /// The parameter named ribbon hides the field of that name inside this method. CDE is read
        /// from the active page's namespace properties, so AddKPI must already have run for that
        /// page.
        /// </summary>
        internal void OnGlobalPropertiesFormOpen(object ribbon, OnGlobalPropertiesFormOpenArgs args)
        {
            var globalProperties = vascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace(Namespace);


            var cdeValue = globalProperties.CDE as PropertyModel<CarbonDioxideEquivalents>;
            var viewModelCde = new ViewModelBase(cdeValue.Value);
            viewModelCde.RebindModel(Namespace);
            var cdeview = new PropertyGridControl(viewModelCde, Namespace, true, true);

            // The tab header is a horizontal panel holding an icon and a "CDE" label, passed to
            // AddNewTab instead of a plain text header.
            var headerPanel = new StackPanel();
            headerPanel.Orientation = Orientation.Horizontal;
            headerPanel.Margin = new Thickness(5);
            var co2 = new Image();
            var bitmap = new BitmapImage();
            // BitmapImage properties such as UriSource take effect only when set between BeginInit
            // and EndInit.
            bitmap.BeginInit();
            // The pack URI loads the co2.png image compiled as a resource into the
            // SustainabilityPlugin assembly, under its Images folder.
            bitmap.UriSource = new Uri("pack://application:,,,/SustainabilityPlugin;component/Images/co2.png");
            bitmap.EndInit();
            co2.Source = bitmap;
            // Only the width is fixed, so the image keeps its aspect ratio under the default
            // uniform stretch.
            co2.Width = 25;
            headerPanel.Children.Add(co2);
            headerPanel.Children.Add(new Label { Content = "CDE" });

            // The CDE grid becomes a new tab of the host's general properties form.
            args.generalPropertiesForm.AddNewTab(headerPanel, cdeview);
        }

        internal void OnModelBaseCreated(object sender, OnModelBaseCreatedArgs args)
        {
            // The is-check also matches subclasses of ProcessModel, unlike the exact type check in
            // AddFieldToModel; the existence check in InjectProcessModelFields keeps a model that
            // reaches both paths from being filled twice.
            if (sender is ProcessModel)
            {
                InjectProcessModelFields(sender as ProcessModel);
            }
        }
        
        /// <summary>
        /// False until LoadConfig finishes the licensed path; the fallback path never sets it.
        /// </summary>
        bool ConfigLoaded;
        /// <summary>
        /// Stays empty unless LoadConfig rejects the licence; it is returned through
        /// StartupMessage.
        /// </summary>
        private string startupMessage = "";
        /// <summary>
        /// The plugin's own ribbon menu, created in Initialize and removed from the host menu in
        /// Uninitialize.
        /// </summary>
        private RibbonMenu ribCtrl;
        /// <summary>
        /// The KPI button inside ribCtrl whose click opens the modal KPI window.
        /// </summary>
        private RibbonButton kpiCtrl;
    }
}
