/*
 * A text box whose watermark shows while the inner TextBox named TextBox is empty. The handlers
 * that track the inner box are attached on Loaded and run once there, so the watermark matches any
 * initial text. Select focuses the inner box and selects all its text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Rhino.ZalriTra.CustomControls
{

    /// <summary>
    /// WaterMarkTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class WaterMarkTextBox
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(WaterMarkTextBox));
        public static readonly DependencyProperty WaterMarkTextProperty = DependencyProperty.Register("WaterMarkText", typeof(string), typeof(WaterMarkTextBox));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(WaterMarkTextBox));

        public WaterMarkTextBox()
        {
            InitializeComponent();
            // Handlers are attached in Loaded. Each Loaded attaches them again.
            Loaded += WaterMarkTextBox_Loaded;
        }

        private void WaterMarkTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox.TextChanged += TextBoxBase_OnTextChanged;
            TextBox.LostKeyboardFocus += TextBox_OnLostKeyboardFocus;
            // Runs the handler once with null arguments, which it never reads, so the initial
            // watermark state is right.
            TextBoxBase_OnTextChanged(TextBox, null);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // This check uses the Text property, not the inner box. Values set through
                // bindings skip this setter and leave the watermark to the inner box's handlers.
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

        public void Select()
        {
            // The work is queued on the dispatcher, so focus and selection happen after the
            // current UI work finishes.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {

                Keyboard.Focus(TextBox);
                // The inner box's text, which is empty rather than null while Text was never set.
                TextBox.Select(0, TextBox.Text.Length);
            }));
        }

        /// <summary>
        /// Refreshes the watermark from the inner box's text when focus leaves.
        /// </summary>
        private void TextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on every edit of the inner box, so the watermark hides as soon as one character is
        /// typed.
        /// </summary>
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
