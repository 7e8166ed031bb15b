using Microsoft.Office.Interop.Visio;
using RalraRa.Shapes;
using WelnoVex.Models;

namespace RalraRa.Commands
{
    /// <summary>
    /// Execution of the toggle internal flow push/pull command
    /// 
    /// This function toggles the push and pull visualization of an internal flow
    /// </summary>
    public class ToggleInternalFlowPushPullCommand : BaseCommand
    { 
        /// <summary>
        /// Creates the push pull command
        /// </summary>
        public ToggleInternalFlowPushPullCommand()
        {
        }
        
        /// <summary>
        /// Determines if the command can be executed or that a selection has to be made first
        /// </summary>
        /// <param name="parameter">Not used</param>
        /// <returns>If command can be executed</returns>
        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter))
            {
                return false;
            }
            var sel = Globals.Application.ActiveWindow?.Selection;
            // Only a single selected shape qualifies, which makes sel[1] the flow.
            if (sel != null && sel.Count == 1)
            {
                var singleVS = Globals.VascoAddIn?.ActivePageController?.GetVascoShape(sel[1].Name);
                if (singleVS?.Model is InternalFlowModel)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Executes the push pull command
        /// </summary>
        public override void Execute(object parameter)
        {
            // Checking again covers direct calls, so the lookup below can assume exactly one
            // selected internal flow.
            if (!CanExecute(parameter))
            {
                return;
            }
            var sel = Globals.Application.ActiveWindow.Selection;
            var ifStencil = Globals.VascoAddIn.ActivePageController.GetVascoShape(sel[1].Name).Stencil;

            // The formula text must match exactly; any other formula, including a plain number,
            // counts as pull and is switched to push.
            if (ifStencil.CellsSRC[(short) VisSectionIndices.visSectionObject, (short) VisRowIndices.visRowFill, (short) VisCellIndices.visFillPattern].FormulaU == "USE(\"PUSH\")")
            {
                // FormulaForceU writes the formula even into a cell protected by GUARD.
                ifStencil.CellsSRC[(short) VisSectionIndices.visSectionObject, (short) VisRowIndices.visRowFill, (short) VisCellIndices.visFillPattern].FormulaForceU = "1";
            }
            else
            {
                ifStencil.CellsSRC[(short) VisSectionIndices.visSectionObject, (short) VisRowIndices.visRowFill, (short) VisCellIndices.visFillPattern].FormulaForceU = "USE(\"PUSH\")";
            }
        }
    }
}
