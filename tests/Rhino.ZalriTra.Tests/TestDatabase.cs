using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.IO;
using Xunit;

// The services share one static database path, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// A fresh data folder with the shipped database, brought up to date by the app's update script
    /// in the batch MainWindow.UpdateToNextVersion runs.
    /// </summary>
    static class TestDatabase
    {
        public static void Create()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            FileHelper.Root = Path.Combine(Path.GetTempPath(), "zalritra-tests", Guid.NewGuid().ToString("N"));
            ConfigHelper.DbPath = Path.Combine(FileHelper.GetDataDire(), "container.sqlite");
            File.Copy(Path.Combine(baseDir, "container.sqlite"), ConfigHelper.DbPath);
            var sql = File.ReadAllText(Path.Combine(baseDir, "Resources", "update.1.sql"));
            new GlobalSettingService().UpdateDb(sql + "\nUPDATE GlobalSetting SET Value=1 WHERE Id = 'db.update-version';");
        }
    }
}
