using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using WelviDor.Controls;
using WelviDor.ViewModels;

namespace WelviDor.Views
{
    /// <summary>
    /// The properties window: a Windows Forms form hosting a DockControl with one tab per header;
    /// its close button hides the form.
    /// </summary>
    public class PropertiesFormContainer : Form
    {
        private readonly DockControl dockControl = new DockControl();

        public ViewModelBase ViewModel { get; set; }

        public PropertiesFormContainer()
        {
            Width = 600;
            Height = 700;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = dockControl });
            dockControl.WindowClosedPressed += sender => Hide();
        }

        public void ResetTabs(List<string> headers)
        {
            dockControl.ClearOpenDocuments(headers);
        }

        public void AddTab(string header, ContentControl content)
        {
            dockControl.AddDocument(header, content);
        }
    }
}
