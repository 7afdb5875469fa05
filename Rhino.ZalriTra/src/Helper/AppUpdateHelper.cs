/*
 * Checks a Squirrel release feed for a newer version, downloads and applies it while reporting
 * progress, and records whether an update was applied; RestartApp then relaunches into it.
 * Squirrel install, update, uninstall and first-run events are handled within the same UpdateApp
 * call.
 */
using System.Threading.Tasks;
using Rhino.ZalriTra.Services.Helper;
using Squirrel;

namespace Rhino.ZalriTra.Helper
{
    public static class AppUpdateHelper
    {
        public static bool HasUpdate { get; private set; }

        public static bool IsFirstRun { get; private set; }

        public static async Task<bool> UpdateApp(System.Action<int> progress)
        {
            var updateUrl = ConfigHelper.OssHost + "/Releases/";
            using (var mgr = new UpdateManager(updateUrl))
            {
                try
                {
                    // Squirrel lifecycle events are handled before the update check; the first-run
                    // handler is the only place IsFirstRun becomes true.
                    SquirrelAwareApp.HandleEvents(onInitialInstall: (v) => mgr.CreateShortcutForThisExe(),
                        onAppUpdate: (v) => mgr.CreateShortcutForThisExe(),
                        onAppObsoleted: null,
                        onAppUninstall: (v) => mgr.RemoveShortcutForThisExe(),
                        onFirstRun: () => IsFirstRun = true);

                    var updateInfo = await mgr.CheckForUpdate();
                    if (updateInfo != null && updateInfo.ReleasesToApply.Count > 0)
                    {
                        await mgr.UpdateApp(progress);
                        HasUpdate = true;
                    }

                    // HasUpdate is static and is not reset, so once an update has been applied,
                    // later calls also return true.
                    return HasUpdate;
                }
                catch (System.Exception ex)
                {
                    // A failure in event handling, checking or applying is logged, and the method
                    // then returns false.
                    Log.ErrorLog(ex);
                }
            }

            return false;
        }

        public static void RestartApp()
        {
            UpdateManager.RestartApp();
        }
    }
}
