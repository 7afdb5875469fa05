/*
 * Checks GlobalSettingService against a freshly created test database. Setting a key twice must
 * leave one row holding the last value, and typed reads must parse the stored strings. Unknown
 * keys must read as empty and as false, and a blank key must be refused with an exception.
 */
using Rhino.ZalriTra.Services;
using System;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    public class GlobalSettingServiceTests
    {
        [Fact]
        public void SettingsAreUpsertedAndReadTyped()
        {
            TestDatabase.Create();
            var service = new GlobalSettingService();

            service.Update("RememberPwd", "False");
            // The second update of the same key replaces the first value. Both the true read and
            // the single RememberPwd entry in GetList depend on this.
            service.Update("RememberPwd", "True");
            service.Update("AutoLogin", "True");
            service.Update("Language", "en");

            Assert.True(service.GetValue<bool>("RememberPwd"));
            Assert.True(service.GetValue<bool>("AutoLogin"));
            Assert.Equal("en", service.GetValue("Language"));
            Assert.Single(service.GetList(), s => s.Id == "RememberPwd");
            // A fresh database already holds "1" for this key, before any update in the test.
            Assert.Equal("1", service.GetValue("db.update-version"));
        }

        [Fact]
        public void UnknownSettingReadsEmptyAndBlankIdIsRefused()
        {
            TestDatabase.Create();
            var service = new GlobalSettingService();

            Assert.Equal("", service.GetValue("LoginInfo"));
            // An unset key reads as "" and its typed bool read gives false, not an exception.
            Assert.False(service.GetValue<bool>("AutoLogin"));
            Assert.Throws<Exception>(() => service.Update(" ", "x"));
        }
    }
}
