namespace VASCO
{
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools.Ribbon;

    partial class MainRibbon : RibbonBase
    {
        public Microsoft.Office.Tools.Ribbon.RibbonMenu getPluginMenu()
        {
            return this.pluginMenu;
        }

        private void MainRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            InitCommands();

            RalraRa.VascoDocument.VascoDocumentOpened += new System.EventHandler<System.EventArgs>((es, ea) =>
            {
                this.RibbonUI.ActivateTab("VascoTab");
                // Deactivate calculation at document opening
                cmdChangeCalculationMode.Execute(false);
                RalraRa.Model.DataLines.DataLineManager.Instance.getDataLines(); // getting datalines for menu
            });
        }

        public void InitCommands()
        {
            this._calculationOnImage = Properties.Resources.calculationOn;
            this._calculationOffImage = Properties.Resources.calculationOff;
            this._longFlowImage = Properties.Resources.giraffe_long;
            this._shortFlowImage = Properties.Resources.giraffe_short;

            this.button_ToggleInternalFlowLength.Checked = false;
            this.cmdInternalFlowPushPull = new RalraRa.Commands.ToggleInternalFlowPushPullCommand();
            this.cmdInternalFlowPushPull.CanExecuteChanged += delegate
            {
                this.PushPullButton.Enabled = this.cmdInternalFlowPushPull.CanExecute(null);
            };
            this.PushPullButton.Click += delegate
            {
                this.cmdInternalFlowPushPull.Execute(null);
            };

            this.cmdAddVsmObject = new RalraRa.Commands.AddVsmShape();
            this.cmdAddVsmObject.CanExecuteChanged += delegate
            {
                var canExecuteSerial =
                    this.cmdAddVsmObject.CanExecute(new RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter { Position = RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Serial });
                var canExecuteParallel =
                   this.cmdAddVsmObject.CanExecute(new RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter { Position = RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Parallel });
                this.AddSerialProcessButton.Enabled = canExecuteSerial;
                this.AddParallelProcessButton.Enabled = canExecuteParallel;
                this.AddSerialBufferMenu.Enabled = canExecuteSerial;
                this.AddParallelBufferMenu.Enabled = canExecuteParallel;
            };

            this.AddSerialProcessButton.Click += delegate
            {
                this.cmdAddVsmObject.Execute(new RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter
                {
                    Position = RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Serial,
                    ModelType = typeof(WelnoVex.Models.ProcessModel).AssemblyQualifiedName,
                    LongFlowConnection = this.button_ToggleInternalFlowLength.Checked
                });
            };

            this.AddParallelProcessButton.Click += delegate
            {
                this.cmdAddVsmObject.Execute(new RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter
                {
                    Position = RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Parallel,
                    ModelType = typeof(WelnoVex.Models.ProcessModel).AssemblyQualifiedName,
                });
            };

            this.AddSerialBufferBuffer.Click += delegate (object os, RibbonControlEventArgs oe)
            {
                AddBuffer(os, oe, "Buffer", RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Serial);
            };
            this.AddParallelBufferButton.Click += delegate (object os, RibbonControlEventArgs oe)
            {
                AddBuffer(os, oe, "Buffer", RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Parallel);
            };
            this.AddSerialInventoryButton.Click += delegate (object os, RibbonControlEventArgs oe)
            {
                AddBuffer(os, oe, "Inventory", RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Serial);
            };
            this.AddParallelInventoryButton.Click += delegate (object os, RibbonControlEventArgs oe)
            {
                AddBuffer(os, oe, "Inventory", RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Parallel);
            };
            this.AddSerialSupermarketButton.Click += delegate (object os, RibbonControlEventArgs oe)
            {
                AddBuffer(os, oe, "Supermarket", RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Serial);
            };
            this.AddParallelSupermarketButton.Click += delegate (object os, RibbonControlEventArgs oe)
            {
                AddBuffer(os, oe, "Supermarket", RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Parallel);
            };

            this.cmdAddConnection = new RalraRa.Commands.AddConnection();
            this.cmdAddConnection.CanExecuteChanged += delegate
            {
                this.AddFlowConnectionButton.Enabled = this.cmdAddConnection.CanExecute(null);
            };

            this.AddFlowConnectionButton.Click += delegate
            {
                this.cmdAddConnection?.Execute(null);
            };

            this.cmdChangeBufferStencil = new RalraRa.Commands.ChangeBufferStencil();
            this.cmdChangeBufferStencil.CanExecuteChanged += delegate
            {
                var canExecute = this.cmdChangeBufferStencil.CanExecute(null);
                this.ChangeToBufferButton.Enabled = canExecute;
                this.ChangeToInventoryButton.Enabled = canExecute;
                this.ChangeToSupermarketButton.Enabled = canExecute;

            };
            this.ChangeToBufferButton.Click += delegate
            {
                this.cmdChangeBufferStencil.Execute("Buffer");
            };
            this.ChangeToInventoryButton.Click += delegate
            {
                this.cmdChangeBufferStencil.Execute("Inventory");
            };
            this.ChangeToSupermarketButton.Click += delegate
            {
                this.cmdChangeBufferStencil.Execute("Supermarket");
            };

            this.cmdChangeCalculationMode = new RalraRa.Commands.ActivateCalculationMode();
            this.cmdChangeCalculationMode.CanExecuteChanged += delegate
            {
                var canExecute = this.cmdChangeCalculationMode.CanExecute(null);
                this.ActivateCalculatonButton.Checked = canExecute;
                this.ActivateCalculatonButton.Image =
                    this.ActivateCalculatonButton.Checked ?
                    this._calculationOnImage :
                    this._calculationOffImage;
                this.ActivateCalculatonButton.Label =
                    this.ActivateCalculatonButton.Checked ?
                    "Calculation on" :
                    "Calculation off";
            };
            this.ActivateCalculatonButton.Enabled = true;
            this.ActivateCalculatonButton.Click += this.ActivateCalculatonButton_Click;

            this.cmdPluginMenu = new RalraRa.Commands.PluginMenu();
            this.cmdPluginMenu.CanExecuteChanged += delegate
            {
                this.pluginMenu.Enabled = this.cmdPluginMenu.CanExecute(null);
            };

            this.cmdEditProperties = new RalraRa.Commands.PropertiesEdit();
            this.cmdEditProperties.CanExecuteChanged += delegate
            {
                this.EditButton.Enabled = this.cmdEditProperties.CanExecute(null);
            };
            this.EditButton.Click += delegate
            {
                this.cmdEditProperties.Execute(null);
            };

            this.cmdMultiEditProperties = new RalraRa.Commands.MultiPropertiesEdit();
            this.cmdMultiEditProperties.CanExecuteChanged += delegate
            {
                this.MultiEditButton.Enabled = this.cmdMultiEditProperties.CanExecute(null);
            };
            this.MultiEditButton.Enabled = true;
            this.MultiEditButton.Click += delegate
            {
                this.cmdMultiEditProperties.Execute(null);
            };

            this.cmdDataLineManager = new RalraRa.Commands.DataLineEdit();
            this.cmdDataLineManager.CanExecuteChanged += delegate
            {
                this.DatalinesButton.Enabled = this.cmdDataLineManager.CanExecute(null);
            };
            this.DatalinesButton.Enabled = true;
            this.DatalinesButton.Click += delegate
            {
                this.cmdDataLineManager.Execute(null);
            };

            this.cmdGlobalPropertiesFormOpen = new RalraRa.Commands.GlobalPropertiesOpen();
            this.cmdGlobalPropertiesFormOpen.CanExecuteChanged += delegate
            {
                this.generalProperties.Enabled = this.cmdGlobalPropertiesFormOpen.CanExecute(null);
            };
            this.generalProperties.Click += delegate
            {
                this.cmdGlobalPropertiesFormOpen.Execute(null);
            };

            this.cmdNewVascoDocument = new RalraRa.Commands.NewZenmerexDocument();
            this.NewVascoDocumentButton.Enabled = true;
            this.NewVascoDocumentButton.Click += delegate
            {
                this.cmdNewVascoDocument.Execute(null);
            };

            this.xmlSerialization = new RalraRa.Commands.XMLSerialization();
            this.xmlSerialization.CanExecuteChanged += delegate
            {
                this.xmlExport.Enabled = this.xmlSerialization.CanExecute(null);
            };
            this.xmlExport.Click += delegate
            {
                this.xmlSerialization.Execute(new RalraRa.Commands.XMLSerialization.XMLSerializationDirection { Direction = RalraRa.Commands.XMLSerialization.XMLSerializationDirection.DirectionType.Export });
            };

            this.xmlImport.Click += delegate
            {
                this.xmlSerialization.Execute(new RalraRa.Commands.XMLSerialization.XMLSerializationDirection { Direction = RalraRa.Commands.XMLSerialization.XMLSerializationDirection.DirectionType.Import });
            };

        }

        private void ActivateCalculatonButton_Click(object os, RibbonControlEventArgs oe)
        {
            this.cmdChangeCalculationMode.Execute(this.ActivateCalculatonButton.Checked);
            this.ActivateCalculatonButton.Checked =
                Globals.ThisAddIn.VascoAddIn.ActiveZenmerexDocument?.Mode == RalraRa.VascoDocument.ModeType.CalculationMode;
        }

        #region Designer generated code

        private System.ComponentModel.IContainer components = null;

        public MainRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.VascoTab = this.Factory.CreateRibbonTab();
            this.FileGroup = this.Factory.CreateRibbonGroup();
            this.NewVascoDocumentButton = this.Factory.CreateRibbonButton();
            this.Processes = this.Factory.CreateRibbonGroup();
            this.AddSerialProcessButton = this.Factory.CreateRibbonButton();
            this.AddParallelProcessButton = this.Factory.CreateRibbonButton();
            this.BufferGroup = this.Factory.CreateRibbonGroup();
            this.AddSerialBufferMenu = this.Factory.CreateRibbonMenu();
            this.AddSerialInventoryButton = this.Factory.CreateRibbonButton();
            this.AddSerialBufferBuffer = this.Factory.CreateRibbonButton();
            this.AddSerialSupermarketButton = this.Factory.CreateRibbonButton();
            this.AddParallelBufferMenu = this.Factory.CreateRibbonMenu();
            this.AddParallelInventoryButton = this.Factory.CreateRibbonButton();
            this.AddParallelBufferButton = this.Factory.CreateRibbonButton();
            this.AddParallelSupermarketButton = this.Factory.CreateRibbonButton();
            this.ChangeToInventoryButton = this.Factory.CreateRibbonButton();
            this.ChangeToBufferButton = this.Factory.CreateRibbonButton();
            this.ChangeToSupermarketButton = this.Factory.CreateRibbonButton();
            this.connections = this.Factory.CreateRibbonGroup();
            this.AddFlowConnectionButton = this.Factory.CreateRibbonButton();
            this.PushPullButton = this.Factory.CreateRibbonButton();
            this.button_ToggleInternalFlowLength = this.Factory.CreateRibbonToggleButton();
            this.edit = this.Factory.CreateRibbonGroup();
            this.generalProperties = this.Factory.CreateRibbonButton();
            this.EditButton = this.Factory.CreateRibbonButton();
            this.MultiEditButton = this.Factory.CreateRibbonButton();
            this.vascoMode = this.Factory.CreateRibbonGroup();
            this.ActivateCalculatonButton = this.Factory.CreateRibbonToggleButton();
            this.calculationLinesVisibility = this.Factory.CreateRibbonGroup();
            this.DatalinesButton = this.Factory.CreateRibbonButton();
            this.pluginGroup = this.Factory.CreateRibbonGroup();
            this.plugins = this.Factory.CreateRibbonButton();
            this.pluginMenu = this.Factory.CreateRibbonMenu();
            this.about = this.Factory.CreateRibbonGroup();
            this.info = this.Factory.CreateRibbonButton();
            this.debug = this.Factory.CreateRibbonGroup();
            this.debugGraph = this.Factory.CreateRibbonButton();
            this.xmlExport = this.Factory.CreateRibbonButton();
            this.xmlImport = this.Factory.CreateRibbonButton();
            this.VascoTab.SuspendLayout();
            this.FileGroup.SuspendLayout();
            this.Processes.SuspendLayout();
            this.BufferGroup.SuspendLayout();
            this.connections.SuspendLayout();
            this.edit.SuspendLayout();
            this.vascoMode.SuspendLayout();
            this.calculationLinesVisibility.SuspendLayout();
            this.pluginGroup.SuspendLayout();
            this.about.SuspendLayout();
            this.debug.SuspendLayout();
            this.SuspendLayout();
            // 
            // VascoTab
            // 
            this.VascoTab.Groups.Add(this.FileGroup);
            this.VascoTab.Groups.Add(this.Processes);
            this.VascoTab.Groups.Add(this.BufferGroup);
            this.VascoTab.Groups.Add(this.connections);
            this.VascoTab.Groups.Add(this.edit);
            this.VascoTab.Groups.Add(this.vascoMode);
            this.VascoTab.Groups.Add(this.calculationLinesVisibility);
            this.VascoTab.Groups.Add(this.pluginGroup);
            this.VascoTab.Groups.Add(this.about);
            this.VascoTab.Groups.Add(this.debug);
            this.VascoTab.KeyTip = "V";
            this.VascoTab.Label = "VASCO";
            this.VascoTab.Name = "VascoTab";
            // 
            // FileGroup
            // 
            this.FileGroup.Items.Add(this.NewVascoDocumentButton);
            this.FileGroup.Label = "File";
            this.FileGroup.Name = "FileGroup";
            // 
            // NewVascoDocumentButton
            // 
            this.NewVascoDocumentButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.NewVascoDocumentButton.Image = global::VASCO.Properties.Resources.NewDocument;
            this.NewVascoDocumentButton.Label = "New VASCO document";
            this.NewVascoDocumentButton.Name = "NewVascoDocumentButton";
            this.NewVascoDocumentButton.ShowImage = true;
            // 
            // Processes
            // 
            this.Processes.Items.Add(this.AddSerialProcessButton);
            this.Processes.Items.Add(this.AddParallelProcessButton);
            this.Processes.Label = "Processes";
            this.Processes.Name = "Processes";
            // 
            // AddSerialProcessButton
            // 
            this.AddSerialProcessButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.AddSerialProcessButton.Enabled = false;
            this.AddSerialProcessButton.Image = global::VASCO.Properties.Resources.addSerialProcess;
            this.AddSerialProcessButton.KeyTip = "SP";
            this.AddSerialProcessButton.Label = "Add Serial Process";
            this.AddSerialProcessButton.Name = "AddSerialProcessButton";
            this.AddSerialProcessButton.ShowImage = true;
            // 
            // AddParallelProcessButton
            // 
            this.AddParallelProcessButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.AddParallelProcessButton.Enabled = false;
            this.AddParallelProcessButton.Image = global::VASCO.Properties.Resources.addParallelProcess;
            this.AddParallelProcessButton.KeyTip = "PP";
            this.AddParallelProcessButton.Label = "Add Parallel Process";
            this.AddParallelProcessButton.Name = "AddParallelProcessButton";
            this.AddParallelProcessButton.ShowImage = true;
            // 
            // BufferGroup
            // 
            this.BufferGroup.Items.Add(this.AddSerialBufferMenu);
            this.BufferGroup.Items.Add(this.AddParallelBufferMenu);
            this.BufferGroup.Items.Add(this.ChangeToInventoryButton);
            this.BufferGroup.Items.Add(this.ChangeToBufferButton);
            this.BufferGroup.Items.Add(this.ChangeToSupermarketButton);
            this.BufferGroup.Label = "Buffers";
            this.BufferGroup.Name = "BufferGroup";
            // 
            // AddSerialBufferMenu
            // 
            this.AddSerialBufferMenu.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.AddSerialBufferMenu.Enabled = false;
            this.AddSerialBufferMenu.Image = global::VASCO.Properties.Resources.addSerialBuffer;
            this.AddSerialBufferMenu.Items.Add(this.AddSerialInventoryButton);
            this.AddSerialBufferMenu.Items.Add(this.AddSerialBufferBuffer);
            this.AddSerialBufferMenu.Items.Add(this.AddSerialSupermarketButton);
            this.AddSerialBufferMenu.KeyTip = "S";
            this.AddSerialBufferMenu.Label = "Add Serial Buffer";
            this.AddSerialBufferMenu.Name = "AddSerialBufferMenu";
            this.AddSerialBufferMenu.ShowImage = true;
            // 
            // AddSerialInventoryButton
            // 
            this.AddSerialInventoryButton.Image = global::VASCO.Properties.Resources.addSerialInventory;
            this.AddSerialInventoryButton.KeyTip = "SI";
            this.AddSerialInventoryButton.Label = "Add Serial Inventory";
            this.AddSerialInventoryButton.Name = "AddSerialInventoryButton";
            this.AddSerialInventoryButton.ShowImage = true;
            // 
            // AddSerialBufferBuffer
            // 
            this.AddSerialBufferBuffer.Image = global::VASCO.Properties.Resources.addSerialBuffer;
            this.AddSerialBufferBuffer.KeyTip = "SB";
            this.AddSerialBufferBuffer.Label = "Add Serial Buffer";
            this.AddSerialBufferBuffer.Name = "AddSerialBufferBuffer";
            this.AddSerialBufferBuffer.ShowImage = true;
            // 
            // AddSerialSupermarketButton
            // 
            this.AddSerialSupermarketButton.Image = global::VASCO.Properties.Resources.addSerialSupermarket;
            this.AddSerialSupermarketButton.KeyTip = "SS";
            this.AddSerialSupermarketButton.Label = "Add Serial Supermarket";
            this.AddSerialSupermarketButton.Name = "AddSerialSupermarketButton";
            this.AddSerialSupermarketButton.ShowImage = true;
            // 
            // AddParallelBufferMenu
            // 
            this.AddParallelBufferMenu.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.AddParallelBufferMenu.Enabled = false;
            this.AddParallelBufferMenu.Image = global::VASCO.Properties.Resources.addParallelBuffer;
            this.AddParallelBufferMenu.Items.Add(this.AddParallelInventoryButton);
            this.AddParallelBufferMenu.Items.Add(this.AddParallelBufferButton);
            this.AddParallelBufferMenu.Items.Add(this.AddParallelSupermarketButton);
            this.AddParallelBufferMenu.Label = "Add Parallel Buffer";
            this.AddParallelBufferMenu.Name = "AddParallelBufferMenu";
            this.AddParallelBufferMenu.ShowImage = true;
            // 
            // AddParallelInventoryButton
            // 
            this.AddParallelInventoryButton.Image = global::VASCO.Properties.Resources.addParallelInventory;
            this.AddParallelInventoryButton.KeyTip = "PI";
            this.AddParallelInventoryButton.Label = "Add Parallel Inventory";
            this.AddParallelInventoryButton.Name = "AddParallelInventoryButton";
            this.AddParallelInventoryButton.ShowImage = true;
            // 
            // AddParallelBufferButton
            // 
            this.AddParallelBufferButton.Image = global::VASCO.Properties.Resources.addParallelBuffer;
            this.AddParallelBufferButton.KeyTip = "PB";
            this.AddParallelBufferButton.Label = "Add Parallel Buffer";
            this.AddParallelBufferButton.Name = "AddParallelBufferButton";
            this.AddParallelBufferButton.ShowImage = true;
            // 
            // AddParallelSupermarketButton
            // 
            this.AddParallelSupermarketButton.Image = global::VASCO.Properties.Resources.addParallelSupermarket;
            this.AddParallelSupermarketButton.KeyTip = "PS";
            this.AddParallelSupermarketButton.Label = "Add Parallel Supermarket";
            this.AddParallelSupermarketButton.Name = "AddParallelSupermarketButton";
            this.AddParallelSupermarketButton.ShowImage = true;
            // 
            // ChangeToInventoryButton
            // 
            this.ChangeToInventoryButton.Enabled = false;
            this.ChangeToInventoryButton.Image = global::VASCO.Properties.Resources.inventory;
            this.ChangeToInventoryButton.KeyTip = "CI";
            this.ChangeToInventoryButton.Label = "Inventory";
            this.ChangeToInventoryButton.Name = "ChangeToInventoryButton";
            this.ChangeToInventoryButton.ShowImage = true;
            // 
            // ChangeToBufferButton
            // 
            this.ChangeToBufferButton.Enabled = false;
            this.ChangeToBufferButton.Image = global::VASCO.Properties.Resources.buffer;
            this.ChangeToBufferButton.KeyTip = "CB";
            this.ChangeToBufferButton.Label = "Buffer";
            this.ChangeToBufferButton.Name = "ChangeToBufferButton";
            this.ChangeToBufferButton.ShowImage = true;
            // 
            // ChangeToSupermarketButton
            // 
            this.ChangeToSupermarketButton.Enabled = false;
            this.ChangeToSupermarketButton.Image = global::VASCO.Properties.Resources.supermarket;
            this.ChangeToSupermarketButton.KeyTip = "CS";
            this.ChangeToSupermarketButton.Label = "Supermarket";
            this.ChangeToSupermarketButton.Name = "ChangeToSupermarketButton";
            this.ChangeToSupermarketButton.ShowImage = true;
            // 
            // connections
            // 
            this.connections.Items.Add(this.AddFlowConnectionButton);
            this.connections.Items.Add(this.PushPullButton);
            this.connections.Items.Add(this.button_ToggleInternalFlowLength);
            this.connections.Label = "Connections";
            this.connections.Name = "connections";
            // 
            // AddFlowConnectionButton
            // 
            this.AddFlowConnectionButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.AddFlowConnectionButton.Enabled = false;
            this.AddFlowConnectionButton.Image = global::VASCO.Properties.Resources.addConnection;
            this.AddFlowConnectionButton.Label = "Add Internal/External Flow";
            this.AddFlowConnectionButton.Name = "AddFlowConnectionButton";
            this.AddFlowConnectionButton.ShowImage = true;
            // 
            // PushPullButton
            // 
            this.PushPullButton.Enabled = false;
            this.PushPullButton.Image = global::VASCO.Properties.Resources.zebra;
            this.PushPullButton.KeyTip = "P";
            this.PushPullButton.Label = "Push / Pull";
            this.PushPullButton.Name = "PushPullButton";
            this.PushPullButton.ShowImage = true;
            // 
            // button_ToggleInternalFlowLength
            // 
            this.button_ToggleInternalFlowLength.Image = global::VASCO.Properties.Resources.giraffe_short;
            this.button_ToggleInternalFlowLength.Label = "Toggle Length";
            this.button_ToggleInternalFlowLength.Name = "button_ToggleInternalFlowLength";
            this.button_ToggleInternalFlowLength.ShowImage = true;
            this.button_ToggleInternalFlowLength.Click += new RibbonControlEventHandler(this.Button_Click_ToggleInternalFlowLength);
            // 
            // edit
            // 
            this.edit.Items.Add(this.generalProperties);
            this.edit.Items.Add(this.EditButton);
            this.edit.Items.Add(this.MultiEditButton);
            this.edit.Label = "Edit";
            this.edit.Name = "edit";
            // 
            // generalProperties
            // 
            this.generalProperties.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.generalProperties.Image = global::VASCO.Properties.Resources.properties;
            this.generalProperties.KeyTip = "G";
            this.generalProperties.Label = "General Properties";
            this.generalProperties.Name = "generalProperties";
            this.generalProperties.ShowImage = true;
            // 
            // EditButton
            // 
            this.EditButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.EditButton.Enabled = false;
            this.EditButton.Image = global::VASCO.Properties.Resources.Edit_Property_100;
            this.EditButton.Label = "Properties";
            this.EditButton.Name = "EditButton";
            this.EditButton.ShowImage = true;
            // 
            // MultiEditButton
            // 
            this.MultiEditButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.MultiEditButton.Image = global::VASCO.Properties.Resources.ActivityGrid_100;
            this.MultiEditButton.Label = "All Properties";
            this.MultiEditButton.Name = "MultiEditButton";
            this.MultiEditButton.ShowImage = true;
            // 
            // vascoMode
            // 
            this.vascoMode.Items.Add(this.ActivateCalculatonButton);
            this.vascoMode.Label = "VASCO Mode";
            this.vascoMode.Name = "vascoMode";
            // 
            // ActivateCalculatonButton
            // 
            this.ActivateCalculatonButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.ActivateCalculatonButton.Image = global::VASCO.Properties.Resources.calculationOff;
            this.ActivateCalculatonButton.KeyTip = "C";
            this.ActivateCalculatonButton.Label = "Activate Calculation";
            this.ActivateCalculatonButton.Name = "ActivateCalculatonButton";
            this.ActivateCalculatonButton.ShowImage = true;
            // 
            // calculationLinesVisibility
            // 
            this.calculationLinesVisibility.Items.Add(this.DatalinesButton);
            this.calculationLinesVisibility.Label = "Data Lines";
            this.calculationLinesVisibility.Name = "calculationLinesVisibility";
            // 
            // DatalinesButton
            // 
            this.DatalinesButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.DatalinesButton.Image = global::VASCO.Properties.Resources.pluginManager;
            this.DatalinesButton.Label = "Data Line Menu";
            this.DatalinesButton.Name = "DatalinesButton";
            this.DatalinesButton.ShowImage = true;
            // 
            // pluginGroup
            // 
            this.pluginGroup.Items.Add(this.plugins);
            this.pluginGroup.Items.Add(this.pluginMenu);
            this.pluginGroup.Label = "Plugin Menu";
            this.pluginGroup.Name = "pluginGroup";
            // 
            // plugins
            // 
            this.plugins.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.plugins.Image = global::VASCO.Properties.Resources.pluginManager;
            this.plugins.Label = "Plugins";
            this.plugins.Name = "plugins";
            this.plugins.ShowImage = true;
            this.plugins.Click += new RibbonControlEventHandler(this.plugins_Click);
            // 
            // pluginMenu
            // 
            this.pluginMenu.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.pluginMenu.Dynamic = true;
            this.pluginMenu.Image = global::VASCO.Properties.Resources.pluginManager;
            this.pluginMenu.Label = "Plugin Menu";
            this.pluginMenu.Name = "pluginMenu";
            this.pluginMenu.ShowImage = true;
            // 
            // about
            // 
            this.about.Items.Add(this.info);
            this.about.Label = "About";
            this.about.Name = "about";
            // 
            // info
            // 
            this.info.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.info.Image = global::VASCO.Properties.Resources.about;
            this.info.Label = "About";
            this.info.Name = "info";
            this.info.ShowImage = true;
            this.info.Click += new RibbonControlEventHandler(this.Button_Click_About);
            // 
            // debug
            // 
            this.debug.Items.Add(this.debugGraph);
            this.debug.Items.Add(this.xmlExport);
            this.debug.Items.Add(this.xmlImport);
            this.debug.Label = "Debug";
            this.debug.Name = "debug";
            this.debug.Visible = false;
            //
            // debugGraph
            //
            this.debugGraph.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.debugGraph.Image = global::VASCO.Properties.Resources.debugGraph;
            this.debugGraph.Label = "debug graph";
            this.debugGraph.Name = "debugGraph";
            this.debugGraph.ShowImage = true;
            // xmlExport
            // 
            this.xmlExport.Image = global::VASCO.Properties.Resources.export;
            this.xmlExport.Label = "XML Export";
            this.xmlExport.Name = "xmlExport";
            this.xmlExport.ShowImage = true;
            // 
            // xmlImport
            // 
            this.xmlImport.Image = global::VASCO.Properties.Resources.import;
            this.xmlImport.Label = "XML Import";
            this.xmlImport.Name = "xmlImport";
            this.xmlImport.ShowImage = true;
            // 
            // MainRibbon
            // 
            this.Name = "MainRibbon";
            this.RibbonType = "Microsoft.Outlook.Explorer, Microsoft.Visio.Drawing";
            this.Tabs.Add(this.VascoTab);
            this.Load += new RibbonUIEventHandler(this.MainRibbon_Load);
            this.VascoTab.ResumeLayout(false);
            this.VascoTab.PerformLayout();
            this.FileGroup.ResumeLayout(false);
            this.FileGroup.PerformLayout();
            this.Processes.ResumeLayout(false);
            this.Processes.PerformLayout();
            this.BufferGroup.ResumeLayout(false);
            this.BufferGroup.PerformLayout();
            this.connections.ResumeLayout(false);
            this.connections.PerformLayout();
            this.edit.ResumeLayout(false);
            this.edit.PerformLayout();
            this.vascoMode.ResumeLayout(false);
            this.vascoMode.PerformLayout();
            this.calculationLinesVisibility.ResumeLayout(false);
            this.calculationLinesVisibility.PerformLayout();
            this.pluginGroup.ResumeLayout(false);
            this.pluginGroup.PerformLayout();
            this.about.ResumeLayout(false);
            this.about.PerformLayout();
            this.debug.ResumeLayout(false);
            this.debug.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        internal RibbonTab VascoTab;
        internal RibbonGroup FileGroup;
        internal RibbonButton NewVascoDocumentButton;
        internal RibbonGroup Processes;
        internal RibbonButton AddSerialProcessButton;
        internal RibbonButton AddParallelProcessButton;
        internal RibbonGroup BufferGroup;
        internal RibbonMenu AddSerialBufferMenu;
        private RibbonButton AddSerialInventoryButton;
        internal RibbonButton AddSerialBufferBuffer;
        internal RibbonButton AddSerialSupermarketButton;
        internal RibbonMenu AddParallelBufferMenu;
        private RibbonButton AddParallelInventoryButton;
        internal RibbonButton AddParallelBufferButton;
        internal RibbonButton AddParallelSupermarketButton;
        internal RibbonButton ChangeToInventoryButton;
        internal RibbonButton ChangeToBufferButton;
        internal RibbonButton ChangeToSupermarketButton;
        internal RibbonGroup connections;
        internal RibbonButton AddFlowConnectionButton;
        internal RibbonButton PushPullButton;
        private RibbonToggleButton button_ToggleInternalFlowLength;
        internal RibbonGroup edit;
        internal RibbonButton EditButton;
        internal RibbonButton MultiEditButton;
        private RibbonGroup vascoMode;
        internal RibbonToggleButton ActivateCalculatonButton;
        private RibbonGroup calculationLinesVisibility;
        internal RibbonButton DatalinesButton;
        internal RibbonGroup pluginGroup;
        internal RibbonButton plugins;
        private RibbonMenu pluginMenu;
        internal RibbonGroup about;
        internal RibbonButton info;
        internal RibbonGroup debug;
        internal RibbonButton debugGraph;
        internal RibbonButton generalProperties;
        internal RibbonButton xmlExport;
        internal RibbonButton xmlImport;
    }

    partial class ThisRibbonCollection
    {
        internal MainRibbon MainRibbon
        {
            get { return this.GetRibbon<MainRibbon>(); }
        }
    }
}
