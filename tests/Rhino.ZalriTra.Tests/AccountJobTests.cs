using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// The app start, account and settings jobs below the WPF classes that run them (MainWindow,
    /// App, LoginViewModel's window-bound constructor).
    /// </summary>
    public class AccountJobTests
    {
        static string Source(string path)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "001_RhinoZalriTra")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "001_RhinoZalriTra", path);
        }

        [Fact]
        public void ShippedDatabaseIsMigratedByTheEmbeddedScriptsInOrder()
        {
            FileHelper.Root = Path.Combine(Path.GetTempPath(), "zalritra-tests", Guid.NewGuid().ToString("N"));
            ConfigHelper.DbPath = Path.Combine(FileHelper.GetDataDire(), "container.sqlite");
            File.Copy(Source("src/container.sqlite"), ConfigHelper.DbPath);
            var settings = new GlobalSettingService();
            var app = typeof(AppUpdateHelper).Assembly;

            // What MainWindow.UpdateToNextVersion does: the script after the stored version, with
            // the version bump in its batch, until no script follows.
            var version = CommonHelper.ConvertToInt(settings.GetValue("db.update-version"));
            Stream script;
            while ((script = app.GetManifestResourceStream($"Rhino.ZalriTra.Resources.update.{version + 1}.sql")) != null)
            {
                using (var reader = new StreamReader(script))
                {
                    settings.UpdateDb(reader.ReadToEnd() + $"\nUPDATE GlobalSetting SET Value={version + 1} WHERE Id = 'db.update-version';");
                }
                version = CommonHelper.ConvertToInt(settings.GetValue("db.update-version"));
            }

            Assert.Equal(app.GetManifestResourceNames().Count(n => n.StartsWith("Rhino.ZalriTra.Resources.update.")), version);
            Assert.Empty(new WorkoutService().GetAll());
            Assert.Null(new UserService().GetByPhone("13800000000"));
        }

        [Fact]
        public void LoginInfoSavedAtLoginIsReadAtTheNextStart()
        {
            TestDatabase.Create();
            var settings = new GlobalSettingService();
            var protect = typeof(LoginViewModel).GetMethod("ProtectLoginInfo", BindingFlags.NonPublic | BindingFlags.Static);
            var unprotect = typeof(LoginViewModel).GetMethod("UnprotectLoginInfo", BindingFlags.NonPublic | BindingFlags.Static);

            settings.Update("LoginInfo", (string)protect.Invoke(null, new object[] { "13800000000,123456" }));

            Assert.DoesNotContain("123456", settings.GetValue("LoginInfo"));
            Assert.Equal("13800000000,123456", unprotect.Invoke(null, new object[] { settings.GetValue<string>("LoginInfo") }));
            // A value stored as plain base64 is still read.
            Assert.Equal("a@b.cn,pw", unprotect.Invoke(null, new object[] { Convert.ToBase64String(Encoding.UTF8.GetBytes("a@b.cn,pw")) }));
        }

        [Fact]
        public void CrashIsWrittenToTheDaysErrorLog()
        {
            TestDatabase.Create();

            Log.ErrorLog(new InvalidOperationException("boom"));

            var errors = File.ReadAllText(Path.Combine(FileHelper.GetDataDire("Logs"), DateTime.Now.ToString("yy-MM-dd") + "-err.txt"));
            Assert.Contains("message:boom", errors);
            Assert.Contains("InvalidOperationException", errors);
            Assert.Equal("", Log.ReadLog());
        }

        [Fact]
        public void BothLanguagesHoldEachLabelOnce()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            string[] Keys(string file) => XDocument.Load(Source("src/Resources/" + file)).Root.Elements()
                .Select(e => (string)e.Attribute(x + "Key")).OrderBy(k => k, StringComparer.Ordinal).ToArray();

            var zh = Keys("LangResource.xaml");
            var en = Keys("LangResource.en.xaml");

            Assert.Equal(zh.Distinct(), zh);
            Assert.Equal(zh, en);
        }
    }
}
