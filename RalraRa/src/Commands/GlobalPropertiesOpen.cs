/*
 * Opens the general properties dialog for the active page, lets plugins see the form before it is
 * shown, and on close saves the edits, serializes the page model to the page sheet and refreshes
 * every shape's databox.
 */
using RalraRa.Model.Serialization;
using WelviDor.Views;

namespace RalraRa.Commands
{
    public class GlobalPropertiesOpen : BaseCommand
    {
        public GlobalPropertiesOpen()
        {
        }

        public override void Execute(object parameter)
        {
            if (Globals.VascoAddIn?.ActivePageController == null)
                return;

            VASCO.Models.GeneralPropertiesViewModel model =
                new VASCO.Models.GeneralPropertiesViewModel(Globals.VascoAddIn.ActivePageController.Model);
            var form = new GeneralPropertiesForm("General Properties", model);

            Globals.VascoAddIn.plugin_TriggerOnGlobalPropertiesFormOpen(form);
            // Saving runs when ShowDialog returns false or null; a true result leaves the model
            // unsaved.
            if (form.ShowDialog().GetValueOrDefault() == false)
            {
                model.Save();
                VisioShapeSerialization.Serialize(Globals.VascoAddIn.ActivePageController.Model, Globals.Application.ActivePage.PageSheet);
                foreach (var shape in Globals.VascoAddIn.ActivePageController.GetShapes())
                {
                    shape.UpdateDatabox();
                }
            }
        }
    }
}
