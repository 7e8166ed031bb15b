/*
 * Creates a new document from the ZENMEREX.vstx template in the add-in's Template folder; unlike
 * the base rule, it is enabled whenever that file exists, whatever document is active.
 */
using System.IO;

namespace RalraRa.Commands
{
    public class NewZenmerexDocument : BaseCommand
    {
        private string TemplateFilename
        {
            get
            {
                string path = Path.Combine(Globals.VascoAddIn.AssemblyPath, "Template", "ZENMEREX.vstx");
                // The prefix is stripped so File.Exists sees a plain path; a missing file yields
                // null.
                path = path.Replace("file:\\", "");
                return File.Exists(path) ? path : null;
            }
        }

        public override bool CanExecute(object parameter)
        {
            return TemplateFilename != null;
        }

        public NewZenmerexDocument()
        {
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;

            Globals.Application.Documents.Add(TemplateFilename);
        }
    }
}
