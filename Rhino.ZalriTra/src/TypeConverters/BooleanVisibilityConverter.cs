/*
 * Maps a nullable bool to one of three caller-chosen objects for a binding, and maps a bound value
 * back to true only when it equals TrueValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Rhino.ZalriTra.TypeConverters
{
    public class BooleanVisibilityConverter:IValueConverter
    {
        public object FalseValue { get; set; }

        public object NullValue { get; set; }

        public object TrueValue { get; set; }

        /// <summary>
        /// Any non-null value must be a boxed bool, because it is unboxed with a cast; any other
        /// type throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // 如果值为空，则返回NullValue指定的内容
                return this.NullValue;
            }
            else if (!(bool)value)
            {
                // 如果值为假，则返回FalseValue指定的内容
                return this.FalseValue;
            }
            else
            {
                // 值为真时，返回TrueValue指定的内容
                return this.TrueValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The round trip is lossy: anything not equal to TrueValue, including FalseValue and a
            // non-null NullValue, comes back as false, and only null yields null.
            if (value == null)
            {
                // 值为空，则返回空
                return null;
            }
            else
            {
                // 将值和TrueValue进行比较，如果相等则返回true，否则返回false
                return object.Equals(this.TrueValue, value);
            }
        }
    }
}
