/*
 * Lets XAML create a GTConverter inline from its Start and End values; each ProvideValue call
 * returns a new converter.
 */
using System;
using System.Windows.Markup;

namespace Rhino.ZalriTra.TypeConverters
{
    public class GTConverterExtension : MarkupExtension
    {
        public int Start { get; set; }

        public int End { get; set; }


        /// <summary>
        /// Lets XAML set Start and End as named properties.
        /// </summary>
        public GTConverterExtension()
        {
        }
        public GTConverterExtension(int start, int end)
        {
            Start = start;
            End = end;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new GTConverter(Start, End);
        }
    }
}
