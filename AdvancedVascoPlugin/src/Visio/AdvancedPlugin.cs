/*
 * Extends a host diagramming add-in with extra per-shape fields, page-level KPIs shown in an info
 * box shape, cost and global property tabs, and an Excel import of per-process material lists.
 * Initialize checks the plugin licence through LoadConfig and hooks host and model events. When a
 * page is already open, it also adds the configured fields, material lists, data lines and KPI
 * properties to that page, and OnDocumentOpened repeats this setup for documents opened later.
 * Switching the document into calculation mode wires each KPI to its dependency properties and
 * writes its text into the info box, while any other mode clears the calculations. All plugin data
 * lives on the models under the key returned by Namespace, and Uninitialize reverses the event
 * hooks, page properties, info box, data lines and ribbon entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Xml;
using AdvancedVascoPlugin.Model;
using AdvancedVascoPlugin.Views;
using AdvancedVascoPlugin.Visio.DataLines;
using EpPlus = OfficeOpenXml;
using Microsoft.Office.Tools.Ribbon;
using WelnoVex;
using WelnoVex.Config;
using WelnoVex.Data;
using WelnoVex.Models;
using WelnoVex.Plugin;
using RalraRa;
using RalraRa.Model.DataLines;
using RalraRa.Shapes;
using WelviDor.Controls;
using WelviDor.ViewModels;
using WelviDor.Views;
using RalraRa.Plugins;

namespace AdvancedVascoPlugin.Visio
{
    /// <summary>
    /// The export under the VascoPlugin contract lets the host discover and create this class.
    /// Initialize has to run before the event handlers, GetData or Uninitialize, since they all
    /// dereference VascoAddIn, which only Initialize assigns.
    /// </summary>
    [Export(typeof(VascoPlugin))]
    public class AdvancedPlugin : RalraRaPlugins, IDisposable
    {
        /// <summary>
        /// Stays empty unless the licence check fails, in which case Initialize sets the text the
        /// host reads through StartupMessage.
        /// </summary>
        private string startupMessage = "";
        //Variable for visio shape that is used for add on
        private string visioShapeKey = "AdvancedKPIPlugin_Info";
        /// <summary>
        /// Set only after the licence and configuration have been read, so a repeated LoadConfig
        /// call on the same instance skips the XML lookup and the configuration read.
        /// </summary>
        private bool configLoaded = false;
        /// <summary>
        /// Host add-in received in Initialize; it supplies the active page controller, the licence
        /// XML and the host events. Uninitialize sets it back to null.
        /// </summary>
        private ZenmerexAddIn VascoAddIn;
        /// <summary>
        /// Plugin menu owned by the host; this class only makes it visible and adds or removes
        /// ribCtrl in it.
        /// </summary>
        private RibbonMenu ribbonMenu;
        /// <summary>
        /// Submenu that this plugin creates and inserts into ribbonMenu; it holds the import
        /// button.
        /// </summary>
        private RibbonMenu ribCtrl;
        /// <summary>
        /// Ribbon button that starts the material list import; its Click handler is detached again
        /// in Uninitialize.
        /// </summary>
        private RibbonButton importMaterial;

        public override string Description
        {
            get { return "This plugin enhances Vasco with mulitple fields."; }
        }

        public override string Name
        {
            get { return "Advanced Vasco Plugin"; }
        }

        /// <summary>
        /// Key that ties everything together: the licence Plugin element is looked up by it, the
        /// stencil, field configs and data lines are registered under it, and all plugin properties
        /// on models live in the namespace dictionary of this name. If it changes, data already
        /// stored under the old name is no longer read by this class.
        /// </summary>
        public override string Namespace
        {
            get { return "Advanced_Plugin"; }
        }

        /// <summary>
        /// Parsed again on every read, but the text is fixed, so each call returns an equal Guid.
        /// </summary>
        public override Guid PluginGuid
        {
            get { return Guid.Parse("4a1890a0-ca52-4479-af37-ba993c9bc984"); }
        }

        /// <summary>
        /// These two names match the tab headers that OnPropertiesFormOpen adds.
        /// </summary>
        public override HashSet<string> VascoTabs()
        {
            return new HashSet<string>(new[] { "Advanced", "Material list" });
        }

        public override string StartupMessage
        {
            get { return this.startupMessage; }
        }

        /// <summary>
        /// Host events are subscribed before LoadConfig. If the licence check fails, LoadConfig
        /// calls Uninitialize, which detaches them again, and the PluginLicenseException leaves
        /// this method after StartupMessage is set. The parameter must be a
        /// VascoPluginVisioParameters, because the result of the as-cast is dereferenced right
        /// away.
        /// </summary>
        public override void Initialize(object VascoPluginParameters)
        {
            // get parameters
            var vascoPluginVisioParameters = VascoPluginParameters as VascoPluginVisioParameters;

            //Register VascoAddin directly
            VascoAddIn = vascoPluginVisioParameters.vascoAddIn;
            ribbonMenu = vascoPluginVisioParameters.pluginMenu;
            VascoAddIn.OnPropertiesFormOpen += OnPropertiesFormOpen;
            VascoAddIn.OnDocumentOpened += OnDocumentOpened;
            VascoAddIn.OnGlobalPropertiesFormOpen += OnGlobalPropertiesFormOpen;
            // This is a static event, so the subscription is held by the type rather than by the
            // add-in instance; Uninitialize must remove it, or the handler keeps this plugin
            // reachable.
            VascoDocument.VascoModeChanged += VascoDocument_VascoModeChanged;

            //Load config file
            try
            {
                this.LoadConfig();
            }
            catch (PluginLicenseException ex)
            {
                // Only the licence failure becomes a user-facing startup message. The bare throw
                // keeps the original stack trace, so initialisation stops here and none of the
                // setup below runs.
                this.startupMessage = "Plugin not included in current license.";
                LOG.Debug("License Exception " + Name, ex);
                throw;
            }



            // Handles a page that is already open when the plugin starts; if no page is active,
            // OnDocumentOpened performs the same field setup later.
            if (this.VascoAddIn.ActivePageController != null)
            {
                // Loads the plugin's stencil file from the Visio\Config folder under the plugin
                // path, registered under Namespace; AddKPIToActivePage loads it again.
                RalraRa.Utilities.StencilDocuments.LoadStencil(Path.Combine(RalraRa.Config.Configuration.PluginPath, "AdvancedVascoPlugin", "Visio", "Config", "AdvancedKPIStencil.vss"), this.Namespace, true);
                AddFieldsToCurrentPage(this.VascoAddIn.ActivePageController);
                AddKPIToActivePage();
            }

            // Registered after the existing page models were handled, so models created from now
            // on get a material list through OnModelBaseCreated.
            ModelBase.ModelBaseCreated += OnModelBaseCreated;

            // The host's plugin menu is made visible only after the licence check and the page
            // setup have passed.
            ribbonMenu.Visible = true;

            // A new submenu is built through the host's ribbon factory and placed inside the host
            // plugin menu; the import button is then added to it.
            ribCtrl = vascoPluginVisioParameters.factory.GetRibbonFactory().CreateRibbonMenu();
            ribCtrl.Label = "Advanced Plugin";
            ribCtrl.Name = "advancedPlugin";

            ribbonMenu.Items.Add(ribCtrl);

            //Material list import
            importMaterial = vascoPluginVisioParameters.factory.GetRibbonFactory().CreateRibbonButton();
            importMaterial.Label = "Import Material List";
            importMaterial.Name = "importMaterialList";
            // Binds to the event-handler overload of ImportMaterialList, which shows a file dialog
            // and passes the chosen file on.
            importMaterial.Click += ImportMaterialList;

            ribCtrl.Items.Add(importMaterial);


            // Reached only when the licence check passed, since a failure rethrows above.
            this.IsEnabled = true;
        }


        /// <summary>
        /// Removes registered events
        /// Removes values from active page, datalines and info boxes
        /// </summary>
        public override void Uninitialize()
        {
            LOG.Debug("Unregistering events...");

            // Detaches exactly the handlers that Initialize attached. Because the menu removals
            // below use null-conditional access, this method also completes when LoadConfig calls
            // it during Initialize, before any ribbon item exists.
            VascoAddIn.OnPropertiesFormOpen -= OnPropertiesFormOpen;
            VascoAddIn.OnDocumentOpened -= OnDocumentOpened;
            VascoAddIn.OnGlobalPropertiesFormOpen -= OnGlobalPropertiesFormOpen;
            VascoDocument.VascoModeChanged -= VascoDocument_VascoModeChanged;
            ModelBase.ModelBaseCreated -= OnModelBaseCreated;

            LOG.Debug("Removing model fields...");

            // Removes the seven KPI properties from the page model; that method returns early when
            // no page is active.
            DeleteValuesFromActivePage();

            LOG.Debug("Deleting info boxes...");

            // Does nothing when no page controller is active, because of the null-conditional
            // call.
            VascoAddIn.ActivePageController?.DeleteInfoBox(visioShapeKey);



            LOG.Debug("Unregistering data lines...");

            var dataLineManager = DataLineManager.Instance;
            // Fresh TransportationLine, SpaceLine, CostLine and EnergyLine instances for the
            // active page and this namespace are handed to the manager for removal. These are the
            // same four kinds that AddFieldsToCurrentPage registers. The whole block is skipped
            // when no page is active.
            if (Globals.Application.ActivePage != null)
            {
                TransportationLine transportationLine = new TransportationLine(Globals.Application.ActivePage, this.Namespace);
                dataLineManager.RemoveDataLineFromManager(transportationLine);

                SpaceLine spaceLine = new SpaceLine(Globals.Application.ActivePage, this.Namespace);
                dataLineManager.RemoveDataLineFromManager(spaceLine);

                CostLine costLine = new CostLine(Globals.Application.ActivePage, this.Namespace);
                dataLineManager.RemoveDataLineFromManager(costLine);

                EnergyLine energyLine = new EnergyLine(Globals.Application.ActivePage, this.Namespace);
                dataLineManager.RemoveDataLineFromManager(energyLine);

            }

            LOG.Debug("Removing plugin menus...");

            ribCtrl?.Items.Remove(importMaterial);
            if (importMaterial != null)
            {
                importMaterial.Click -= ImportMaterialList;
                importMaterial = null;
            }
            ribbonMenu?.Items.Remove(ribCtrl);
            ribCtrl = null;
            // Cleared only after DeleteValuesFromActivePage and DeleteInfoBox above have used it;
            // after this, GetData on this instance dereferences null until Initialize runs again.
            VascoAddIn = null;
            this.IsEnabled = false;
        }

        /// <summary>
        /// Loads the config from the plugin licence file and associates plugin licence file with the Namespace
        /// </summary>
        private void LoadConfig()
        {
            //Load the configuration for the Advanced Vasco Plugin
            if (!configLoaded)
            {
                // Looks up, in the host licence XML, the Plugin element whose Namespace child
                // equals this plugin's Namespace. A missing licence yields null through the
                // null-conditional call and is treated as invalid.
                XmlElement quickSwitchLicence = (XmlElement)VascoAddIn.Licence?.SelectSingleNode("/Licencse/Plugins/Plugin[Namespace=\"" + this.Namespace + "\"]");
                // The second test re-reads the text of the first Namespace element and requires an
                // exact match.
                if (quickSwitchLicence == null || quickSwitchLicence.GetElementsByTagName("Namespace")[0].InnerText != this.Namespace)
                {
                    LOG.Info("Invalid plugin license " + Namespace);
                    // configLoaded stays false on this path, so a later call repeats the whole
                    // check.
                    this.Uninitialize();
                    throw new PluginLicenseException("Invalid plugin license " + Namespace);
                }

                // Both the Config and the Hash elements are required. If one is missing, the
                // indexer returns no node and InnerText throws; that exception is not a
                // PluginLicenseException, so it bypasses the StartupMessage handling in
                // Initialize.
                string config = quickSwitchLicence.GetElementsByTagName("Config")[0].InnerText;
                string dllhash = quickSwitchLicence.GetElementsByTagName("Hash")[0].InnerText;

                //callthe License Validation Method
                RalraRa.Config.Configuration.Instance.Read(Path.Combine(RalraRa.Config.Configuration.PluginPath,  "AdvancedVascoPlugin", config), dllhash, Namespace, false);
                // Runs after the configuration file under the plugin's AdvancedVascoPlugin folder
                // has been read for this namespace; configLoaded is set only once both steps
                // succeed.
                ModelBase.recompileNameSpace(Namespace);

                configLoaded = true;
            }
        }

        /// <summary>
        /// Eventhandler
        /// Checks mode of the document for VascoMode. If in simulation mode, the calculations will enable. If in Edit mode, calculations are being disabled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VascoDocument_VascoModeChanged(object sender, EventArgs e)
        {

            // Senders that are not a VascoDocument are ignored. CalculationMode wires up and
            // displays the KPIs; every other mode clears the calculations on the page model's
            // plugin properties.
            var vascoDoc = sender as VascoDocument;
            if (vascoDoc != null)
            {

                if (vascoDoc.Mode == VascoDocument.ModeType.CalculationMode)
                {
                    OnCalculationsEnabled(vascoDoc.PageController.Model);
                }
                else
                {
                    OnCalculationsDisabled(vascoDoc.PageController.Model);
                }
            }
        }

        /// <summary>
        /// Adds fields to the current active page controller
        /// </summary>
        /// <param name="activePageController"></param>
        private void AddFieldsToCurrentPage(PageController activePageController)
        {
            // Field definitions are looked up per model type and Namespace; Initialize reaches
            // this method only after LoadConfig has succeeded.
            ModelConfig config = ModelBase.GetConfig(typeof(CostsModel), Namespace);
            var targetProperties = activePageController.Model.GetPropertiesByNamespace(Namespace);
            foreach (var fieldDefinition in config.Fields)
            {
                // Costs fields go onto CostsModel.Value and global fields onto GlobalProperties.
                // Each group is followed by SetupLocalCalculations, so the setup runs once the new
                // fields exist.
                activePageController.Model.CostsModel.Value.AddNewPropertyModelToModel(Namespace, fieldDefinition.Value);
            }

            activePageController.Model.CostsModel.SetupLocalCalculations();

            ModelConfig configGlobal = ModelBase.GetConfig(typeof(GlobalProperties), Namespace);
            var targetPropertiesGlobal = activePageController.Model.GetPropertiesByNamespace(Namespace);
            foreach (var fieldDefinition in configGlobal.Fields)
            {
                activePageController.Model.GlobalProperties.AddNewPropertyModelToModel(Namespace, fieldDefinition.Value);
            }

            activePageController.Model.GlobalProperties.SetupLocalCalculations();

            //Add fields to all models that are present at the active page
            foreach (ModelBase modelbase in activePageController.Model.AllModels)
            {
                //If type is Process Model (or derivative), a material list has to be asked for and injected if not present
                InjectMaterialList(modelbase);
                // For each model the order is: material list first (process models only), then the
                // configured fields for its concrete type, then its local calculations.
                AddFieldToModel(modelbase);
                modelbase.SetupLocalCalculations();
            }

            //Register special visio shape data lines
            DataLineManager dataLines = DataLineManager.Instance;

            // Four data lines are registered for the application's active page under this
            // namespace, on every call, including each document open; Uninitialize removes the
            // same four kinds.
            var transportDataline = new TransportationLine(Globals.Application.ActivePage, Namespace);
            dataLines.AddDataLineToManager(transportDataline);

            var spaceDataline = new SpaceLine(Globals.Application.ActivePage, Namespace);
            dataLines.AddDataLineToManager(spaceDataline);

            var costlines = new CostLine(Globals.Application.ActivePage, Namespace);
            dataLines.AddDataLineToManager(costlines);

            var energyDataline = new EnergyLine(Globals.Application.ActivePage, Namespace);
            dataLines.AddDataLineToManager(energyDataline);

        }

        /// <summary>
        /// Adds the plugins related fields to the specified model
        /// </summary>
        /// <param name="modelbase"></param>
        private void AddFieldToModel(ModelBase modelbase)
        {
            // Uses the model's runtime type, so a derived model gets the fields configured for
            // that derived type.
            foreach (var fieldDefinition in ModelBase.GetConfig(modelbase.GetType(), Namespace).Fields)
            {
                modelbase.AddNewPropertyModelToModel(Namespace, fieldDefinition.Value);
            }

        }

        internal void OnModelBaseCreated(object sender, OnModelBaseCreatedArgs args)
        {
            // Models of other types, and a null sender, pass through unchanged, because the
            // as-cast inside InjectMaterialList yields null for them.
            InjectMaterialList(sender as ModelBase);
        }

        /// <summary>
        /// If the model contains a property Model with the name "MaterialList", save as the material list is present, else creates a material list with the default properties
        /// </summary>
        /// <param name="model"></param>
        private void InjectMaterialList(ModelBase model)
        {
            ProcessModel processModel = model as ProcessModel;
            if (processModel != null)
            {
                // The namespace properties are used both as a dynamic object and as
                // IDictionary<string, object>, so the returned object must support both, or the
                // cast below throws.
                dynamic props = processModel.GetPropertiesByNamespace(Namespace);

                // An empty list is created only when none exists, so calling this again for the
                // same model keeps the items already present.
                if (!((IDictionary<string, object>)props).ContainsKey("MaterialList"))
                {
                    props.MaterialList = new PropertyModel<List<MaterialListItem>>();
                    props.MaterialList.Name = "MaterialList";
                    props.MaterialList.Value = new List<MaterialListItem>();
                }

                // Each existing item has its five field definitions replaced by those of a newly
                // constructed MaterialListItem, so items created elsewhere end up with the same
                // definitions as new ones. A freshly created empty list makes this loop do
                // nothing.
                foreach (var materialListItem in ((props.MaterialList) as PropertyModel<List<MaterialListItem>>).Value)
                {
                    var defaultMaterialList = new MaterialListItem();

                    materialListItem.MaterialId.FieldDefinition = defaultMaterialList.MaterialId.FieldDefinition;
                    materialListItem.MaterialLabel.FieldDefinition = defaultMaterialList.MaterialLabel.FieldDefinition;
                    materialListItem.Prize.FieldDefinition = defaultMaterialList.Prize.FieldDefinition;
                    materialListItem.Count.FieldDefinition = defaultMaterialList.Count.FieldDefinition;
                    materialListItem.TakeRate.FieldDefinition = defaultMaterialList.TakeRate.FieldDefinition;
                }
            }
        }

        /// <summary>
        /// Eventhandler for when a document has finished opening
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        internal void OnDocumentOpened(object sender, OnDocumentOpenedArgs args)
        {
            // The exception filter decides the outcome. An unhandled CalculationException shows a
            // message and still falls through to AddKPIToActivePage. A CalculationException
            // already marked Handled, or any other exception, is logged and ends the handler
            // without adding the KPIs.
            try
            {
                this.AddFieldsToCurrentPage(VascoAddIn.ActivePageController);
            }
            catch (CalculationException e) when (!e.Handled)
            {
                System.Windows.Forms.MessageBox.Show("Calculation failed!", Name);
            }
            catch (Exception ex)
            {
                LOG.Info(ex.ToString());
                return;
            }
            AddKPIToActivePage();

        }

        /// <summary>
        /// Eventhandler
        /// Adds the plugin tab to the properties form if the current model type is either Process-, InternalFlow-, Buffer- or ExternalFlowModel
        /// </summary>
        /// <param name="vascoAddIn"></param>
        /// <param name="args"></param>
        internal void OnPropertiesFormOpen(object vascoAddIn, PropertiesFormOpenArgs args)
        {
            var vvm = PropertiesFormHelper.ViewModel;

            // This is an exact type comparison, so a subclass of these four model types does not
            // match and gets no plugin tabs.
            if (vvm.Model.GetType() == typeof(ProcessModel) || vvm.Model.GetType() == typeof(InternalFlowModel) || vvm.Model.GetType() == typeof(BufferModel) || vvm.Model.GetType() == typeof(ExternalFlowModel))
            {
                PropertiesFormHelper.ViewModel.RebindModel(Namespace);
                PropertyGridControl pgctl = new PropertyGridControl(vvm, Namespace, true, true);

                PropertiesFormHelper.AddTabItem("Advanced", pgctl);

                if (vvm.Model.GetType() == typeof(ProcessModel))
                {
                    // Expects a MaterialList property, which InjectMaterialList adds during page
                    // setup and whenever a model is created after Initialize.
                    dynamic props = (PropertiesFormHelper.ViewModel.Model as ProcessModel).GetPropertiesByNamespace(Namespace);
                    MaterialListGrid materialListGrid = new MaterialListGrid(props.MaterialList);

                    PropertiesFormHelper.AddTabItem("Material list", materialListGrid);
                }
            }
        }

        /// <summary>
        /// Adds the global costs tab to the active page controller
        /// </summary>
        /// <param name="ribbon"></param>
        /// <param name="args"></param>
        internal void OnGlobalPropertiesFormOpen(object ribbon, OnGlobalPropertiesFormOpenArgs args)
        {
            // Shows the costs model's plugin fields in an extra tab of the global properties form.
            // The tab header is a horizontal panel holding a 25-unit-wide image and the text
            // Costs.
            var cvm = new ViewModelBase(VascoAddIn.ActivePageController.Model.CostsModel.Value);
            cvm.RebindModel(Namespace);

            PropertyGridControl pgc = new PropertyGridControl(cvm, Namespace, true, true);

            var customLabel = new StackPanel();
            customLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            customLabel.Margin = new System.Windows.Thickness(5);

            var image = new System.Windows.Controls.Image();
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The pack URI resolves an image embedded as a resource of this plugin assembly.
            bitmap.UriSource = new Uri(@"pack://application:,,,/AdvancedVascoPlugin;component/Images/Euro-100.png");
            bitmap.EndInit();
            image.Source = bitmap;
            image.Width = 25;
            customLabel.Children.Add(image);
            customLabel.Children.Add(new System.Windows.Controls.Label() { Content = "Costs" });

            // The form passed in the event args owns the new tab.
            args.generalPropertiesForm.AddNewTab(customLabel, pgc);
        }

        private void ImportMaterialList(object sender, RibbonControlEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.InitialDirectory = "c:\\";
            // Only Excel file extensions are offered in the dialog.
            openFileDialog.Filter = "Excel Files|*.xls;*.xlsx;*.xlsm";
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;

            DialogResult result = openFileDialog.ShowDialog();

            // OpenFile is passed as a delegate, so only the overload opens the stream. On cancel
            // null is passed, and the overload then reads no rows.
            ImportMaterialList(result == DialogResult.OK ? openFileDialog.OpenFile : (Func<Stream>)null);
        }

        /// <summary>
        /// Reads the workbook that openFile opens, if any, into the material lists of the page's
        /// processes.
        /// </summary>
        private void ImportMaterialList(Func<Stream> openFile)
        {
            // Rows are first read into materialList and then merged into the process shapes of the
            // active page. The merge runs even when reading failed or was skipped; with no rows it
            // changes nothing.
            Stream fileStream = null;
            List<MaterialListImportItem> materialList = new List<MaterialListImportItem>();


            if (openFile != null)
            {
                try
                {
                    // A null stream from openFile is treated like no file at all.
                    if ((fileStream = openFile()) != null)
                    {
                        // The stream is disposed once the package is done with it, even when
                        // parsing throws.
                        using (fileStream)
                        {
                            using (EpPlus.ExcelPackage package = new EpPlus.ExcelPackage(fileStream))
                            {
                                EpPlus.ExcelWorksheet worksheet = package.Workbook.Worksheets[1];
                                // Row 1 is skipped as a header, and data runs from row 2 through
                                // the last used row. The columns are: 1 process number, 2 material
                                // ID, 3 label, 4 count, 5 prize, 6 take rate in percent.
                                int firstRow = 2;
                                int rowCount = worksheet.Dimension.End.Row;

                                for (int row = firstRow; row <= rowCount; row++)
                                {
                                    // Cells are read through Text, their displayed form, and the
                                    // three numbers are parsed with double.Parse in the current
                                    // culture's format. The take rate is divided by 100, so a cell
                                    // showing 25 becomes 0.25.
                                    materialList.Add(
                                        new MaterialListImportItem
                                        {
                                            ProcessNumber = worksheet.Cells[row, 1].Text,
                                            MaterialId = worksheet.Cells[row, 2].Text,
                                            MaterialLabel = worksheet.Cells[row, 3].Text,
                                            Count = double.Parse(worksheet.Cells[row, 4].Text),
                                            Prize = double.Parse(worksheet.Cells[row, 5].Text),
                                            TakeRate = double.Parse(worksheet.Cells[row, 6].Text) / 100
                                        });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any read or parse failure stops reading at that row. Rows added before the
                    // failing one stay in materialList and are still merged below.
                    System.Windows.Forms.MessageBox.Show("Error: Failure during import of the material List. Original error: " + ex.Message);
                }

            }

            // ProcessesEx is iterated dynamically as groups of shapes. Each shape's process number
            // is read from the "Vasco" namespace, not from this plugin's namespace.
            foreach (dynamic processGroup in VascoAddIn.ActivePageController.ProcessesEx)
            {
                foreach (ZenmerexShape shape in processGroup)
                {
                    var props = shape.Model.GetPropertiesByNamespace("Vasco");
                    var processNumber = props.ProcessNumber as PropertyModel<string>;
                    // Matching uses exact string equality between the process number and the first
                    // column.
                    IEnumerable<MaterialListImportItem> processMaterialListItems = materialList.Where(x => x.ProcessNumber == processNumber.Value);

                    foreach (MaterialListImportItem materialListItem in processMaterialListItems)
                    {
                        dynamic targetProps = shape.Model.GetPropertiesByNamespace(Namespace);
                        PropertyModel<List<MaterialListItem>> targetVascoProcessMaterialList = targetProps.MaterialList as PropertyModel<List<MaterialListItem>>;

                        // SingleOrDefault requires at most one existing item per material ID in
                        // the target list, or it throws. When the ID exists, its label, take rate,
                        // count and prize are overwritten; otherwise a new item is appended. With
                        // two import rows for the same process and ID, the first appends and the
                        // second overwrites it, so the last row wins.
                        if (targetVascoProcessMaterialList.Value.SingleOrDefault(x => x.MaterialId.Value == materialListItem.MaterialId) != null)
                        {
                            MaterialListItem existingMaterialListItem = targetVascoProcessMaterialList.Value.SingleOrDefault(x => x.MaterialId.Value == materialListItem.MaterialId);
                            existingMaterialListItem.MaterialLabel.Value = materialListItem.MaterialLabel;
                            existingMaterialListItem.TakeRate.Value = materialListItem.TakeRate;
                            existingMaterialListItem.Count.Value = materialListItem.Count;
                            existingMaterialListItem.Prize.Value = materialListItem.Prize;
                        }
                        else
                        {
                            var newMaterialListItem = new MaterialListItem();
                            newMaterialListItem.MaterialId.Value = materialListItem.MaterialId;
                            newMaterialListItem.MaterialLabel.Value = materialListItem.MaterialLabel;
                            newMaterialListItem.TakeRate.Value = materialListItem.TakeRate;
                            newMaterialListItem.Count.Value = materialListItem.Count;
                            newMaterialListItem.Prize.Value = materialListItem.Prize;

                            targetVascoProcessMaterialList.Value.Add(newMaterialListItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds fields to the info box shape in the visio shape
        /// </summary>
        private void AddKPIToActivePage()
        {
            if (VascoAddIn.ActivePageController == null)
                return;

            // The info box is looked up by visioShapeKey and created only when missing, so
            // repeated calls reuse one box. The stencil is loaded on every call, before a missing
            // box is added.
            var vascoKPIInfoBox = VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);
            RalraRa.Utilities.StencilDocuments.LoadStencil(Path.Combine(RalraRa.Config.Configuration.PluginPath, "AdvancedVascoPlugin", "Visio", "Config", "AdvancedKPIStencil.vss"), this.Namespace, true);

            if (vascoKPIInfoBox == null)
                vascoKPIInfoBox = VascoAddIn.ActivePageController.AddInfoBox(Namespace, visioShapeKey, "AdvancedKPI");

            vascoKPIInfoBox.MarkActive();

            // Seven KPI properties are added to the page model under Namespace, each only if its
            // name is absent, so values already present survive repeated calls. The names must
            // match those read by OnCalculationsEnabled and GetData, and they double as info box
            // label names in SetKPIEntryText.
            IDictionary<string, object> targetProperties = VascoAddIn.ActivePageController.Model.GetPropertiesByNamespace(Namespace);

            //Add Costs
            PropertyModel<double> costs = new PropertyModel<double>();
            costs.Name = "costs";

            if (!targetProperties.ContainsKey(costs.Name))
                targetProperties.Add(costs.Name, costs);

            //Add Buffer Costs
            PropertyModel<double> bufferCosts = new PropertyModel<double>();
            bufferCosts.Name = "bufferCosts";

            if (!targetProperties.ContainsKey(bufferCosts.Name))
                targetProperties.Add(bufferCosts.Name, bufferCosts);

            //Add transport distance
            PropertyModel<double> transportDistance = new PropertyModel<double>();
            transportDistance.Name = "transportDistance";

            if (!targetProperties.ContainsKey(transportDistance.Name))
                targetProperties.Add(transportDistance.Name, transportDistance);

            //Add transport time
            PropertyModel<ZenmerexTimeSpan> transportTime = new PropertyModel<ZenmerexTimeSpan>();
            transportTime.Name = "transportTime";

            if (!targetProperties.ContainsKey(transportTime.Name))
                targetProperties.Add(transportTime.Name, transportTime);

            //Add space ratio
            PropertyModel<double> spaceRatio = new PropertyModel<double>();
            spaceRatio.Name = "spaceRatio";

            if (!targetProperties.ContainsKey(spaceRatio.Name))
                targetProperties.Add(spaceRatio.Name, spaceRatio);

            //Add space production
            PropertyModel<double> spaceProduction = new PropertyModel<double>();
            spaceProduction.Name = "spaceProduction";

            if (!targetProperties.ContainsKey(spaceProduction.Name))
                targetProperties.Add(spaceProduction.Name, spaceProduction);

            //Add space logistics
            PropertyModel<double> spaceLogistics = new PropertyModel<double>();
            spaceLogistics.Name = "spaceLogistics";

            if (!targetProperties.ContainsKey(spaceLogistics.Name))
                targetProperties.Add(spaceLogistics.Name, spaceLogistics);
        }

        /// <summary>
        /// Deletes values that are present on the active page controller
        /// </summary>
        private void DeleteValuesFromActivePage()
        {
            if (VascoAddIn.ActivePageController == null)
                return;
            // Removes the same seven names that AddKPIToActivePage adds; the PropertyModel objects
            // built here only carry those names.
            IDictionary<string, object> properties = VascoAddIn.ActivePageController.Model.GetPropertiesByNamespace(Namespace);

            //Remove Costs
            PropertyModel<double> costs = new PropertyModel<double>();
            costs.Name = "costs";

            if (properties.ContainsKey(costs.Name))
                properties.Remove(costs.Name);

            //Remove Buffer Costs
            PropertyModel<double> bufferCosts = new PropertyModel<double>();
            bufferCosts.Name = "bufferCosts";

            if (properties.ContainsKey(bufferCosts.Name))
                properties.Remove(bufferCosts.Name);

            //Remove transport distance
            PropertyModel<double> transportDistance = new PropertyModel<double>();
            transportDistance.Name = "transportDistance";

            if (properties.ContainsKey(transportDistance.Name))
                properties.Remove(transportDistance.Name);

            //Remove transport time
            PropertyModel<ZenmerexTimeSpan> transportTime = new PropertyModel<ZenmerexTimeSpan>();
            transportTime.Name = "transportTime";

            if (properties.ContainsKey(transportTime.Name))
                properties.Remove(transportTime.Name);

            //Remove space ratio
            PropertyModel<double> spaceRatio = new PropertyModel<double>();
            spaceRatio.Name = "spaceRatio";

            if (properties.ContainsKey(spaceRatio.Name))
                properties.Remove(spaceRatio.Name);

            //Remove space production
            PropertyModel<double> spaceProduction = new PropertyModel<double>();
            spaceProduction.Name = "spaceProduction";

            if (properties.ContainsKey(spaceProduction.Name))
                properties.Remove(spaceProduction.Name);

            //Remove space logistics
            PropertyModel<double> spaceLogistics = new PropertyModel<double>();
            spaceLogistics.Name = "spaceLogistics";

            if (properties.ContainsKey(spaceLogistics.Name))
                properties.Remove(spaceLogistics.Name);
        }

        /// <summary>
        /// Writes text to the info box shape depending on the type of the property model
        /// </summary>
        /// <param name="propertyModel"></param>
        private void SetKPIEntryText(PropertyModel propertyModel)
        {
            // Does nothing when the page has no info box.
            var vascoKPIInfoBox = VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);

            if (vascoKPIInfoBox != null)
            {
                string shapeInfo = "";
                // The name is read by reflection from the runtime type and used as the name of the
                // info box label to write.
                string propertyName = propertyModel.GetType().GetProperty("Name").GetValue(propertyModel).ToString();

                // The exact runtime type decides how the value is formatted.
                if (propertyModel.GetType() == typeof(PropertyModel<ZenmerexTimeSpan>))
                {
                    PropertyModel<ZenmerexTimeSpan> timeSpanModel = propertyModel as PropertyModel<ZenmerexTimeSpan>;
                    string unit = "";
                    // Time spans are written as a human-readable string. The unit it reports goes,
                    // in square brackets, into a second label named after the property plus Unit,
                    // for example transportTime and transportTimeUnit.
                    shapeInfo = timeSpanModel.Value.ToHumanString(out unit);
                    vascoKPIInfoBox.SetValueOnShapeLabel(propertyName, shapeInfo);
                    vascoKPIInfoBox.SetValueOnShapeLabel(propertyName + "Unit", "[" + unit + "]");
                }
                else if (propertyModel.GetType() == typeof(PropertyModel<double>))
                {
                    PropertyModel<double> doubleModel = propertyModel as PropertyModel<double>;
                    // A custom format with literal spaces as digit grouping and two decimals:
                    // 1234567.891 becomes 1 234 567.89, with the dot replaced by the current
                    // culture's decimal separator.
                    shapeInfo = string.Format("{0:# ### ###.00}", doubleModel.Value);
                    vascoKPIInfoBox.SetValueOnShapeLabel(propertyName, shapeInfo);
                }
                else
                {
                    // Any other type falls back to its Value's ToString, read by reflection.
                    shapeInfo = propertyModel.GetType().GetProperty("Value").GetValue(propertyModel).ToString();

                    if (shapeInfo == "NaN")
                    {
                        shapeInfo = "NaN";
                    }

                    vascoKPIInfoBox.SetValueOnShapeLabel(propertyName, shapeInfo);
                }
            }
        }

        #region Calculation methods

        /// <summary>
        /// Eventhandler
        /// Sets up the calculations at enable
        /// </summary>
        /// <param name="model"></param>
        private void OnCalculationsEnabled(VascoModel model)
        {
            // Runs only when the info box exists. It relies on the seven KPI properties that
            // AddKPIToActivePage puts on the page model, read here through dynamic member access.
            if (VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey) != null)
            {
                var targetProperties = model.GetPropertiesByNamespace(Namespace);

                //CalcAddKPIOnPage
                var costs = targetProperties.costs as PropertyModel<double>;
                // Each Calculate method registers a calculation and a PropertyChanged handler on
                // its KPI. The texts below are written once right away, and later value changes
                // rewrite them through those handlers.
                CalculateCosts(costs);

                var bufferCosts = targetProperties.bufferCosts as PropertyModel<double>;
                CalculateBufferCosts(bufferCosts);

                var transportDistance = targetProperties.transportDistance as PropertyModel<double>;
                CalculateTransportDistance(transportDistance);

                var transportTime = targetProperties.transportTime as PropertyModel<ZenmerexTimeSpan>;
                CalculateTransportTime(transportTime);

                var spaceRatio = targetProperties.spaceRatio as PropertyModel<double>;
                CalculateSpaceRatio(spaceRatio);

                var spaceProduction = targetProperties.spaceProduction as PropertyModel<double>;
                CalculateSpaceProduction(spaceProduction);

                var spaceLogistics = targetProperties.spaceLogistics as PropertyModel<double>;
                CalculateSpaceLogistics(spaceLogistics);

                SetKPIEntryText(costs);
                SetKPIEntryText(bufferCosts);
                SetKPIEntryText(transportDistance);
                SetKPIEntryText(transportTime);
                SetKPIEntryText(spaceRatio);
                SetKPIEntryText(spaceProduction);
                SetKPIEntryText(spaceLogistics);

            }
        }

        /// <summary>
        /// Eventhandler
        /// Cleares the active calculations
        /// </summary>
        /// <param name="model"></param>
        private void OnCalculationsDisabled(VascoModel model)
        {
            var vascoKPIInfoBox = VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);
            // Every value in the namespace dictionary must be a PropertyModel, or the cast throws.
            // Each value, the seven KPIs included, has its calculation cleared.
            var targetProperties = (IDictionary<string, object>)model.GetPropertiesByNamespace(Namespace);

            foreach (var item in targetProperties.Values)
            {
                ((PropertyModel)item).ClearCalculation();
            }
        }

        /// <summary>
        /// Calculates and sets value for PropertyModel&lt;double&gt; "Space Logistics"
        /// </summary>
        /// <param name="spaceLogistics"></param>
        private void CalculateSpaceLogistics(PropertyModel<double> spaceLogistics)
        {
            // The dependency list is built once, from the buffers present at the time of the call;
            // a buffer added later is not included until calculations are enabled again.
            List<PropertyModel<double>> totalSpaceBuffer = new List<PropertyModel<double>>();

            foreach (var buffer in VascoAddIn.ActivePageController.VSM.Buffers)
            {
                var vascoProperties = buffer.GetPropertiesByNamespace(Namespace);
                PropertyModel<double> spaceUsageBuffer = vascoProperties.TotalFloorSpaceOfBuffer as PropertyModel<double>;
                totalSpaceBuffer.Add(spaceUsageBuffer);
            }

            // This handler rewrites the KPI's info box label whenever the value changes.
            spaceLogistics.PropertyChanged += (o, e) => { this.SetKPIEntryText(o as PropertyModel); };
            spaceLogistics.SetGraphCalculation(
                () =>
                {
                    // Sum of every buffer's TotalFloorSpaceOfBuffer; it is 0 when the page has no
                    // buffers.
                    double sum = totalSpaceBuffer.Select(x => x.Value).Sum();
                    spaceLogistics.CalcSetValue(sum);
                },
                totalSpaceBuffer);
        }

        /// <summary>
        /// Calculates and sets value for PropertyModel&lt;double&gt; "Space Production"
        /// </summary>
        /// <param name="spaceProduction"></param>
        private void CalculateSpaceProduction(PropertyModel<double> spaceProduction)
        {
            // Same pattern as CalculateSpaceLogistics, but over the processes and their
            // SpaceUsage, collected once when the call is made.
            List<PropertyModel<double>> totalSpaceProcess = new List<PropertyModel<double>>();

            foreach (var prc in VascoAddIn.ActivePageController.VSM.Processes)
            {
                var vascoProperties = prc.GetPropertiesByNamespace(Namespace);
                PropertyModel<double> spaceUsageProcess = vascoProperties.SpaceUsage as PropertyModel<double>;
                totalSpaceProcess.Add(spaceUsageProcess);
            }

            spaceProduction.PropertyChanged += (o, e) => { this.SetKPIEntryText(o as PropertyModel); };
            spaceProduction.SetGraphCalculation(
                () =>
                {
                    double sum = totalSpaceProcess.Select(x => x.Value).Sum();
                    spaceProduction.CalcSetValue(sum);
                },
                totalSpaceProcess);
        }

        /// <summary>
        /// Calculates and sets value for PropertyModel&lt;double&gt; "Space Ratio"
        /// </summary>
        /// <param name="spaceRatio"></param>
        private void CalculateSpaceRatio(PropertyModel<double> spaceRatio)
        {
            List<PropertyModel<double>> totalSpaceProcess = new List<PropertyModel<double>>();

            foreach (var prc in VascoAddIn.ActivePageController.VSM.Processes)
            {
                var vascoProperties = prc.GetPropertiesByNamespace(Namespace);
                PropertyModel<double> spaceUsageProcess = vascoProperties.SpaceUsage as PropertyModel<double>;
                totalSpaceProcess.Add(spaceUsageProcess);
            }

            List<PropertyModel<double>> totalSpaceBuffer = new List<PropertyModel<double>>();

            foreach (var buffer in VascoAddIn.ActivePageController.VSM.Buffers)
            {
                var vascoProperties = buffer.GetPropertiesByNamespace(Namespace);
                PropertyModel<double> spaceUsageBuffer = vascoProperties.TotalFloorSpaceOfBuffer as PropertyModel<double>;
                totalSpaceBuffer.Add(spaceUsageBuffer);
            }

            spaceRatio.PropertyChanged += (o, e) => { this.SetKPIEntryText(o as PropertyModel); };
            // The ratio depends on both lists, so the buffer and process models are passed
            // together as dependencies.
            var dependencyPropertyModels = totalSpaceBuffer.Concat(totalSpaceProcess).ToList();
            spaceRatio.SetGraphCalculation(
                () =>
                {
                    double sumUsageProcess = totalSpaceProcess.Select(x => x.Value).Sum();
                    double sumUsageTotal = totalSpaceBuffer.Select(x => x.Value).Sum() + sumUsageProcess;

                    // Percent of the total floor space used by processes, rounded to two places.
                    // Processes at 60 and buffers at 40 give 100 * 60 / 100 = 60. With no space at
                    // all, 0 / 0 gives NaN.
                    spaceRatio.CalcSetValue(Math.Round(100.0 * (sumUsageProcess / sumUsageTotal),2));
                },
                dependencyPropertyModels);
        }

        /// <summary>
        /// Calculates and sets value for PropertyModel&lt;ZenmerexTimeSpan&gt; "Transport Time"
        /// </summary>
        /// <param name="transportTime"></param>
        private void CalculateTransportTime(PropertyModel<ZenmerexTimeSpan> transportTime)
        {
            // Operator and equipment times are added in the same loop, so index i in both lists
            // refers to the same internal flow.
            List<PropertyModel<ZenmerexTimeSpan>> totalFlowsOperator = new List<PropertyModel<ZenmerexTimeSpan>>();
            List<PropertyModel<ZenmerexTimeSpan>> totalFlowsEquipment = new List<PropertyModel<ZenmerexTimeSpan>>();

            foreach (var flow in VascoAddIn.ActivePageController.VSM.InternalFlows)
            {
                var vascoProperties = flow.GetPropertiesByNamespace(Namespace);
                PropertyModel<ZenmerexTimeSpan> operatorTransportTime = vascoProperties.OperatorTransportTime as PropertyModel<ZenmerexTimeSpan>;
                totalFlowsOperator.Add(operatorTransportTime);

                PropertyModel<ZenmerexTimeSpan> equipmentTransportTime = vascoProperties.EquipmentTransportTime as PropertyModel<ZenmerexTimeSpan>;
                totalFlowsEquipment.Add(equipmentTransportTime);
            }

            transportTime.PropertyChanged += (o, e) =>
            {
                this.SetKPIEntryText(o as PropertyModel);
            };

            transportTime.SetGraphCalculation(
                    () =>
                    {
                        double transTime = 0;
                        for (int i = 0; i < totalFlowsOperator.Count; i++)
                        {
                            // For each flow only the larger of the operator and equipment time
                            // counts, in seconds. Flows with 30/45 s and 20/10 s give 45 + 20 =
                            // 65.
                            transTime = transTime + Math.Max(totalFlowsOperator[i].Value.Seconds, totalFlowsEquipment[i].Value.Seconds);
                        }

                        // The total in seconds becomes a ZenmerexTimeSpan through its explicit
                        // conversion from double.
                        transportTime.CalcSetValue((ZenmerexTimeSpan)transTime);
                    }
                , totalFlowsOperator.Concat(totalFlowsEquipment));
        }

        /// <summary>
        /// Calculates and sets value for PropertyModel&lt;double&gt; "Transport Distance"
        /// </summary>
        /// <param name="transportDistance"></param>
        private void CalculateTransportDistance(PropertyModel<double> transportDistance)
        {
            // Both the equipment and the operator distance of every internal flow count. Flows
            // with 12 and 8, and with 5 and 0, give 25.
            List<PropertyModel<double>> totalFlows = new List<PropertyModel<double>>();

            foreach (var flow in VascoAddIn.ActivePageController.VSM.InternalFlows)
            {
                var vascoProperties = flow.GetPropertiesByNamespace(Namespace);
                PropertyModel<double> equipmentTransportDistance = vascoProperties.EquipmentTransportDistance as PropertyModel<double>;
                totalFlows.Add(equipmentTransportDistance);

                PropertyModel<double> operatorTransportDistance = vascoProperties.OperatorTransportDistance as PropertyModel<double>;
                totalFlows.Add(operatorTransportDistance);
            }

            transportDistance.PropertyChanged += (o, e) =>
            {
                this.SetKPIEntryText(o as PropertyModel);
            };

            transportDistance.SetGraphCalculation(
                    () =>
                    {
                        double distance = totalFlows.Select(x => x.Value).Sum();
                        transportDistance.CalcSetValue(distance);
                    }
                , totalFlows);
        }

        /// <summary>
        /// Calculates value for PropertyModel&lt;double&gt; "Buffer Costs"
        /// </summary>
        /// <param name="bufferCosts"></param>
        private void CalculateBufferCosts(PropertyModel<double> bufferCosts)
        {
            // totalCost and costInStock receive the same models. The calculation sums totalCost,
            // and costInStock serves as the dependency list.
            List<PropertyModel<double>> totalCost = new List<PropertyModel<double>>();
            List<PropertyModel<double>> costInStock = new List<PropertyModel<double>>();

            foreach (var bufferModel in VascoAddIn.ActivePageController.VSM.Buffers)
            {
                var vascoProperties = bufferModel.GetPropertiesByNamespace(Namespace);

                PropertyModel<double> localBufferCostsInStock = vascoProperties.LocalBufferCostsInStock as PropertyModel<double>;
                totalCost.Add(localBufferCostsInStock);
                costInStock.Add(localBufferCostsInStock);
            }

            bufferCosts.PropertyChanged += (o, e) =>
            {
                this.SetKPIEntryText(o as PropertyModel);
            };

            bufferCosts.SetGraphCalculation(
                    () =>
                    {
                        double costs = 0;
                        for (int i = 0; i < totalCost.Count; i++)
                        {
                            costs += totalCost[i].Value;
                        }

                        // Rounded to two places: 10.004 + 4.5 gives 14.5.
                        bufferCosts.CalcSetValue(Math.Round(costs, 2));
                    }
                , costInStock);
        }

        /// <summary>
        /// Calculates value for PropertyModel&lt;double&gt; "Costs"
        /// </summary>
        /// <param name="costs"></param>
        private void CalculateCosts(PropertyModel<double> costs)
        {
            List<PropertyModel<double>> deps = new List<PropertyModel<double>>();

            // First throws when the page has no customer, so this KPI needs at least one; only the
            // first customer is used as the root.
            var root = VascoAddIn.ActivePageController.VSM.Customers.First();
            // Item1 of each tuple returned for the root is a process whose
            // CumulatedProductionProcessCosts joins the sum; the tuple's other element is not used
            // here.
            foreach (var process in VascoAddIn.ActivePageController.VSM.G.getTwoPredecessors<ProcessModel, ExternalFlowModel>(root))
            {
                dynamic processProperties = process.Item1.GetPropertiesByNamespace(Namespace);
                PropertyModel<double> processCosts = processProperties.CumulatedProductionProcessCosts as PropertyModel<double>;
                deps.Add(processCosts);
            }

            costs.PropertyChanged += (o, e) =>
            {
                this.SetKPIEntryText(o as PropertyModel);
            };

            costs.SetGraphCalculation(
                    () =>
                    {
                        double sum = deps.Select(x => x.Value).Sum();
                        // Sum of those process costs, rounded to two places.
                        costs.CalcSetValue(Math.Round(sum, 2));
                    }
                , deps);
        }
        #endregion

        public override object GetData()
        {
            dynamic data = new ExpandoObject();
            // Returns null when the page has no KPI info box; otherwise it returns a dynamic
            // object with the seven current KPI values. An active page controller is required
            // either way.
            if (VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey) == null)
            {
                return null;
            }
            var targetProperties = VascoAddIn.ActivePageController.Model.GetPropertiesByNamespace(Namespace);
            var costs = targetProperties.costs as PropertyModel<double>;
            var bufferCosts = targetProperties.bufferCosts as PropertyModel<double>;
            var transportDistance = targetProperties.transportDistance as PropertyModel<double>;
            var transportTime = targetProperties.transportTime as PropertyModel<ZenmerexTimeSpan>;
            var spaceRatio = targetProperties.spaceRatio as PropertyModel<double>;
            var spaceProduction = targetProperties.spaceProduction as PropertyModel<double>;
            var spaceLogistics = targetProperties.spaceLogistics as PropertyModel<double>;

            data.Costs = costs.Value;
            data.BufferCosts = bufferCosts.Value;
            data.TransportDistance = transportDistance.Value;
            // Transport time is exported as text: its Seconds value followed by " s", for example
            // 65 s.
            data.TransportTime = transportTime.Value.Seconds +  " s";
            data.SpaceRatio = spaceRatio.Value;
            // Dynamic member names are case-sensitive as written, so consumers must read this one
            // as spaceProduction.
            data.spaceProduction = spaceProduction.Value;
            data.SpaceLogistics = spaceLogistics.Value;

            return data;
        }

        /// <summary>
        /// Nothing is released here; events, page properties, the info box, data lines and ribbon
        /// items are removed in Uninitialize.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
