/*
 * Shows a property model in a text box through a two-way binding on VsmField, with the text
 * converted and validated by the WelviDor.Converters classes, and writes it back only when the box
 * loses focus. When VsmField changes, the control moves its PropertyChanged handler from the old
 * model to the new one, gives the model to the validator and works out again whether the box is
 * editable. Each later change to the model refreshes the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WelnoVex.Models;
using WelviDor.Converters;

namespace WelviDor.Controls
{
    /// <summary>
    /// Edits one property model as text with its unit. The model is VsmField, or the DataContext
    /// when that is a property model; calculated fields are read-only.
    /// </summary>
    public class VascoPropertyControl : UserControl
    {
        public static readonly DependencyProperty VsmFieldProperty = DependencyProperty.Register(
            nameof(VsmField), typeof(PropertyModel), typeof(VascoPropertyControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVsmFieldChanged));

        public PropertyModel VsmField
        {
            get { return (PropertyModel)GetValue(VsmFieldProperty); }
            set { SetValue(VsmFieldProperty, value); }
        }

        private readonly TextBox valueBox = new TextBox();
        private readonly PropertyModelToStringValidator validator = new PropertyModelToStringValidator();

        public VascoPropertyControl()
        {
            var binding = new Binding(nameof(VsmField))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                Converter = new PropertyModelToStringConverter(),
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
            binding.ValidationRules.Add(validator);
            valueBox.SetBinding(TextBox.TextProperty, binding);
            // The box is read-only until a model arrives; OnVsmFieldChanged decides from then on.
            valueBox.IsReadOnly = true;
            Content = valueBox;

            // A DataContext that is not a property model leaves VsmField as it was.
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is PropertyModel model)
                    VsmField = model;
            };
        }

        private static void OnVsmFieldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (VascoPropertyControl)d;
            // Unhooking the old model stops it from refreshing this control after it has been
            // replaced.
            if (e.OldValue is PropertyModel oldModel)
                oldModel.PropertyChanged -= control.Model_PropertyChanged;
            var model = e.NewValue as PropertyModel;
            if (model != null)
                model.PropertyChanged += control.Model_PropertyChanged;
            control.validator.PropertyModel = model;
            // The box is editable only for a user-input model that is not a MySelectedList model;
            // a null model also gives read-only.
            control.valueBox.IsReadOnly = model == null || !model.IsUserInput || model is PropertyModel<MySelectedList>;
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The binding's source is the model object itself, which stays the same when its
            // properties change, so the text has to be refreshed by hand.
            valueBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
        }
    }
}
