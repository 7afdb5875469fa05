/*
 * Plan editor screen whose code-behind only loads its XAML and adds no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// PlanEditView.xaml 的交互逻辑
    /// </summary>
    public partial class PlanEditView : View
    {
        public PlanEditView()
        {
            InitializeComponent();
        }

    }
}
