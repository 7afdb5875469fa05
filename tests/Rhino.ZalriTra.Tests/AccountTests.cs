using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.IO;
using System.Net;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// Shares one CloudServerFixture with the other "cloud" classes; xUnit runs a collection's
    /// tests one after another, which the static ConfigHelper.Host and PubCommData.CurrentUser rely
    /// on.
    /// </summary>
    [Collection("cloud")]
    public class AccountTests
    {
        readonly CloudServerFixture cloud;
        readonly UserService users = new UserService();

        public AccountTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
            // xUnit builds a new instance for each test, so every test starts on a fresh local
            // database.
            TestDatabase.Create();
        }

        [Fact]
        public void RegisteringNeedsTheCaptchaSentToThatPhone()
        {
            var phone = "13700000001";
            Assert.True(users.GetCaptcha(phone).Result.result);
            var form = new { NickName = "", Mobile = phone, Captcha = "000000", Pwd = "pw", Area = "中国", Province = "", City = "", Email = "", Avatar = "" };

            var refused = users.Register(form).Result;
            // Anonymous types are read-only, so the form is copied with only the captcha swapped
            // for the one the server logged.
            var registered = users.Register(new { form.NickName, form.Mobile, Captcha = cloud.Captcha("reg", phone), form.Pwd, form.Area, form.Province, form.City, form.Email, form.Avatar }).Result;

            Assert.False(refused.result);
            Assert.Equal("验证码错误", refused.errMsg);
            Assert.True(registered.result);
            // The phone is registered now, so a second registration captcha is refused.
            Assert.False(users.GetCaptcha(phone).Result.result);
        }

        [Fact]
        public void LoginReplacesTheLocalUserAndShowsTheServersError()
        {
            var member = cloud.NewMember("right");

            var wrong = users.Login(member.Phone, "wrong").Result;
            var again = users.Login(member.Phone, "right").Result;

            Assert.False(wrong.result);
            Assert.Equal("密码错误", wrong.errMsg);
            Assert.True(again.result);
            Assert.Equal(member.Id, users.GetByPhone(member.Phone).Id);
            // Registered with an empty NickName, the member comes back named by their phone
            // number.
            Assert.Equal(member.Phone, again.data.Nickname);
        }

        [Fact]
        public void ForgottenPasswordIsResetWithTheCaptcha()
        {
            var member = cloud.NewMember("old");
            Assert.True(users.SendUpdatePwdCaptcha(member.Phone).Result.result);

            // A wrong captcha is refused. Only the one logged for purpose "pwd" resets the
            // password.
            Assert.False(users.ResetPwd(member.Phone, "000000", "new").result);
            Assert.True(users.ResetPwd(member.Phone, cloud.Captcha("pwd", member.Phone), "new").result);
            Assert.False(users.Login(member.Phone, "old").Result.result);
            Assert.True(users.Login(member.Phone, "new").Result.result);
            // A phone with no account gets no reset captcha.
            Assert.False(users.SendUpdatePwdCaptcha("13700000999").Result.result);
        }

        [Fact]
        public void ProfileFtpAndAvatarAreSavedForTheNextLogin()
        {
            var member = cloud.NewMember();
            member.FTP = 265;
            member.Weight = 68.5;
            member.Nickname = "Rider";
            var avatar = Path.Combine(FileHelper.GetDataDire(), "me.png");
            File.WriteAllBytes(avatar, new byte[] { 1, 2, 3 });

            // UpdateAndSync uploads the avatar and points member.WxHeadImg at it, which the
            // download below reads back.
            Assert.True(users.UpdateAndSync(member, avatar).Result.result);

            Assert.Equal(new byte[] { 1, 2, 3 }, new WebClient().DownloadData(member.WxHeadImg));
            Assert.Equal(265, users.GetById(member.Id).FTP);
            // "secret" is NewMember's default password.
            var next = users.Login(member.Phone, "secret").Result.data;
            Assert.Equal(265, next.FTP);
            Assert.Equal(68.5, next.Weight);
            Assert.Equal("Rider", next.Nickname);
        }

        [Fact]
        public void StravaWeChatAndTheServerClockAreReported()
        {
            var member = cloud.NewMember();
            var cloudService = new CloudService();

            // CloudService takes no member: it acts for PubCommData.CurrentUser, which NewMember
            // set.
            Assert.True(cloudService.SaveStravaCode("code-1").result);
            Assert.True(users.Login(member.Phone, "secret").Result.data.ConnectedToStrava);
            Assert.True(cloudService.DisconnectStrava().result);
            Assert.False(users.Login(member.Phone, "secret").Result.data.ConnectedToStrava);

            Assert.Null(users.HasBindWx().data);
            var qrCode = (string)users.GetBindQrCode().Result.data.ToString();
            // Fetching the QR code's URL with "WxScan" in place of "BindQrCode" stands for the
            // phone scanning it.
            new WebClient().DownloadString(qrCode.Replace("BindQrCode", "WxScan"));
            Assert.Equal(member.Id, users.HasBindWx().data.Id);
            Assert.True(users.UnbindWx().result);
            Assert.Null(users.HasBindWx().data);

            // The server clock must agree with the local one to within a minute either way.
            Assert.InRange(users.GetNow(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }
}
