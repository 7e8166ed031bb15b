/*
 * Converts between property models and the text shown in WPF edit fields, with a validation rule
 * that checks typed text before it is written back. PropertyModelToStringConverter.Convert formats
 * a model's value with the number format and unit from its VsmFieldDefinition, and it remembers
 * the model. ConvertBack parses edited text by the same unit rules and writes the result into that
 * remembered model, so Convert must run first on the same instance. Separate converters turn time
 * spans into "value unit" text in seconds, minutes or hours, turn "R,G,B" text into colors, and
 * map operator enums to and from text.
 */
namespace WelviDor.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using GalneVik.Utilities;
    using WelnoVex.Data;
    using WelnoVex.Models;
    using WelviDor.Config;

    /// <summary>
    /// Checks typed text against the value type of PropertyModel without changing the model, using
    /// the same parsing steps as PropertyModelToStringConverter.ConvertBack.
    /// </summary>
    public class PropertyModelToStringValidator : ValidationRule
    {
        public PropertyModel PropertyModel
        {
            get;
            set;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string enteredText = value.ToString();

            VsmFieldDefinition fieldDef = (PropertyModel?.FieldDefinition as VsmFieldDefinition);
            string unit = fieldDef?.Unit;

            // When the field has a unit, its formatted form is removed from text that ends with
            // it, so a value typed back with its unit still parses: if the formatted unit is U,
            // "12.5 U" becomes "12.5". Replace removes every occurrence, not only the trailing
            // one.
            if (unit != "")
            {
                unit = BaseUnit.Format(unit); // Convert ^3 to superscript
                if (enteredText.EndsWith(unit))
                {
                    enteredText = enteredText.Replace(unit, "");
                }

                enteredText = enteredText.Trim();
            }

            // The exact runtime type is compared, so a subclass of one of these PropertyModel
            // types falls through to the NotSupportedException below.
            if (PropertyModel.GetType() == typeof(PropertyModel<double>))
            {
                double d;
                bool success = double.TryParse(enteredText, out d);
                if (success)
                {
                    if (unit == "%")
                    {
                        d = d / 100;
                    }
                }
                else if (enteredText != "")
                {
                    // Reached only for non-empty text that does not parse; empty text passes, and
                    // ConvertBack stores it as NaN.
                    return new ValidationResult(false,
                      "Please enter a valid number");
                }
            }
            else if (PropertyModel.GetType() == typeof(PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>))
            {
                ZenmerexTimeSpan parsedValue = new ZenmerexTimeSpan();
                if (ZenmerexTimeSpan.ParseFromString(enteredText, out parsedValue, unit))
                {

                }
                else if (enteredText != "")
                {
                    // Empty text passes here too; ConvertBack stores it as a span built from NaN.
                    return new ValidationResult(false,
                      "Please enter a valid time");
                }
            }
            else if (PropertyModel.GetType() == typeof(PropertyModel<int>))
            {
                int i;
                bool success = int.TryParse(enteredText, out i);
                // Unlike the double and time cases, empty text fails here as well, since
                // int.TryParse rejects it.
                if (!success)
                {
                    return new ValidationResult(false, "Please enter a valid integer");
                }
            }
            else if (PropertyModel.GetType() == typeof(PropertyModel<string>))
            {

            }
            else
            {
                // Any other model type throws, including PropertyModel<MySelectedList>, which
                // Convert can still display.
                throw new NotSupportedException();
            }

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Two-way converter between a PropertyModel and its display text. The model seen by Convert is
    /// kept so that ConvertBack can update it in place and return the same object.
    /// </summary>
    public class PropertyModelToStringConverter : IValueConverter
    {
        /// <summary>
        /// Set on every Convert call, to null when the value is not a PropertyModel. ConvertBack
        /// reads it, so one instance bound to several models writes into whichever model was
        /// converted last.
        /// </summary>
        private PropertyModel propertyModel;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            propertyModel = value as PropertyModel;

            // Null shows as empty text. A non-null value that is not a PropertyModel gets past
            // this check, matches no type branch and yields null at the end.
            if (value == null)
            {
                return "";
            }

            VsmFieldDefinition fieldDef = (propertyModel?.FieldDefinition as VsmFieldDefinition);
            string unit = fieldDef?.Unit;
            // A missing unit and "%" both show no unit, so the text holds only the number.
            if (unit == null || unit == "%")
            {
                unit = "";
            }
            else
            {
                unit = BaseUnit.Format(unit); // Convert ^3 to superscript
            }

            // Without a field definition or format string, the "0" pattern rounds values to whole
            // numbers.
            string format = fieldDef?.PropertyForm?.Format ?? "0";

            if (propertyModel is PropertyModel<double>)
            {
                double d = ((PropertyModel<double>)propertyModel).Value;
                if (!double.IsNaN(d))
                {
                    // Trim drops the trailing space when the unit is empty: 2.5 with format "0.0"
                    // and no unit gives "2.5".
                    return (string.Format("{0:" + format + "}", d) + " " + unit).Trim();
                }
                else
                {
                    // NaN marks an empty value and shows as the unit alone, or as empty text. Once
                    // the unit is stripped, ConvertBack turns that empty text back into NaN.
                    return unit;
                }
            }
            else if (propertyModel is PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>)
            {
                ZenmerexTimeSpan obj = ((PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>)propertyModel).Value;

                // Time fields with no unit, including "%", are shown in seconds. Unlike the number
                // cases the result is not trimmed, so a span whose Seconds is 5, with format "0",
                // gives "5 s".
                if (unit == "")
                {
                    unit = "s";
                }

                if (unit == "s")
                {
                    return string.Format("{0:" + format + "}", obj.Seconds) + " " + unit;
                }
                else if (unit == "min")
                {
                    return string.Format("{0:" + format + "}", obj.Minutes) + " " + unit;
                }
                else if (unit == "h")
                {
                    return string.Format("{0:" + format + "}", obj.Hours) + " " + unit;
                }
                else
                {
                    // Any other unit throws, so a time field's unit must read s, min or h after
                    // formatting.
                    throw new InvalidOperationException("This Time format is not supported!");
                }
            }
            else if (propertyModel is PropertyModel<int>)
            {
                int i = ((PropertyModel<int>)propertyModel).Value;
                return (string.Format("{0:" + format + "}", i) + " " + unit).Trim();
            }
            else if (propertyModel is PropertyModel<string>)
            {
                return ((PropertyModel<string>)propertyModel).Value;
            }
            else if (propertyModel is PropertyModel<WelnoVex.Models.MySelectedList>)
            {
                // Lists show only the selected item's display name; ConvertBack has no branch for
                // them.
                return ((PropertyModel<WelnoVex.Models.MySelectedList>)propertyModel).Value.SelectedItemDisplayName;
            }

            // Reached for null models and for any value type without a branch above.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses the edited text by the same unit rules as the validator and writes the result
            // into the model remembered from Convert.
            string enteredText = value.ToString();
            object result = null;

            VsmFieldDefinition fieldDef = (propertyModel?.FieldDefinition as VsmFieldDefinition);

            string unit = fieldDef?.Unit;

            if (unit != "")
            {
                unit = BaseUnit.Format(unit); // Convert ^3 to superscript
                if (enteredText.EndsWith(unit))
                {
                    enteredText = enteredText.Replace(unit, "");
                }

                enteredText = enteredText.Trim();
            }

            if (propertyModel.GetType() == typeof(PropertyModel<double>))
            {
                double d;
                bool success = double.TryParse(enteredText, out d);
                if (success)
                {
                    result = d;

                    // When the unit still reads "%" after formatting, typed percentages are stored
                    // as fractions: "50" becomes 0.5.
                    if (unit == "%")
                    {
                        result = d / 100;
                    }
                }
                else if (enteredText == "")
                {
                    // Empty text clears the value to NaN, the same marker that Convert shows as
                    // blank.
                    result = double.NaN;
                }
            }
            else if (propertyModel.GetType() == typeof(PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>))
            {
                ZenmerexTimeSpan parsedValue = new ZenmerexTimeSpan();
                if (ZenmerexTimeSpan.ParseFromString(enteredText, out parsedValue, unit))
                {
                    result = parsedValue;
                }
                else if (enteredText == "")
                {
                    // A span built from NaN marks an empty time.
                    result = new WelnoVex.Data.ZenmerexTimeSpan(double.NaN);
                }
            }
            else if (propertyModel.GetType() == typeof(PropertyModel<int>))
            {
                int i;
                bool success = int.TryParse(enteredText, out i);
                // Empty or unparseable text leaves result null, which throws below.
                if (success)
                {
                    result = i;
                }
            }
            else if (propertyModel.GetType() == typeof(PropertyModel<string>))
            {
                result = enteredText;
            }
            else
            {
                throw new NotSupportedException("Cannot convert to " + targetType.ToString() + "!");
            }

            // Any parse failure leaves result null and throws instead of writing, so the model
            // keeps its old value.
            if (result != null)
            {
                propertyModel.SetObjValue(result);
            }
            else
            {
                throw new NotSupportedException("Cannot convert to " + targetType.ToString() + "!");
            }

            // Returns the same model object, now holding the parsed value, as the new source
            // value.
            return propertyModel;
        }
    }

    /// <summary>
    /// Convert turns "R,G,B" text into a Color, and ConvertBack does the reverse.
    /// "255,128,0" gives Color(255,128,0). Each part must be 0 to 255, extra parts are ignored, and
    /// fewer than three throw.
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] rgb = value.ToString().Split(',');
            byte red = byte.Parse(rgb[0]);
            byte green = byte.Parse(rgb[1]);
            byte blue = byte.Parse(rgb[2]);
            return Color.FromRgb(red, green, blue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = (Color)value;
            return string.Format("{0},{1},{2}", color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// Formats a raw double from the first binding value as a time in the unit of the
    /// VsmFieldDefinition given as the second value, and parses edited text back into those two
    /// values.
    /// </summary>
    public class MultiVascoTimeSpanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Set by Convert and returned unchanged as the second value of ConvertBack, so ConvertBack
        /// depends on an earlier Convert on this instance.
        /// </summary>
        public VsmFieldDefinition usedFieldDefinition { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The first value is unboxed as double, so a boxed int or a string there throws
            // InvalidCastException.
            ZenmerexTimeSpan obj = new ZenmerexTimeSpan((double)values[0]);

            VsmFieldDefinition fieldDef = values[1] as VsmFieldDefinition;
            usedFieldDefinition = fieldDef;
            // The unit is used as given, with no default to seconds and no BaseUnit formatting.
            string unit = fieldDef.Unit;
            string format = fieldDef.PropertyForm.Format;

            if (unit == "s")
            {
                return string.Format("{0:" + format + "}", obj.Seconds) + " " + unit;
            }
            else if (unit == "min")
            {
                return string.Format("{0:" + format + "}", obj.Minutes) + " " + unit;
            }
            else if (unit == "h")
            {
                return string.Format("{0:" + format + "}", obj.Hours) + " " + unit;
            }
            else
            {
                throw new InvalidOperationException("This Time format is not supported!");
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            List<object> results = new List<object>();

            ZenmerexTimeSpan time = null;

            // The unit for parsing comes from the converter parameter, not from
            // usedFieldDefinition.
            VsmFieldDefinition fieldDef = parameter as VsmFieldDefinition;
            ZenmerexTimeSpan parsedValue = new ZenmerexTimeSpan();
            if (ZenmerexTimeSpan.ParseFromString(value.ToString(), out parsedValue, fieldDef?.Unit))
            {
                time = parsedValue;
            }
            else if (value.ToString() == "")
            {
                // Empty text becomes a NaN span through the conversion from double.
                time = double.NaN;
            }
            else
            {
                // Null tells the binding that the text cannot be converted.
                return null;
            }

            // The order matches the values Convert reads: seconds first, then the field
            // definition.
            results.Add(time.Seconds);
            results.Add(usedFieldDefinition);

            return results.ToArray();
        }
    }

    /// <summary>
    /// Shows a time, given as a ZenmerexTimeSpan or as a number, in the unit of the
    /// VsmFieldDefinition passed as the converter parameter.
    /// </summary>
    public class VascoTimeSpanToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In time variables both given as strings or double are possible
            // Therefore, they are converted in a ZenmerexTimeSpan first
            ZenmerexTimeSpan vTime = value as WelnoVex.Data.ZenmerexTimeSpan;
            if (vTime == null)
            {
                // double.Parse here uses the thread's current culture, not the culture argument,
                // and throws on text that does not parse.
                vTime = new ZenmerexTimeSpan(double.Parse(value.ToString()));
            }
            VsmFieldDefinition fieldDef = parameter as VsmFieldDefinition;

            // With no field definition the text is in seconds with format "0". With one, its unit
            // must be s, min or h, or the call throws.
            string unit = "s";
            string format = "0";
            if (fieldDef != null)
            {
                unit = fieldDef.Unit;
                format = fieldDef.PropertyForm.Format;
            }

            if (unit == "s")
            {
                return string.Format("{0:" + format + "}", vTime.Seconds) + " " + unit;
            }
            else if (unit == "min")
            {
                return string.Format("{0:" + format + "}", vTime.Minutes) + " " + unit;
            }
            else if (unit == "h")
            {
                return string.Format("{0:" + format + "}", vTime.Hours) + " " + unit;
            }
            else
            {
                throw new InvalidOperationException("This Time format is not supported!");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ZenmerexTimeSpan time = null;

            VsmFieldDefinition fieldDef = parameter as VsmFieldDefinition;

            ZenmerexTimeSpan parsedValue = new ZenmerexTimeSpan();
            if (ZenmerexTimeSpan.ParseFromString(value.ToString(), out parsedValue, fieldDef?.Unit))
            {
                time = parsedValue;
            }
            else if (value.ToString() == "")
            {
                time = double.NaN;
            }
            else
            {
                // UnsetValue tells the binding that the text cannot be converted.
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // A double target gets the number of seconds; any other target gets the span itself.
            if (targetType == typeof(double))
            {
                return time.Seconds;
            }

            return time;
        }
    }

    /// <summary>
    /// Passes the enum to EnumEx.GetDescription for display and maps edited text back with
    /// EnumEx.GetValueFromDescription, always as an OperatorType whatever enum was shown.
    /// </summary>
    public class ReferenceValueOperatorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EnumEx.GetDescription(value as Enum);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EnumEx.GetValueFromDescription<WelnoVex.Models.TechnologyModel.OperatorType>(value.ToString());
        }
    }
}
