/*
 * The same watermark logic as WaterMarkTextBox, without Select. The inner TextBox's change and
 * focus-loss handlers, attached on Loaded and run once there, keep the watermark visible only
 * while the inner box is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.CustomControls
{

    /// <summary>
    /// WaterMarkTextBoxForWhite.xaml 的交互逻辑
    /// </summary>
    public partial class WaterMarkTextBoxForWhite
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(WaterMarkTextBoxForWhite));
        public static readonly DependencyProperty WaterMarkTextProperty = DependencyProperty.Register("WaterMarkText", typeof(string), typeof(WaterMarkTextBoxForWhite));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(WaterMarkTextBoxForWhite));

        public WaterMarkTextBoxForWhite()
        {
            InitializeComponent();
            // Handlers are attached in Loaded. Each Loaded attaches them again.
            Loaded += WaterMarkTextBox_Loaded;
        }

        private void WaterMarkTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox.TextChanged += TextBoxBase_OnTextChanged;
            TextBox.LostKeyboardFocus += TextBox_OnLostKeyboardFocus;
            // Runs the handler once with null arguments, which it ignores, so the watermark
            // matches the initial text.
            TextBoxBase_OnTextChanged(TextBox, null);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // This check uses the Text property. Values set through bindings skip this setter
                // and rely on the inner box's handlers.
                TextWatermark.Visibility = string.IsNullOrEmpty(Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string WaterMarkText
        {
            get { return (string)GetValue(WaterMarkTextProperty); }
            set { SetValue(WaterMarkTextProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        /// <summary>
        /// Refreshes the watermark from the inner box's text when focus leaves.
        /// </summary>
        private void TextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on every edit of the inner box, so the watermark hides once any text exists.
        /// </summary>
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
