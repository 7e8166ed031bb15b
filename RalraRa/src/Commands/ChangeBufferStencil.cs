using RalraRa.Shapes;
using WelnoVex.Models;

namespace RalraRa.Commands
{
    /// <summary>
    /// Execution of toggle buffer shape command
    /// 
    /// This function replaces the buffer stencil with a new one
    /// </summary>
    public class ChangeBufferStencil : BaseCommand
    {
        /// <summary>
        /// Creates the command based on the given parameters
        /// </summary>
        public ChangeBufferStencil()
        {
        }

        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter))
            {
                return false;
            }
            
            var sel = Globals.Application.ActiveWindow?.Selection;
            // Only a single selected shape qualifies; with one shape, sel[1] is that shape because
            // Visio indices start at 1.
            if (sel != null && sel.Count == 1)
            {
                var singleVS = Globals.VascoAddIn?.ActivePageController?.GetVascoShape(sel[1].Name);
                // A shape the page controller does not know gives null here and so returns false.
                if (singleVS?.Model is BufferModel)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Executes the ChangeBufferStencil command
        /// </summary>
        public override void Execute(object parameter)
        {
            // Checking again covers direct calls, so the lookups below can assume exactly one
            // selected buffer.
            if (!CanExecute(parameter))
            {
                return;
            }
            
            var sel = Globals.Application.ActiveWindow.Selection;
            var vs = Globals.VascoAddIn.ActivePageController.GetVascoShape(sel[1].Name);
            _ = vs.Stencil;
            // A parameter that is not a string becomes null.
            var newStencilName = parameter as string;
           
            vs.ExchangeStencil(newStencilName);
            
            // Make fake shape selection to refresh the property editor
            Events.FireShapeSelectEvent(vs.Shape);
        }
    }
}
