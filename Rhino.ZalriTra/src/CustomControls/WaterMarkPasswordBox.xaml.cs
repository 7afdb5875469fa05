/*
 * Wraps a PasswordBox named TextBox, shows a watermark while it is empty, and mirrors the password
 * into the Text dependency property so it can be bound. Typing goes through OnPasswordChanged,
 * which raises PasswordChanged, updates the watermark and writes Text. Writing Text, in code or
 * through the property-changed callback, pushes the value into the inner box only when it differs,
 * which ends the loop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Rhino.ZalriTra.CustomControls
{

    /// <summary>
    /// WaterMarkPasswordBox.xaml 的交互逻辑
    /// </summary>
    public partial class WaterMarkPasswordBox
    {
        /// <summary>
        /// The callback re-enters the Text setter whenever the property changes. This covers
        /// bindings, which skip the CLR wrapper.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(WaterMarkPasswordBox), new PropertyMetadata("", onValuePropertyChangedCallback));

        public static readonly DependencyProperty WaterMarkTextProperty = DependencyProperty.Register("WaterMarkText", typeof(string), typeof(WaterMarkPasswordBox));

        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(WaterMarkPasswordBox));

        /// <summary>
        /// PasswordChanged is a public delegate field, not an event. A plain assignment from
        /// outside replaces any earlier handler.
        /// </summary>
        public RoutedEventHandler PasswordChanged;

        public WaterMarkPasswordBox()
        {
            InitializeComponent();
            TextBox.PasswordChanged += (s, e) => OnPasswordChanged(e);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);

                // Setting Password raises PasswordChanged, which writes Text again. This check
                // stops the cycle. Example: binding sets "abc", the callback calls the setter,
                // Password becomes "abc", then OnPasswordChanged sets Text to "abc", and the
                // values now match, so it stops.
                if (TextBox.Password != value)
                    TextBox.Password = value;        
            }
        }

        public string Password => TextBox.Password;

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

        protected virtual void OnPasswordChanged(RoutedEventArgs e)
        {
            if (PasswordChanged != null)
                PasswordChanged(this, e);

            // The watermark shows only while the password is empty.
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Password) ? Visibility.Visible : Visibility.Collapsed;

            Text = TextBox.Password;
        }

        public void Select()
        {
            // The work is queued on the dispatcher, so focus and selection happen after the
            // current UI work finishes.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {

                Keyboard.Focus(TextBox);
                TextBox.SelectAll();
            }));
        }

        /// <summary>
        /// Refreshes the watermark from the inner password when focus leaves.
        /// </summary>
        private void TextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Password) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Forwards every new value to the Text setter so it reaches the inner PasswordBox.
        /// </summary>
        private static void onValuePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((WaterMarkPasswordBox)sender).Text = (string)args.NewValue;
        }
    }
}
