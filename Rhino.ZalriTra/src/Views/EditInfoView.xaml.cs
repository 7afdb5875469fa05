/*
 * Code-behind for the profile edit view, which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Prism.Ioc;
using Rhino.ZalriTra.CefGis.Units;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// EditInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class EditInfoView : View
    {       
        public EditInfoView()
        {
            InitializeComponent();    

        }
    }
}
