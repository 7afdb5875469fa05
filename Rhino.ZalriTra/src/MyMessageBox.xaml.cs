/*
 * Replaces the system message box with a styled modal window. The static Show builds one, fills in
 * the title, message and button labels, and makes the main window its owner. It then shows the box
 * modally and returns the ShowDialog result. Each button sets DialogResult and also the static
 * LastResult before closing.
 */
using Microsoft.AppCenter.Analytics;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Rhino.ZalriTra {
    /// <summary>
    /// MyMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MyMessageBox : Window {
        public MyMessageBox() {
            InitializeComponent();
        }
        /// <summary>
        /// This hides Window.Title; it sets the text of the lblTitle element, not the window
        /// caption.
        /// </summary>
        public string Title {
            get {
                return lblTitle.Text;
            }
            set {
                lblTitle.Text = value;
            }
        }
        public string Message {
            get {
                return txtPlanname.Text;
            }
            set {
                txtPlanname.Text = value;
            }
        }

        public string btnname{
            get{
                return btnName.Content.ToString();
            }
            set{
                btnName.Content = value; 
            }
        }

        public string btnCancelLabel {
            get {
                return bdNo.Content.ToString();
            }
            set {
                bdNo.Content = value;
            }
        }
        /// <summary>
        /// A single static value shared by every box. Closing a box without either button leaves
        /// the previous value in place.
        /// </summary>
        public static bool LastResult {
            get;
            set;
        }
        /// <summary>
        /// The short form uses the localized tips title and submit label and hides the cancel
        /// button.
        /// </summary>
        public static bool? Show(string msg) {
            return Show(View.GetLang("Common.Tips"), msg, View.GetLang("Common.SubmitBtn"),true);
        }

        public static bool? Show(string title, string msg, string btnname,bool hideCancelBtn=false,string cancelText="") {
            MyMessageBox msgBox = new MyMessageBox();
            msgBox.Title = title;
            msgBox.Message = msg;
            msgBox.btnname = btnname;
            // A blank or whitespace cancelText falls back to the localized cancel label.
            msgBox.btnCancelLabel = string.IsNullOrWhiteSpace(cancelText) ? View.GetLang("Common.CancelBtn") : cancelText;
            // Owned windows stay above their owner.
            msgBox.Owner = MainWindow.getInstance();
            msgBox.ShowInTaskbar = false;

            if (hideCancelBtn) {
                msgBox.bdNo.Visibility = Visibility.Collapsed;
            }

            // Returns true after the confirm button and false after the cancel button.
            return msgBox.ShowDialog();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e) {
            // Marks the routed event handled so it does not bubble to parent elements.
            e.Handled = true;
            this.DialogResult = true;
            LastResult = true;
            Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            this.DialogResult = false;
            LastResult = false;
            Close();
        }
    }
}
