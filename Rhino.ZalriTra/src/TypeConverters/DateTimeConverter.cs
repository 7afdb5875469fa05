/*
 * Formats DateTime values as fixed-pattern text for a binding and parses text back; ProvideValue
 * returns the converter itself, so XAML can use it inline without a resource.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Rhino.ZalriTra.TypeConverters
{
    public class DateTimeConverter : MarkupExtension, IValueConverter
    {
        public DateTimeConverter() { }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            }

            // Input that is not a DateTime yields UnsetValue, so the binding falls back to its
            // FallbackValue or the property default.
            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                // Parse uses the current thread culture, not the culture argument, and throws
                // FormatException on text it cannot read.
                return DateTime.Parse(value.ToString());
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
