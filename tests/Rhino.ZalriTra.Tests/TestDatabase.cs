using Rhino.ZalriTra.Helper;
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
    /// A fresh data folder with the shipped database, brought up to date as
    /// MainWindow.UpdateToNextVersion does: each embedded script after the stored version, with
    /// the version bump in its batch.
    /// </summary>
    static class TestDatabase
    {
        public static void Create()
        {
            FileHelper.Root = Path.Combine(Path.GetTempPath(), "zalritra-tests", Guid.NewGuid().ToString("N"));
            ConfigHelper.DbPath = Path.Combine(FileHelper.GetDataDire(), "container.sqlite");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "container.sqlite"), ConfigHelper.DbPath);
            var settings = new GlobalSettingService();
            Stream script;
            for (var version = CommonHelper.ConvertToInt(settings.GetValue("db.update-version")) + 1;
                (script = typeof(Log).Assembly.GetManifestResourceStream($"Rhino.ZalriTra.Resources.update.{version}.sql")) != null; version++)
            {
                using (var reader = new StreamReader(script))
                {
                    settings.UpdateDb(reader.ReadToEnd() + $"\nUPDATE GlobalSetting SET Value={version} WHERE Id = 'db.update-version';");
                }
            }
        }
    }
}
