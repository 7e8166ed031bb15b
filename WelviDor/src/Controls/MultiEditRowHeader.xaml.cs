/*
 * Lets a data-grid row header show or hide every property cell in its row at once. Setting ShowAll
 * raises PropertyChanged, and the control listens to its own event, so each assignment finds the
 * enclosing DataGrid. It then sets IsVisible on each PropertyModel in any row whose "Col1" header
 * has the same Id as RowHeader. The RowHeader change callback has an empty body, so the push to
 * the grid happens only through ShowAll.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelviDor.ViewModels;

namespace WelviDor.Controls
{
    /// <summary>
    /// Interaction logic for MultiEditRowHeader.xaml
    /// </summary>
    public partial class MultiEditRowHeader : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Binds two-way by default. Its Id picks which grid rows ShowAll affects.
        /// </summary>
        public static readonly DependencyProperty RowHeaderProperty = DependencyProperty.Register(
            nameof(RowHeader), typeof(MultiPropertiesViewModel.Header), typeof(MultiEditRowHeader),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPropertyRowHeaderChanged));
        public MultiPropertiesViewModel.Header RowHeader
        {
            get { return (MultiPropertiesViewModel.Header)GetValue(RowHeaderProperty); }
            set { SetValue(RowHeaderProperty, value); }
        }

        static void OnPropertyRowHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        bool allVisible;
        public bool ShowAll
        {
            get { return allVisible; }
            set
            {
                // The field must be set before the event is raised, because ToggleVisibility reads
                // allVisible rather than anything in the event args. The setter does not compare
                // with the old value, so assigning the same value pushes it to the rows again.
                allVisible = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ShowAll)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MultiEditRowHeader()
        {
            InitializeComponent();
            // This self-subscription turns every ShowAll assignment into a call to
            // ToggleVisibility.
            PropertyChanged += MultiEditRowHeader_PropertyChanged;
        }

        private void MultiEditRowHeader_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ShowAll):
                    ToggleVisibility(sender);
                    break;
                default:
                    break;
            }
        }

        private void ToggleVisibility(object sender)
        {
            // Expects the control to sit in a ContentPresenter whose Parent is a DataGridCell, and
            // each grid item to be an IDictionary<string, object>. Any other layout makes these
            // casts fail with an exception.
            foreach (var dict in ((TemplatedParent as ContentPresenter).Parent as DataGridCell).TryFindParent<DataGrid>().Items)
            {
                if ((dict as IDictionary<string, object>)["Col1"] is MultiPropertiesViewModel.Header refHeader && refHeader.Id == RowHeader.Id)
                {
                    // Skips the first key and treats each remaining column value as a
                    // PropertyModel to show or hide.
                    foreach (var key in (dict as IDictionary<string, object>).Keys.Skip(1))
                    {
                        var model = (dict as IDictionary<string, object>)[key] as WelnoVex.Models.PropertyModel;
                        model.IsVisible = allVisible;
                    }
                }
            }
        }
    }
}
