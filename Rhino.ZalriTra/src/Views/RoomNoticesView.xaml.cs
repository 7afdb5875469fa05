namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// Notices of one room; RoomDetailView opens it for the room's owner with a
    /// RoomNoticesViewModel as DataContext.
    /// </summary>
    public partial class RoomNoticesView : View
    {
        public RoomNoticesView()
        {
            InitializeComponent();
        }
    }
}
