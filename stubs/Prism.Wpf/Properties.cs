// Replacement for Prism.Wpf: declares the XAML namespace http://prismlibrary.com/ for its types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
