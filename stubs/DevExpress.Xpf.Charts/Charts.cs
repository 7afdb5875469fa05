// Stand-in for the DevExpress WPF chart control (DevExpress.Xpf.Charts): the chart, diagram,
// axis, series, point and constant-line types that the workout-playback chart (StartPlan) builds in
// XAML and updates in code. It keeps what it is given and draws nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// Only Auto and DateTime exist in this stub; the DevExpress enum also has Qualitative and
    /// Numerical.
    /// </summary>
    public enum ScaleType
    {
        Auto,
        DateTime
    }

    public enum ConstantLineTitleAlignment
    {
        Near,
        Far
    }

    /// <summary>
    /// Setting Diagram, adding series or points, or calling Animate shows nothing here, unlike
    /// DevExpress, which renders the diagram's series and constant lines in the control.
    /// </summary>
    public class ChartControl : Control
    {
        public Diagram Diagram { get; set; }

        public bool? CrosshairEnabled { get; set; }

        public CrosshairOptions CrosshairOptions { get; set; } = new CrosshairOptions();

        /// <summary>There is nothing drawn to animate.</summary>
        public void Animate() { }
    }

    public class CrosshairOptions
    {
        public bool ShowCrosshairLabels { get; set; } = true;

        public bool ShowArgumentLine { get; set; } = true;
    }

    public abstract class Diagram : FrameworkContentElement
    {
    }

    [ContentProperty(nameof(Series))]
    public class XYDiagram2D : Diagram
    {
        public AxisX2D AxisX { get; set; } = new AxisX2D();

        public AxisY2D AxisY { get; set; } = new AxisY2D();

        public Collection<Series> Series { get; } = new Collection<Series>();
    }

    public abstract class Axis2D : FrameworkContentElement
    {
        public AxisRange Range { get; set; }

        public double GridSpacing { get; set; }

        public ConstantLineCollection ConstantLinesInFront { get; } = new ConstantLineCollection();

        public ConstantLineCollection ConstantLinesBehind { get; } = new ConstantLineCollection();
    }

    public class AxisX2D : Axis2D
    {
    }

    public class AxisY2D : Axis2D
    {
    }

    public class AxisRange : FrameworkContentElement
    {
        public object MinValue { get; set; }

        public object MaxValue { get; set; }
    }

    public class ConstantLineCollection : ObservableCollection<ConstantLine>
    {
    }

    public class ConstantLine : FrameworkContentElement
    {
        public ConstantLine() { }

        public ConstantLine(object value, string title)
        {
            Value = value;
            Title.Content = title;
        }

        public object Value { get; set; }

        public SolidColorBrush Brush { get; set; }

        public ConstantLineTitle Title { get; set; } = new ConstantLineTitle();
    }

    public class ConstantLineTitle
    {
        public object Content { get; set; }

        public Brush Foreground { get; set; }

        public ConstantLineTitleAlignment Alignment { get; set; } = ConstantLineTitleAlignment.Far;
    }

    public abstract class Series : FrameworkContentElement
    {
        public ScaleType ArgumentScaleType { get; set; }

        public SolidColorBrush Brush { get; set; }

        public SeriesPointCollection Points { get; } = new SeriesPointCollection();
    }

    public class AreaSeries2D : Series
    {
    }

    public class LineSeries2D : Series
    {
    }

    public class SeriesPointCollection : ObservableCollection<SeriesPoint>
    {
    }

    public class SeriesPoint
    {
        public string Argument { get; set; }

        public double Value { get; set; }
    }
}

namespace DevExpress.Charts.Model
{
    /// <summary>Placeholder: the app imports this namespace and uses nothing from it.</summary>
    public static class ChartsModelNamespace
    {
    }
}
