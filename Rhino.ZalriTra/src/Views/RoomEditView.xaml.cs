using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using Rhino.ZalriTra.ViewModels;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// Create or edit form of a room; the caller sets a RoomEditViewModel as DataContext.
    /// </summary>
    public partial class RoomEditView : View
    {
        public RoomEditView()
        {
            InitializeComponent();
        }

        private void Logo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The picked file's bytes become the room logo; saving a new room requires one.
            var dialog = new OpenFileDialog { Filter = "图片|*.jpg;*.png;*.jpeg" };
            if (dialog.ShowDialog() == true)
            {
                ((RoomEditViewModel)DataContext).Bytes = File.ReadAllBytes(dialog.FileName);
            }
        }
    }
}
