/*
 * Runs a topmost progress window at a given screen position, with a bar, heading, detail text and
 * an elapsed-time clock. Callers report progress through InvokeProgress, which raises the Loading
 * event; the constructor subscribes a handler that passes the values on to Update. Update hands
 * the work to the window's dispatcher, so reports may come from another thread. A one-second timer
 * refreshes the clock from a stopwatch started at construction and stops when the window closes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace WelviDor.Views
{
    /// <summary>
    /// Interaction logic for ProgressForm.xaml
    /// </summary>
    public partial class ProgressForm : Window
    {
        public event EventHandler<ProgressEventArgs> Loading;
        public EventHandler<ProgressEventArgs> callback;

        public ProgressForm(int top, int left, string title)
        {
            InitializeComponent();
            var sw = new Stopwatch();
            sw.Start();
            // Ticks every second on this window's dispatcher, so the label is set on the UI
            // thread, showing hours, minutes and seconds.
            DispatcherTimer timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, delegate
            {
                TimeRunning.Content = sw.Elapsed.ToString(@"hh\:mm\:ss");

            }, this.Dispatcher);

            Top = top;
            Left = left;
            this.Topmost = true;

            callback = delegate (object sender, ProgressEventArgs e)
            {
                Update(e.Count, e.Current, e.Header, e.Detail);
            };

            Loading += callback;
            this.Title = title;
            timer.Start();
            Closed += (s, e) => timer.Stop();
        }
        ~ProgressForm()
        {
            Loading -= callback;
        }
        public void InvokeProgress(object sender, ProgressEventArgs args)
        {
            Loading(sender, args);
        }

        private static Action EmptyDelegate = delegate () { };
        public void Update(double count, double current, string header , string detail)
        {
            // Invoke waits until the UI thread has run the delegate at Background priority before
            // it returns to the caller.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
        delegate ()
        {
            if (detail != null)
            {
                this.Detail.Content = detail;

            }
            if (header != null)
            {
                this.Heading.Content = header;
            }
            ProgressBar.Maximum = count ;
            ProgressBar.Value = current ;
        }));
        }


        /// <summary>
        /// Makes the host application's main window the owner, so the form stays above it.
        /// </summary>
        public void SetWPFOwner()
        {
            new WindowInteropHelper(this).Owner = Process.GetCurrentProcess().MainWindowHandle;
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
