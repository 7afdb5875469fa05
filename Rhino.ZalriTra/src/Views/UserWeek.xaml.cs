/*
 * Shows a week label chosen by a zero-based index: 0 to 3 set txtweek to the first through fourth
 * week text, and any other index leaves the text as the XAML set it. The constructor applies the
 * index once, and BindWeekText can be called again to change it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// UserWeek.xaml 的交互逻辑
    /// </summary>
    public partial class UserWeek : View
    {
        public UserWeek(int index)
        {
            InitializeComponent();
            BindWeekText(index);
        }
        public void BindWeekText(int index)
        {
            switch (index)
            {
                case 0:
                    txtweek.Text = "第一周";
                    break;
                case 1:
                    txtweek.Text = "第二周";
                    break;
                case 2:
                    txtweek.Text = "第三周";
                    break;
                case 3:
                    txtweek.Text = "第四周";
                    break;
                default:
                    break;
            }
        }
    }
}
