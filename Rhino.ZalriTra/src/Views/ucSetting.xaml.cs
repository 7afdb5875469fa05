/*
 * Settings control whose code-behind only loads its XAML and holds no state or handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// ucSetting.xaml 的交互逻辑
    /// </summary>
    public partial class ucSetting : View
    {
        public ucSetting()
        {
            InitializeComponent();
        }
    }
}
