/*
 * Joins the add-in's handlers to the Visio Application's events and detaches them again.
 * SubscribeToVisioEvents and UnsubscribeToVisioEvents add and remove the same fourteen handlers,
 * so the two lists must be kept matched. A handler added to one list but not the other stays
 * attached after unsubscribing. Nothing in this file removes the five handlers joined by
 * SubscribeToApplicationEvents.
 */
namespace RalraRa
{
    /// <summary>
    /// Joins the Visio event handlers. The window and document handlers run with no active
    /// document and stay joined; the others are joined while a document is active.
    /// </summary>
    public partial class ZenmerexAddIn
    {
        /// <summary>
        /// Each += adds one more handler, so calling this twice makes every handler here run twice
        /// per event.
        /// </summary>
        private void SubscribeToApplicationEvents()
        {
            Application.WindowActivated += Application_WindowActivated;
            Application.WindowTurnedToPage += application_WindowTurnedToPage;
            Application.DocumentCreated += application_DocumentCreated;
            Application.DocumentOpened += Application_DocumentOpened;
            Application.BeforeDocumentClose += application_BeforeDocumentClose;
        }

        /// <summary>
        /// Calling this again without UnsubscribeToVisioEvents in between adds each of these
        /// handlers a second time.
        /// </summary>
        private void SubscribeToVisioEvents()
        {
            Application.BeforeDocumentSave += Application_BeforeDocumentSave;
            Application.BeforeDocumentSaveAs += Application_BeforeDocumentSaveAs;
            Application.ConnectionsAdded += Application_ConnectionsAdded;
            Application.ConnectionsDeleted += Application_ConnectionsDeleted;
            Application.VisioIsIdle += application_VisioIsIdle;
            // application_MarkerEvent receives the marker strings queued through QueueMarkerEvent,
            // including the add-in's own events and commands.
            Application.MarkerEvent += application_MarkerEvent;
            Application.CellChanged += application_CellChanged;
            Application.MasterAdded += application_MasterAdded;
            Application.BeforeShapeDelete += application_BeforeShapeDelete;
            Application.ShapeChanged += application_ShapeChanged;
            Application.ShapeAdded += application_ShapeAdded;
            Application.PageChanged += application_PageChanged;
            // WindowSelectionChanged is joined to a handler whose name does not match the event's
            // name.
            Application.WindowSelectionChanged += application_SelectionChanged;
            Application.SelectionAdded += application_SelectionAdded;
        }

        private void UnsubscribeToVisioEvents()
        {
            Application.BeforeDocumentSave -= Application_BeforeDocumentSave;
            Application.BeforeDocumentSaveAs -= Application_BeforeDocumentSaveAs;
            Application.ConnectionsAdded -= Application_ConnectionsAdded;
            Application.ConnectionsDeleted -= Application_ConnectionsDeleted;
            Application.VisioIsIdle -= application_VisioIsIdle;
            Application.MarkerEvent -= application_MarkerEvent;
            Application.CellChanged -= application_CellChanged;
            Application.MasterAdded -= application_MasterAdded;
            Application.BeforeShapeDelete -= application_BeforeShapeDelete;
            Application.ShapeChanged -= application_ShapeChanged;
            Application.ShapeAdded -= application_ShapeAdded;
            Application.PageChanged -= application_PageChanged;
            Application.WindowSelectionChanged -= application_SelectionChanged;
            Application.SelectionAdded -= application_SelectionAdded;
        }
    }
}
