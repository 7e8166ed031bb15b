/*
 * Opens a window that shows a dependency tree by adding the given root node as the graph control's
 * only item, with a close button.
 */
using System.Windows;
using System.Windows.Controls;
using WelviDor.ViewModels;

namespace WelviDor.Views
{
    /// <summary>
    /// Interaction logic for FormulaDependencyForm.xaml
    /// </summary>
    public partial class FormulaDependencyForm : Window
    {
        public FormulaDependencyForm(DependencyNode root)
        {
            InitializeComponent();

            DependencyGraph.Items.Add(root);
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
