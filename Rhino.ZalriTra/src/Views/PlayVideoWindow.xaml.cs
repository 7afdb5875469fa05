/*
 * Plays one video from a URL in its own window that has custom caption buttons. The window starts
 * playback once loaded, closes itself when the media ends, and releases the player when closed.
 * System window commands are bound to handlers, and the can-execute checks follow the window's
 * ResizeMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// PlayVideoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlayVideoWindow
    {
        public PlayVideoWindow(string url)
        {
            InitializeComponent();

            // Specifying the CommandBindings for the Window.
            // Apply binding for all commands to execute the associated events.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, this.OnCloseWindow));
            // Maximize and Restore share one can-execute check, so both are off unless the window
            // can be resized.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, this.OnMaximizeWindow, this.OnCanResizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, this.OnMinimizeWindow, this.OnCanMinimizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, this.OnRestoreWindow, this.OnCanResizeWindow));
            _url = url;

            // new Uri throws UriFormatException for a relative or malformed string, so the caller
            // must pass an absolute URL.
            this.video.Source = new Uri(_url);
            this.video.MediaEnded += this.Video_MediaEnded;
            // Playback starts on Loaded, not in the constructor, so the media element is in the
            // visual tree when Play is called.
            Loaded += PlayVideoWindow_Loaded;
            // Closing the player on Closed releases the media, including when the window closes
            // because the video ended.
            Closed += PlayVideoWindow_Closed;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this empty value is always
        /// replaced by the URL passed in.
        /// </summary>
        private string _url = "";

        private void Video_MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void PlayVideoWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Play();
        }

        public void Play()
        {
            video.Play();
        }

        public void Pause()
        {
            // Pausing is skipped when the loaded media cannot be paused, so calling this is a
            // no-op for such sources.
            if (video.CanPause)
                video.Pause();
        }

        private void PlayVideoWindow_Closed(object sender, EventArgs e)
        {
            video.Close();
        }




        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Keeps the player as wide as the window; the height is left alone.
            video.Width = this.Width;
        }


        #region

        #region Command event handlers

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize is allowed in every resize mode except NoResize, so a CanMinimize window
            // can be minimized but not maximized.
            e.CanExecute = this.ResizeMode != ResizeMode.NoResize;
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // The maximize button acts as a toggle: on an already maximized window it restores
            // instead.
            if (this.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(this);
                return;
            }
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
        #endregion
        #endregion


    }
}
