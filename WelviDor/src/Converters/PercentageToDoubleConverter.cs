namespace WelviDor.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Shows a fraction as a percentage number (0.25 as 25) and stores an entered percentage as a
    /// fraction.
    /// </summary>
    public class PercentageToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value) * 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return double.Parse(value.ToString(), culture) / 100;
        }
    }
}
