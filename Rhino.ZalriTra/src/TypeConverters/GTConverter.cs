/*
 * A WPF converter that tests a bound number against Start and End: with 10 and 20 it gives true
 * for 10 and 20.5 and false for 21. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rhino.ZalriTra.TypeConverters
{
    /// <summary>
    /// True when the number lies between Start and End, both included.
    /// </summary>
    public class GTConverter : IValueConverter
    {
        public int Start { get; set; }

        public int End { get; set; }

        public GTConverter(int start, int end)
        {
            Start = start;
            End = end;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Strings are parsed with the binding's culture, and null becomes 0.
            var number = System.Convert.ToDouble(value, culture);
            return number >= Start && number <= End;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
