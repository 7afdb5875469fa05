// Replacement for Prism.Wpf's Prism.Mvvm.ViewModelLocator: the AutoWireViewModel attached property.
using System.Windows;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator),
                new PropertyMetadata(null, AutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool?)e.NewValue == true)
            {
                ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
            }
        }

        /// <summary>
        /// Wires a view made by the bootstrap or by navigation, unless it has a DataContext already
        /// or its XAML set AutoWireViewModel either way.
        /// </summary>
        internal static void AutoWireIfUnset(object view)
        {
            if (view is FrameworkElement element && element.DataContext == null && GetAutoWireViewModel(element) == null)
            {
                SetAutoWireViewModel(element, true);
            }
        }
    }
}
