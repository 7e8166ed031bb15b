using WelnoVex.Models;

namespace WelviDor.ViewModels
{
    public class PropertyViewModel<T> : PropertyViewModel
    {
        /// <summary>
        /// Hides the untyped base Value; the cast throws if the base holds a value of another type.
        /// </summary>
        public new T Value
        {
            get { return (T)base.Value; }
            set { base.Value = value; }
        }

        /// <summary>
        /// Every instance starts as user input and is tied to the given property model.
        /// </summary>
        public PropertyViewModel(T value, string format, bool showInDatabox, PropertyModel model, bool isShowInDataboxEnabled = false, string unit = "")
        {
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
