// Stand-in for Xceed AvalonDock (Xceed.Wpf.AvalonDock): the docking manager and the layout
// elements the WPF library's DockControl names.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty(nameof(Layout))]
    public class DockingManager : Control
    {
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register(nameof(Layout), typeof(LayoutRoot), typeof(DockingManager));
        public static readonly DependencyProperty DocumentContextMenuProperty =
            DependencyProperty.Register(nameof(DocumentContextMenu), typeof(ContextMenu), typeof(DockingManager));

        public DockingManager()
        {
            // The default document menu, in AvalonDock's order.
            var menu = new ContextMenu();
            // These items carry headers only, with no commands, so choosing one does nothing;
            // AvalonDock binds its document menu items to commands.
            foreach (var header in new[] { "Close", "Close All But This", "Close All", "Float", "Dock as Tabbed Document", "New Horizontal Tab Group", "New Vertical Tab Group", "Move to Next Tab Group", "Move to Previous Tab Group" })
                menu.Items.Add(new MenuItem { Header = header });
            DocumentContextMenu = menu;
        }

        public LayoutRoot Layout
        {
            get { return (LayoutRoot)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        public ContextMenu DocumentContextMenu
        {
            get { return (ContextMenu)GetValue(DocumentContextMenuProperty); }
            set { SetValue(DocumentContextMenuProperty, value); }
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot
    {
        public LayoutPanel RootPanel { get; set; }
    }

    [ContentProperty(nameof(Children))]
    public class LayoutPanel
    {
        public Orientation Orientation { get; set; }

        public ObservableCollection<LayoutDocumentPane> Children { get; } = new ObservableCollection<LayoutDocumentPane>();
    }

    [ContentProperty(nameof(Children))]
    public class LayoutDocumentPane
    {
        public ObservableCollection<LayoutDocument> Children { get; } = new ObservableCollection<LayoutDocument>();

        public LayoutDocumentPane()
        {
            Children.CollectionChanged += (s, e) =>
            {
                // Only Add sets Parent; a document taken out other than by Close keeps its old
                // Parent, whereas AvalonDock clears the parent of a removed element.
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (LayoutDocument d in e.NewItems)
                        d.Parent = this;
            };
        }
    }

    public class LayoutDocument
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public bool CanClose { get; set; } = true;
        public bool CanFloat { get; set; } = true;
        internal LayoutDocumentPane Parent { get; set; }

        public void Close()
        {
            Parent?.Children.Remove(this);
            Parent = null;
        }
    }
}
