/*
 * Defines one property-grid entry that stores its value as object and announces changes, plus a
 * generic subclass that exposes that value typed as T. The generic Value hides the base one, but
 * both read and write the same stored field, so a change through either raises the same
 * notification. The generic constructor fills in the display settings and marks the entry as user
 * input.
 */
using WelnoVex.Models;

namespace WelviDor.ViewModels
{
    public class PropertyViewModel<T> : PropertyViewModel
    {
        public new T Value
        {
            // The cast requires base.Value to hold a T; any other object stored through the base
            // property makes this getter throw, and so does null when T is a value type.
            get { return (T)base.Value; }
            set { base.Value = value; }
        }

        public PropertyViewModel(T value, string format, bool showInDatabox, PropertyModel model, bool isShowInDataboxEnabled = false, string unit = "")
        {
            // Assignment goes through the notifying setters, but no handler can be attached yet
            // during construction.
            Value = value;
            Format = format;
            ShowInDatabox = showInDatabox;
            IsShowInDataBoxEnabled = isShowInDataboxEnabled;
            Unit = unit;
            IsUserInput = true;
            Model = model;
        }
    }
}

namespace WelviDor.ViewModels
{
    using System.ComponentModel;

    /// <summary>
    /// One property-grid entry: the shown value with its display settings and the property model
    /// behind it. Changes of Value and ShowInDatabox are announced.
    /// </summary>
    public class PropertyViewModel : INotifyPropertyChanged
    {
        private object _value;
        public object Value
        {
            get { return _value; }
            set
            {
                // The static object.Equals handles null and boxed values, so storing an equal
                // boxed 5 again raises no event.
                if (Equals(_value, value)) return;
                _value = value;
                FirePropertyChanged(nameof(Value));
            }
        }

        private bool _showInDatabox;
        public bool ShowInDatabox
        {
            get { return _showInDatabox; }
            set
            {
                if (_showInDatabox == value) return;
                _showInDatabox = value;
                FirePropertyChanged(nameof(ShowInDatabox));
            }
        }

        public string Format { get; set; }
        public bool IsShowInDataBoxEnabled { get; set; }
        public string Unit { get; set; }
        public bool IsUserInput { get; set; }
        public PropertyModel Model { get; set; }
        public bool IsValidValue { get; set; }
        public bool CanToggleVisibility { get; set; }
        public string Category { get; set; }
        public int PropertyOrder { get; set; }
        public int CategoryOrder { get; set; }
        public string Label { get; set; }
        public string HelpTopic { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string name)
        {
            // With no subscribers the event is skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
