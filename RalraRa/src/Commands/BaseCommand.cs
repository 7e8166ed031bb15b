using System;
using System.Windows.Input;

namespace RalraRa.Commands
{
    /// <summary>
    /// Base for the ribbon commands. By default a command is enabled only while the active document
    /// is an ZENMEREX document.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        /// <summary>
        /// Visio's window and selection events make the command report that it may have become (un)able to run.
        /// </summary>
        protected BaseCommand()
        {
            Globals.Application.WindowActivated += OnWindowActivated;
            Globals.Application.WindowOpened += OnWindowOpened;
            Globals.Application.WindowChanged += OnWindowChanged;
            Globals.Application.WindowSelectionChanged += OnWindowChanged;
            Globals.Application.BeforeWindowClosed += OnWindowClosed;
        }

        public abstract void Execute(object parameter);

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raising this makes WPF query CanExecute again, for example after the active document has
        /// changed.
        /// </summary>
        public void FireCanExecuteChanged(object sender, EventArgs e)
        {
            CanExecuteChanged?.Invoke(sender, e);
        }

        public void FireCanExecuteChanged(object sender = null)
        {
            FireCanExecuteChanged(sender, EventArgs.Empty);
        }

        public virtual bool CanExecute(object parameter)
        {
            return Utilities.IsVascoDocument(Globals.Application.ActiveDocument);
        }

        /// <summary>
        /// All Visio window handlers only prompt a CanExecute re-query; none of them inspects the
        /// window.
        /// </summary>
        private void OnWindowActivated(Microsoft.Office.Interop.Visio.Window w)
        {
            CanExecuteChanged?.Invoke(null, System.EventArgs.Empty);
        }

        private void OnWindowOpened(Microsoft.Office.Interop.Visio.Window w)
        {
            CanExecuteChanged?.Invoke(null, System.EventArgs.Empty);
        }

        private void OnWindowChanged(Microsoft.Office.Interop.Visio.Window w)
        {
            CanExecuteChanged?.Invoke(null, System.EventArgs.Empty);
        }

        private void OnWindowClosed(Microsoft.Office.Interop.Visio.Window w)
        {
            CanExecuteChanged?.Invoke(null, System.EventArgs.Empty);
        }
    }
}
