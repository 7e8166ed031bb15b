// Stand-in for Microsoft Visio's Application, Documents and Window objects: a plain in-memory
// Visio. It keeps documents, pages, shapes and their cells in memory, raises its events while
// EventsEnabled is non-zero, and reads and writes documents in its own XML format (Document.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Visio
{
    public delegate void EApplication_BeforeDocumentSaveEventHandler(Document doc);
    public delegate void EApplication_BeforeDocumentSaveAsEventHandler(Document doc);
    public delegate void EApplication_DocumentCreatedEventHandler(Document doc);
    public delegate void EApplication_DocumentOpenedEventHandler(Document doc);
    public delegate void EApplication_BeforeDocumentCloseEventHandler(Document doc);
    public delegate void EApplication_ConnectionsAddedEventHandler(Connects Connects);
    public delegate void EApplication_ConnectionsDeletedEventHandler(Connects Connects);
    public delegate void EApplication_VisioIsIdleEventHandler(Application app);
    public delegate void EApplication_MarkerEventEventHandler(Application app, int SequenceNum, string ContextString);
    public delegate void EApplication_CellChangedEventHandler(Cell Cell);
    public delegate void EApplication_MasterAddedEventHandler(Master Master);
    public delegate void EApplication_BeforeShapeDeleteEventHandler(Shape Shape);
    public delegate void EApplication_ShapeChangedEventHandler(Shape Shape);
    public delegate void EApplication_ShapeAddedEventHandler(Shape Shape);
    public delegate void EApplication_PageChangedEventHandler(Page Page);
    public delegate void EApplication_SelectionAddedEventHandler(Selection Selection);
    public delegate void EApplication_WindowSelectionChangedEventHandler(Window Window);
    public delegate void EApplication_WindowTurnedToPageEventHandler(Window Window);
    public delegate void EApplication_WindowActivatedEventHandler(Window Window);
    public delegate void EApplication_WindowOpenedEventHandler(Window Window);
    public delegate void EApplication_WindowChangedEventHandler(Window Window);
    public delegate void EApplication_BeforeWindowClosedEventHandler(Window Window);

    public class Application
    {
        private int _markerSequence;

        public Application()
        {
            Documents = new Documents(this);
            Windows = new Windows();
            Window = new Window(this, null);
        }

        public event EApplication_BeforeDocumentSaveEventHandler BeforeDocumentSave;
        public event EApplication_BeforeDocumentSaveAsEventHandler BeforeDocumentSaveAs;
        public event EApplication_DocumentCreatedEventHandler DocumentCreated;
        public event EApplication_DocumentOpenedEventHandler DocumentOpened;
        public event EApplication_BeforeDocumentCloseEventHandler BeforeDocumentClose;
        public event EApplication_ConnectionsAddedEventHandler ConnectionsAdded;
        public event EApplication_ConnectionsDeletedEventHandler ConnectionsDeleted;
        public event EApplication_VisioIsIdleEventHandler VisioIsIdle;
        public event EApplication_MarkerEventEventHandler MarkerEvent;
        public event EApplication_CellChangedEventHandler CellChanged;
        public event EApplication_MasterAddedEventHandler MasterAdded;
        public event EApplication_BeforeShapeDeleteEventHandler BeforeShapeDelete;
        public event EApplication_ShapeChangedEventHandler ShapeChanged;
        public event EApplication_ShapeAddedEventHandler ShapeAdded;
        public event EApplication_PageChangedEventHandler PageChanged;
        public event EApplication_SelectionAddedEventHandler SelectionAdded;
        public event EApplication_WindowSelectionChangedEventHandler WindowSelectionChanged;
        public event EApplication_WindowTurnedToPageEventHandler WindowTurnedToPage;
        public event EApplication_WindowActivatedEventHandler WindowActivated;
        public event EApplication_WindowOpenedEventHandler WindowOpened;
        public event EApplication_WindowChangedEventHandler WindowChanged;
        public event EApplication_BeforeWindowClosedEventHandler BeforeWindowClosed;

        public Documents Documents { get; }
        internal Windows Windows { get; }
        /// <summary>The application's own main window.</summary>
        public Window Window { get; }
        public Window ActiveWindow { get; private set; }
        public Document ActiveDocument => ActiveWindow?.Document;
        public Page ActivePage => ActiveWindow?.Page;

        /// <summary>
        /// DeferRecalc is only stored here and postpones nothing, unlike Visio, where a non-zero
        /// value defers the recalculation of formulas.
        /// </summary>
        public short DeferRecalc { get; set; }
        public short EventsEnabled { get; set; } = -1;
        public bool ShowChanges { get; set; } = true;
        public short ScreenUpdating { get; set; } = -1;
        /// <summary>
        /// Always 0 in this stub, unlike Visio, which returns the handle of its main window.
        /// </summary>
        public int WindowHandle32 => 0;
        public string ProductName => "Microsoft Visio";
        public string Version => "16.0";
        public short IsVisio32 => (short)(IntPtr.Size == 4 ? -1 : 0);

        /// <summary>Raises MarkerEvent with the next sequence number and returns that number.</summary>
        public int QueueMarkerEvent(string ContextString)
        {
            int seq = ++_markerSequence;
            // MarkerEvent is raised at once, before this call returns, unlike Visio, which queues
            // it and raises it only after the calling code hands control back.
            if (EventsEnabled != 0) MarkerEvent?.Invoke(this, seq, ContextString);
            return seq;
        }

        /// <summary>What Visio does when its queue runs empty: raises VisioIsIdle.</summary>
        public void Idle()
        {
            if (EventsEnabled != 0) VisioIsIdle?.Invoke(this);
        }

        internal void Raise(Action raise)
        {
            if (EventsEnabled != 0) raise();
        }

        internal void OnBeforeDocumentSave(Document d) => Raise(() => BeforeDocumentSave?.Invoke(d));
        internal void OnBeforeDocumentSaveAs(Document d) => Raise(() => BeforeDocumentSaveAs?.Invoke(d));
        internal void OnDocumentCreated(Document d) => Raise(() => DocumentCreated?.Invoke(d));
        internal void OnDocumentOpened(Document d) => Raise(() => DocumentOpened?.Invoke(d));
        internal void OnBeforeDocumentClose(Document d) => Raise(() => BeforeDocumentClose?.Invoke(d));
        internal void OnConnectionsAdded(Connects c) => Raise(() => ConnectionsAdded?.Invoke(c));
        internal void OnConnectionsDeleted(Connects c) => Raise(() => ConnectionsDeleted?.Invoke(c));
        internal void OnCellChanged(Cell c) => Raise(() => CellChanged?.Invoke(c));
        internal void OnMasterAdded(Master m) => Raise(() => MasterAdded?.Invoke(m));
        internal void OnBeforeShapeDelete(Shape s) => Raise(() => BeforeShapeDelete?.Invoke(s));
        internal void OnShapeChanged(Shape s) => Raise(() => ShapeChanged?.Invoke(s));
        internal void OnShapeAdded(Shape s) => Raise(() => ShapeAdded?.Invoke(s));
        internal void OnWindowSelectionChanged(Window w) => Raise(() => WindowSelectionChanged?.Invoke(w));

        internal void OpenWindow(Document doc)
        {
            var window = new Window(this, doc);
            Windows.List.Add(window);
            Raise(() => WindowOpened?.Invoke(window));
            window.Activate();
        }

        internal void ActivateWindow(Window window)
        {
            ActiveWindow = window;
            Raise(() => WindowActivated?.Invoke(window));
        }

        internal void CloseWindow(Window window)
        {
            Raise(() => BeforeWindowClosed?.Invoke(window));
            Windows.List.Remove(window);
            if (ActiveWindow == window)
            {
                ActiveWindow = null;
                Windows.List.LastOrDefault()?.Activate();
            }
        }
    }

    public class Documents : IEnumerable
    {
        private readonly Application _app;
        internal readonly List<Document> List = new List<Document>();

        internal Documents(Application app) { _app = app; }

        public short Count => (short)List.Count;

        /// <summary>Index from 1, or a document's Name or FullName.</summary>
        public Document this[object index] => index is string s
            ? List.FirstOrDefault(d => string.Equals(d.Name, s, StringComparison.OrdinalIgnoreCase) || string.Equals(d.FullName, s, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("Invalid document identifier: " + s)
            : List[Convert.ToInt32(index) - 1];

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        /// <summary>
        /// A new drawing: empty with one page for an empty name, otherwise a copy of the template
        /// (or drawing) file; a stencil file is opened as it is.
        /// </summary>
        public Document Add(string FileName)
        {
            Document doc;
            if (string.IsNullOrEmpty(FileName))
            {
                doc = new Document(_app, null);
                doc.Pages.Add();
            }
            else
            {
                string path = ResolvePath(FileName);
                doc = Document.Load(_app, path);
                if (!doc.IsStencil)
                {
                    doc.SetFullName(null);
                    if (doc.Pages.Count == 0) doc.Pages.Add();
                }
            }
            List.Add(doc);
            _app.OnDocumentCreated(doc);
            if (!doc.IsStencil)
            {
                _app.OpenWindow(doc);
            }
            return doc;
        }

        public Document Open(string FileName) => OpenEx(FileName, 0);

        /// <summary>Opens a drawing or stencil file; a file already open is returned as it is.</summary>
        public Document OpenEx(string FileName, short Flags)
        {
            string path = ResolvePath(FileName);
            var open = List.FirstOrDefault(d => string.Equals(d.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                return open;
            }
            var doc = Document.Load(_app, path);
            List.Add(doc);
            _app.OnDocumentOpened(doc);
            if (!doc.IsStencil && (Flags & (short)VisOpenSaveArgs.visOpenHidden) == 0)
            {
                _app.OpenWindow(doc);
            }
            return doc;
        }

        private static string ResolvePath(string fileName)
        {
            string path = Path.GetFullPath(fileName);
            if (!File.Exists(path))
            {
                throw new COMException("File not found: " + fileName);
            }
            return path;
        }
    }

    internal class Windows : IEnumerable
    {
        internal readonly List<Window> List = new List<Window>();

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class Window
    {
        private readonly Application _app;
        private Selection _selection;
        private Page _page;

        internal Window(Application app, Document doc)
        {
            _app = app;
            Document = doc;
            _page = doc?.Pages.List.FirstOrDefault();
            _selection = new Selection(app);
        }

        public Document Document { get; }
        internal Page Page => _page;

        public Selection Selection
        {
            get => _selection;
            set
            {
                _selection = new Selection(_app);
                _selection.List.AddRange(value.List);
                _app.OnWindowSelectionChanged(this);
            }
        }

        public void Activate() => _app.ActivateWindow(this);

        internal void Close() => _app.CloseWindow(this);

        public void Select(object SheetObject, short SelectAction)
        {
            _selection.Select((Shape)SheetObject, SelectAction);
            _app.OnWindowSelectionChanged(this);
        }

        public void DeselectAll()
        {
            _selection.List.Clear();
            _app.OnWindowSelectionChanged(this);
        }

        /// <summary>
        /// Always reports a fixed 1280 by 1024 rectangle at 0, 0, unlike Visio, which returns the
        /// window's real position and size.
        /// </summary>
        public void GetWindowRect(out int pnLeft, out int pnTop, out int pnWidth, out int pnHeight)
        {
            pnLeft = 0;
            pnTop = 0;
            pnWidth = 1280;
            pnHeight = 1024;
        }

        internal void Forget(Shape shape) => _selection.List.Remove(shape);
    }
}
