/*
 * A favorite toggle for one workout. Setting Id asks MemberWorkoutService for the current user's
 * record and derives IsFavorite as 1 or 0. IsFavorite's setter swaps which of the two images is
 * shown. A click flips the flag and tells the service to add or cancel the favorite. Values set
 * through bindings or styles go straight to SetValue, so they skip this lookup and the image swap.
 */
using System.Windows;
using System.Windows.Input;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.CustomControls
{

    /// <summary>
    /// CollectButton.xaml 的交互逻辑
    /// </summary>
    public partial class CollectButton
    {
        /// <summary>
        /// Both properties are plain ints. IsFavorite only ever holds 0 or 1 here, and 0 means not
        /// a favorite.
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(int), typeof(CollectButton));
        public static readonly DependencyProperty IsFavoriteProperty = DependencyProperty.Register("IsFavorite", typeof(int), typeof(CollectButton));
        private readonly MemberWorkoutService _memberWorkoutService;

        public CollectButton()
        {
            InitializeComponent();
            _memberWorkoutService = new MemberWorkoutService();
        }

        public int Id
        {
            get { return (int)GetValue(IdProperty); }
            set
            {
                SetValue(IdProperty, value);
                // Id is read back after SetValue, so the lookup uses the new value. A missing
                // record counts as not favorite.
                var memberWorkout = _memberWorkoutService.Get(PubCommData.CurrentUser.Id, Id);
                IsFavorite = memberWorkout != null && memberWorkout.IsFavorite ? 1 : 0;
            }
        }

        public int IsFavorite
        {
            get { return (int)GetValue(IsFavoriteProperty); }
            private set
            {
                SetValue(IsFavoriteProperty, value);
                // Handler reads IsFavorite, so it has to run after SetValue.
                Handler();
            }
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled stops it from bubbling to parent elements.
            e.Handled = true;
            if (IsFavorite == 0)
            {
                // The image changes before the service call. If the call fails, the flag has
                // already flipped.
                IsFavorite = 1;
                _memberWorkoutService.AddAttention(PubCommData.CurrentUser.Id, Id);
            }
            else
            {
                IsFavorite = 0;
                _memberWorkoutService.CancelAttention(PubCommData.CurrentUser.Id, Id);
            }
        }

        /// <summary>
        /// A value of 0 shows ImgSC. Any other value shows ImgSC1.
        /// </summary>
        private void Handler()
        {
            if (IsFavorite == 0)
            {
                ImgSC.Visibility = Visibility.Visible;
                ImgSC1.Visibility = Visibility.Collapsed;
            }
            else
            {
                ImgSC.Visibility = Visibility.Collapsed;
                ImgSC1.Visibility = Visibility.Visible;
            }
        }
    }
}
