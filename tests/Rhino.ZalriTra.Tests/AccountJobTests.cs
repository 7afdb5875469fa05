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
            // Walks up from the build output until a folder holding the app project is found. If
            // there is none, Parent becomes null at the drive root and the loop throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "Rhino.ZalriTra")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "Rhino.ZalriTra", path);
        }

        [Fact]
        public void LoginInfoSavedAtLoginIsReadAtTheNextStart()
        {
            TestDatabase.Create();
            var settings = new GlobalSettingService();
            var protect = typeof(LoginViewModel).GetMethod("ProtectLoginInfo", BindingFlags.NonPublic | BindingFlags.Static);
            var unprotect = typeof(LoginViewModel).GetMethod("UnprotectLoginInfo", BindingFlags.NonPublic | BindingFlags.Static);

            settings.Update("LoginInfo", (string)protect.Invoke(null, new object[] { "13800000000,123456" }));

            // The stored value must not show the password in clear, yet it must read back to the
            // same "user,password" pair.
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
            // The exception goes only to the day's -err file, so the general log that ReadLog
            // returns stays empty.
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

            // Keys are sorted with ordinal comparison, so file order does not matter. Distinct
            // finds a key defined twice, and once the two lists are equal the English file has no
            // duplicates either.
            Assert.Equal(zh.Distinct(), zh);
            Assert.Equal(zh, en);
        }
    }
}
