using System;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Office.Interop.Visio;
using RalraRa.Shapes;
using WelviDor.ViewModels;
using WelviDor.Views;

namespace RalraRa.Commands
{
    /// <summary>
    /// Execution of Test command
    /// </summary>
    public class Test : ICommand
    {
        /// <inheritdoc />
        public event EventHandler CanExecuteChanged;

        public Test()
        {
            Globals.Application.WindowSelectionChanged += visio_WindowSelectionChanged;
        }

        public bool CanExecute(object parameter)
        {
            // Execute reads the first selected shape.
            return Globals.Application.ActiveWindow != null && Globals.Application.ActiveWindow.Selection.Count > 0;
        }
        
        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            // Visio selection indices start at 1, so sel[1] is the first selected shape.
            var sel = Globals.Application.ActiveWindow.Selection;
            Globals.VascoAddIn.ActivePageController.GetVascoShape(sel[1].Name);

            var vm = new ViewModelBase(Globals.VascoAddIn.ActivePageController.GetVascoModel(sel[1].Name));

            var form = new PropertiesFormContainer {ViewModel = vm};
            // Show keeps the form modeless, so Execute returns while the form stays open.
            form.Show();
        }

        /// <summary>
        /// Event for selection change in a window.
        /// Notifies that the executability of the command may have changed
        /// </summary>
        private void visio_WindowSelectionChanged(Window w)
        {
            // Listeners re-query CanExecute; here it always returns true, and the sender is null.
            CanExecuteChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
