using System;
using Microsoft.Office.Interop.Visio;
using WelnoVex;
using RalraRa.Shapes;
using WelviDor.Views;

namespace RalraRa
{
    public class VascoDocument
    {
        public enum ModeType
        {
            DesignMode,
            CalculationMode,
        }
        public class VascoModelCreatedEventArgs : EventArgs
        {
            public RalraRa.Shapes.ZenmerexShape VascoShape { get; set; }
            public VascoModelCreatedEventArgs(RalraRa.Shapes.ZenmerexShape vascoShape)
            {
                VascoShape = vascoShape;
            }
        }
        public class VascoShapeMoveArgs : EventArgs
        {
            public RalraRa.Shapes.ZenmerexShape VascoShape { get; set; }
            public VascoShapeMoveArgs(RalraRa.Shapes.ZenmerexShape vascoShape)
            {
                VascoShape = vascoShape;
            }
        }
        /// <summary>
        /// The visio document object represented bei the document object model
        /// </summary>
        public Document Document { get; private set; }
        /// <summary>
        /// The page controller who is responsible for managing the current Visio Page.
        /// </summary>
        public PageController PageController { get; private set; }
        /// <summary>
        /// Every document starts in design mode, and setting the same mode again does nothing.
        /// </summary>
        private ModeType _mode = VascoDocument.ModeType.DesignMode;
        /// <summary>
        /// Active mode - see enum ModeType.
        /// Visio shapes can only be changed in Design mode!
        /// </summary>
        public ModeType Mode
        {
            get
            {
                return this._mode;
            }
            set
            {
                if (value != this._mode)
                {
                    // The new mode is stored before handlers run, so handlers reading Mode see the
                    // new value.
                    this._mode = value;
                    using (new OperationScope(OperationScope.ScopeType.HideChanges | OperationScope.ScopeType.DisableScreenUpdating))
                    {
                        if (this._mode == ModeType.DesignMode)
                        {
                            // Graph calculations are turned off when going back to design mode;
                            // handlers run inside the same scope with screen updating off.
                            PageController.VSM.DisableGraphCalculations();
                        }
                        // The event is static, so handlers for every document are raised with this
                        // instance as sender.
                        VascoModeChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// This event is fired when a vasco document was opened.
        /// Notice: This events only fires once you will add a Visio page event handler (EventHandler PageAdded)
        /// </summary>
        public static event EventHandler<EventArgs> VascoDocumentOpened;

        /// <summary>
        /// Clears only the opened event; the closing and mode-changed handlers stay subscribed.
        /// </summary>
        public static void ResetSubscriptions()
        {
            VascoDocumentOpened = null;
        }

        /// <summary>
        /// This event is fired when a vasco document is closed.
        /// </summary>
        public static event EventHandler<EventArgs> VascoDocumentClosing;
        /// <summary>
        /// This event is fired everytime you change the mode (Design mode <-> Calculation Mode)
        /// </summary>
        public static event EventHandler<EventArgs> VascoModeChanged;
        /// <summary>
        /// The event that will be fired when a shape model was created on the "local" page.
        /// Method parameter give information about the Visio Shape and the created form.
        /// This event is the preferred way if you need more information about created "VASCO" forms.
        /// </summary>
        public event EventHandler<VascoModelCreatedEventArgs> VascoModelCreated;
        /// <summary>
        /// Invokes the VascoModelCreated Eventhandler
        /// </summary>
        public void FireVascoModelCreated(ZenmerexShape vascoShape)
        {
            VascoModelCreated?.Invoke(this, new VascoModelCreatedEventArgs(vascoShape));
        }
        /// <summary>
        /// This event is fired when a shape model is moved on the Visio page.
        /// Method parameter give information about the Visio Shape and the created form.
        /// </summary>
        public event EventHandler<VascoShapeMoveArgs> VascoShapeMoved;
        /// <summary>
        /// Invokes the VascoShapeMoved Eventhandler
        /// </summary>
        public void FireVascoShapeMoved(ZenmerexShape vascoShape) {
            VascoShapeMoved?.Invoke(this, new VascoShapeMoveArgs(vascoShape));
        }
        
        private void Application_BeforeDocumentClose(Document doc)
        {
            LOG.Info($"{doc?.GetHashCode()} == {this.Document?.GetHashCode()}    {doc?.Name} {this?.Document?.Name}");
            // The application raises this for every document closing, so only the document this
            // object wraps is handled.
            if (Utilities.IsVascoDocument(doc) && doc == this.Document)
            {
                RalraRa.Globals.ClearActiveNamespacesChanged();
                // Handlers run while Document and PageController are still set and are cleared
                // after.
                VascoDocumentClosing?.Invoke(this, EventArgs.Empty);
                this.Document = null;
                this.PageController.Model.Detach();
                this.PageController = null;
            }
        }

        /// <summary>
        /// Reads the model and graph of the document's active page, then tells the listeners and
        /// the plug-ins that the document is open.
        /// </summary>
        public void Attach(Document doc, ProgressForm progress)
        {
            Document = doc;
            // The page of the document attached before is discarded.
            if (PageController != null)
                PageController.Model.Detach();
            PageController = new PageController(doc.Application.ActivePage, progress);
            doc.Application.BeforeDocumentClose -= Application_BeforeDocumentClose;
            doc.Application.BeforeDocumentClose += Application_BeforeDocumentClose;
            VascoDocumentOpened?.Invoke(this, EventArgs.Empty);
            Globals.VascoAddIn.FirePluginOnDocumentOpened();
        }

        public void Release()
        {
            this.Document = null;
            if (this.PageController != null)
                this.PageController.Model.Detach();
            this.PageController = null;
        }
    }
}
