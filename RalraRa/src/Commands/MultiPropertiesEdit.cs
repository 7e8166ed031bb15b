/*
 * Opens a modal property editor with three tabs, one each for the processes, buffers and internal
 * flows on the active page. Each tab is a MultiEditControl over a MultiPropertiesViewModel built
 * from the models of the page's shapes of one model type. Nothing opens when the add-in global is
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalraRa.Shapes;
using WelnoVex.Models;
using WelviDor.Controls;
using WelviDor.ViewModels;
using WelviDor.Views;

namespace RalraRa.Commands
{
    /// <summary>
    /// Execution of the edit multiple properties command
    /// </summary>
    public class MultiPropertiesEdit : BaseCommand
    {
        public MultiPropertiesEdit()
        {
        }

        /// <summary>
        /// Executes the edit multiple properties command
        ///
        /// This function retrieves some VascoShapes and opens the multiple properties property editor with it.
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            // Bail out before building the form, because every tab reads the active page
            // controller through this global.
            if (Globals.VascoAddIn == null)
            {
                return;
            }
            var form = new PropertiesFormContainer();
            
            // Take the Model of each shape that GetShapes<ProcessModel>() returns, and pair that
            // list with a one-element type list naming the same model type.
            var processControl = new MultiEditControl( new MultiPropertiesViewModel( Globals.VascoAddIn.ActivePageController.GetShapes<ProcessModel>().Select(ps => ps.Model).ToList( ), new List<System.Type> { typeof(ProcessModel) } ));
            form.AddTab("Processes", processControl);
            var bufferControl = new MultiEditControl(new MultiPropertiesViewModel(Globals.VascoAddIn.ActivePageController.GetShapes<BufferModel>().Select(ps => ps.Model).ToList(), new List<System.Type> {typeof(BufferModel)}));
            form.AddTab("Buffers", bufferControl);
            var ifsControl = new MultiEditControl(new MultiPropertiesViewModel(Globals.VascoAddIn.ActivePageController.GetShapes<InternalFlowModel>().Select(ps => ps.Model).ToList(), new List<System.Type> { typeof(InternalFlowModel) }));
            form.AddTab("Internal flows", ifsControl);
            
            form.Text = "Property Editor Advanced";
            // ShowDialog blocks, so Execute returns only after the user closes the editor.
            form.ShowDialog();
        }
    }
}
