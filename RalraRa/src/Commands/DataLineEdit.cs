/*
 * Edits the active page's visible data lines in a modal dialog: it drops entries whose ids match
 * no data line on the page, shows the form on that list, then writes the page model to the page
 * sheet and refreshes the data line manager.
 */
using System.Linq;
using WelnoVex.Models;
using RalraRa.Model.DataLines;
using RalraRa.Model.Serialization;
using WelviDor.Views;

namespace RalraRa.Commands
{
    public class DataLineEdit : BaseCommand
    {
        public DataLineEdit()
        {
        }

        public override void Execute(object parameter)
        {
            PropertyModel<System.Collections.Generic.List<WelnoVex.Models.DataLineModel>> DataLines =
                Globals.VascoAddIn?.ActivePageController?.Model.DataLinesVisible;
            if (DataLines == null) return;
            var dataLinesOnPage = DataLineManager.Instance.getDataLines();
            //remove models which are not in page dataLines
            for (int i = DataLines.Value.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps RemoveAt from shifting entries not yet checked;
                // SingleOrDefault throws if two page data lines share the id.
                if (dataLinesOnPage.SingleOrDefault(x => x.DataLineID == DataLines.Value[i].DataLineId.Value) == null)
                {
                    DataLines.Value.RemoveAt(i);
                }
            }
            var form = new DataLineForm(DataLines) {Width = 250, Height = 330};
            form.ShowDialog();
            VisioShapeSerialization.Serialize(Globals.VascoAddIn.ActivePageController.Model, Globals.Application.ActivePage.PageSheet);
            DataLineManager.Instance.UpdateDataLines();
        }
    }
}
