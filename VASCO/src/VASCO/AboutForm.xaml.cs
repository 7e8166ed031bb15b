using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace VASCO
{
    public partial class AboutForm : Window
    {
        public AboutForm()
        {
            InitializeComponent();
            VascoVersion.Text = "Version: " + Globals.ThisAddIn.VascoAddIn.Version;
            copyRight.Text = "(c) Bravavex Austria Research GmbH " + DateTime.Now.Year;
            var licText = new System.Text.StringBuilder();
            using (TextWriter textWriter = new StringWriter(licText))
            {
                using (XmlTextWriter writer = new XmlTextWriter(textWriter))
                {
                    writer.Formatting = Formatting.Indented;
                    // When no licence is loaded, nothing is written and the licence box stays
                    // empty.
                    Globals.ThisAddIn.VascoAddIn.Licence?.Save(writer);
                }

            }

            Licence.Text = licText.ToString();
            try
            {

                // The page is looked up in the executing assembly's folder, found by turning its
                // CodeBase URI into a local path.
                using (StreamReader sr = new StreamReader(Path.Combine(
                    Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath),
                    "about.html")))
                {
                    string messagestext = sr.ReadToEnd();
                    this.Messages.NavigateToString(messagestext);
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file, shows the exception message in the browser
                // instead of throwing.
                this.Messages.NavigateToString("<html><body>Something went wrong while loading the file: " +
                                              e.Message + "</body></html>");
            }
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
