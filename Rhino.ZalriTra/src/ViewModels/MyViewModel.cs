/*
 * Shows the user's training summary and Strava link state. The constructor resolves the services
 * and calls Load. Load fetches the summary, picks the gender picture, reads ConnectedToStrava from
 * the current user and creates the three commands. If the summary call returns null or fails, Load
 * returns before the commands are created and they stay null.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Apis.Models;
using Rhino.ZalriTra.Views;
using System.Windows.Input;

namespace Rhino.ZalriTra.ViewModels
{
    public class MyViewModel : BaseViewModel
    {
        private string _SexImg = "";
        public string SexImg
        {
            get { return _SexImg; }
            set { SetProperty(ref _SexImg, value); }
        }

        SummaryResultModel _summaryResultModel;
        public SummaryResultModel DataModel
        {
            get { return _summaryResultModel; }
            set { SetProperty(ref _summaryResultModel, value); }
        }

        private bool _showLinkToStravaPanel;
        public bool ShowLinkToStravaPanel
        {
            get { return _showLinkToStravaPanel; }
            set { SetProperty(ref _showLinkToStravaPanel, value); }
        }

        private bool _ConnectedToStrava;
        public bool ConnectedToStrava
        {
            get { return _ConnectedToStrava; }
            set { SetProperty(ref _ConnectedToStrava, value); }
        }

        public ICommand GotoEditCommand { get; private set; }
        public ICommand LinkToStravaCommand { get; private set; }
        public ICommand DisconnectStravaCommand { get; private set; }

        private readonly UserService _userService;
        private readonly CloudService _cloudService;

        public MyViewModel()
        {
            _userService = Container.Resolve<UserService>();
            _cloudService = Container.Resolve<CloudService>();
            Load();
        }

        private void Load()
        {
            var rs = _userService.GetSummary();
            // Returning here also skips the command setup below, so the edit and Strava buttons
            // have no commands.
            if (rs is null || !rs.result)
            {
                return;
            }
            DataModel = rs.data;
            // Sex 1 picks the first picture; every other value, including 0, picks the second.
            if (DataModel.Sex == 1)
            {
                SexImg = "/Images/1-10男.png";
            }
            else
            {
                SexImg = "/Images/1-10女.png";
            }

            ConnectedToStrava = PubCommData.CurrentUser.ConnectedToStrava;

            GotoEditCommand = new DelegateCommand(() =>
            {
                MainWindow.getInstance().Switch("editInfo");
            });
            LinkToStravaCommand = new DelegateCommand(() =>
            {
                var win = new ConnectWithStravaWin
                {
                    Owner = MainWindow.getInstance()
                };
                // ShowDialog returns bool?. Only true marks this view as connected; the shared
                // user's flag is not changed here.
                if (win.ShowDialog().Value)
                {
                    ConnectedToStrava = true;
                }
            });
            DisconnectStravaCommand = new DelegateCommand(() =>
            {
                // The disconnect call is synchronous and blocks until the service answers.
                var res = _cloudService.DisconnectStrava();
                if (!res.result)
                {
                    ShowErrMsg(res.errMsg);
                    return;
                }

                // Both the shared user and this view are updated, so views reading PubCommData
                // also see the disconnect.
                PubCommData.CurrentUser.ConnectedToStrava = false;
                ConnectedToStrava = false;
            });

        }


    }
}
