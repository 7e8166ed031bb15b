/*
 * Lets any WPF element open online help for a topic stored in the attached HelpTopic property, and
 * opens the table of contents of the bundled CHM file. The static constructor registers that
 * property and a class-wide binding for ApplicationCommands.Help on FrameworkElement. As a result,
 * invoking Help on any element (F1 by default) runs ShowHelpCanExecute and ShowHelpExecuted.
 * Execution picks a topic, GetWikiUri builds a wiki page address from it, and that address goes to
 * the shell to open.
 */
namespace WelviDor
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;
    using Xceed.Wpf.Toolkit.PropertyGrid;

    public class HelpProvider
    {
        /// <summary>
        /// Attached string property; null means the element offers no help.
        /// </summary>
        public static readonly DependencyProperty HelpTopicProperty;

        static HelpProvider()
        {
            HelpTopicProperty =
                DependencyProperty.RegisterAttached(
                "HelpTopic",
                typeof(string),
                typeof(HelpProvider));

            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(
                    ApplicationCommands.Help, ShowHelpExecuted, ShowHelpCanExecute));
        }

        public static string GetHelpTopic(DependencyObject obj)
        {
            return (string)obj.GetValue(HelpTopicProperty);
        }

        public static void SetHelpTopic(DependencyObject obj, string value)
        {
            obj.SetValue(HelpTopicProperty, value);
        }

        public static void ShowHelpTableOfContents()
        {
            // The path is resolved against the folder holding this assembly, not the working
            // directory.
            System.Windows.Forms.Help.ShowHelp(null, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath), "Help/ExiaProcess.chm"), System.Windows.Forms.HelpNavigator.TableOfContents);
        }

        public static void ShowHelpTopic(string helpTopic)
        {
            Uri wikiUri = GetWikiUri(helpTopic);
            if (wikiUri != null)
            {
                // Process.Start hands the address to the shell, which opens it in the default
                // browser.
                Process.Start(wikiUri.ToString());
            }
        }

        public static Uri GetWikiUri(string helpTopic)
        {
            // Null or empty topics give no address, so ShowHelpTopic does nothing for them.
            if (helpTopic == null || helpTopic == "")
            {
                return null;
            }
            Uri wikiServerUri = new Uri("https://wiki.helpdocs.example");
            // The topic text is placed into the title query parameter as given.
            return new Uri(wikiServerUri, String.Format("{0}/mediawiki/index.php?title={1}", wikiServerUri, helpTopic));
        }

        private static void ShowHelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute stays false unless the element has a topic. An empty topic still enables
            // the command but opens nothing.
            if (GetHelpTopic(sender as FrameworkElement) != null)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// A property item that raised the command comes first, then the grid's selected item if
        /// any, then the element's own topic. The casts expect CustomPropertyItem values that hold a
        /// PropertyViewModel.
        /// </summary>
        private static void ShowHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is PropertyItem)
            {
                ShowHelpTopic((((CustomPropertyItem)(e.OriginalSource as PropertyItem))
                            .Value as ViewModels.PropertyViewModel).HelpTopic);
            }
            else if (sender is PropertyGrid && (sender as PropertyGrid).SelectedPropertyItem != null)
            {
                ShowHelpTopic((((CustomPropertyItem)((sender as PropertyGrid)
                              .SelectedPropertyItem as PropertyItem))
                            .Value as ViewModels.PropertyViewModel).HelpTopic);
            }
            else
            {
                ShowHelpTopic(GetHelpTopic(sender as FrameworkElement));
            }
        }
    }
}
