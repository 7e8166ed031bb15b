/*
 * Lists the loaded plugins in a window and lets the user open the plugin folder in the system
 * shell.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WelnoVex.Plugin;
using WelnoVex.Plugins;

namespace WelviDor.Views
{
    /// <summary>
    /// Interaction logic for PluginForm.xaml
    /// </summary>
    public partial class PluginForm : Window
    {
        public PluginForm(IEnumerable<VascoPlugin> plugins)
        {
            InitializeComponent();
            this.PluginControlCurrentPlugins.ItemsSource = plugins;
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_OpenFolder(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process prc = new System.Diagnostics.Process();
            prc.StartInfo = new System.Diagnostics.ProcessStartInfo(PluginManager.Instance.PluginPath);
            // With shell execution the folder path opens in the shell's file browser instead of
            // being run as a program. Disposing afterwards frees only this Process object, not the
            // launched window.
            prc.StartInfo.UseShellExecute = true;
            prc.Start();
            prc.Dispose();
        }
    }
}
