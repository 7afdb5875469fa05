// Stand-in for the Squirrel updater (squirrel.windows) as AppUpdateHelper calls it: there is no
// release feed to read, so it never finds an update and start-up goes on to the database
// migration. Nothing is downloaded, installed or restarted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();
    }

    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath)
        {
        }

        public Task<UpdateInfo> CheckForUpdate() => Task.FromResult(new UpdateInfo());

        public Task<ReleaseEntry> UpdateApp(Action<int> progress = null) => Task.FromResult<ReleaseEntry>(null);

        public static void RestartApp() { }

        public void Dispose() { }
    }

    public static class UpdateManagerExtensions
    {
        public static void CreateShortcutForThisExe(this UpdateManager manager) { }

        public static void RemoveShortcutForThisExe(this UpdateManager manager) { }
    }

    /// <summary>Not started by an installer, so no hook ever runs.</summary>
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppObsoleted = null, Action<Version> onAppUninstall = null, Action onFirstRun = null)
        {
        }
    }
}
