/*
 * Hosts titled documents in one docking pane, one document per title. AddDocument creates or
 * refills a document, ClearOpenDocuments closes the documents whose titles are no longer wanted
 * and empties the rest, and the close button only raises WindowClosedPressed for the owner to
 * handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction-Logik für DockControl.xaml
    /// </summary>
    public partial class DockControl : UserControl
    {
        /// <summary>
        /// Tracks every document this control added, and titles are looked up here rather than in
        /// the pane.
        /// </summary>
        List<LayoutDocument> documents = new List<LayoutDocument>();

        public DockControl()
        {
            InitializeComponent();
            // Drops the first five entries of the docking manager's document context menu when it
            // holds more than five.
            if (DockingManager.DocumentContextMenu.Items.Count > 5)
            {
                DockingManager.DocumentContextMenu.Items.RemoveAt(0);
                DockingManager.DocumentContextMenu.Items.RemoveAt(0);
                DockingManager.DocumentContextMenu.Items.RemoveAt(0);
                DockingManager.DocumentContextMenu.Items.RemoveAt(0);
                DockingManager.DocumentContextMenu.Items.RemoveAt(0);
            }
        }

        public void ClearOpenDocuments(List<string> headers)
        {
            var closeList = new List<LayoutDocument>();
            documents.ForEach(d =>
            {
                if (!headers.Contains(d.Title))
                {
                    d.Close();
                    closeList.Add(d);
                }
            });
            // Removal happens in a second pass so the list is not changed while ForEach walks it.
            closeList.ForEach(d =>
            {
                documents.Remove(d);
            });
            // Kept documents stay empty until AddDocument sets new content for their title.
            documents.ForEach(d =>
            {
                d.Content = null;
            }); 
        }

        public void AddDocument(string header, ContentControl contentControl)
        {
            // AddDocument never adds a second document with an existing title, so SingleOrDefault
            // finds at most one.
            var doc = documents.Where(d => d.Title == header).SingleOrDefault();
            if (doc == null)
            {
                doc = new LayoutDocument { Title = header };
                doc.CanClose = false;
                doc.CanFloat = false;
                DocumentPane.Children.Add(doc);
                documents.Add(doc);
            }
            doc.Content = contentControl;
        }


        public delegate void CloseWindow(object sender);

        public event CloseWindow WindowClosedPressed;


        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            WindowClosedPressed?.Invoke(this);
        }
    }
}
