/*
 * Wraps the user-account HTTP endpoints for the client, building request bodies and turning
 * replies into JsonResult values through the request helpers inherited from ApiBase. Login,
 * captcha, registration, password reset and server time go to "NoAuth" routes, while settings,
 * WeChat binding and summary calls go to routes without that prefix. Login rebuilds a typed t_user
 * from a dynamic reply field by field, and Update sends a chosen subset of that user back, with an
 * optional file.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    class UserApi : ApiBase
    {
        public UserApi()
        {
        }

        /// <summary>
        /// 登录
        /// </summary>
        public async Task<JsonResult<t_user>> Login(string phone, string pwd, string countryCode)
        {
            var param = new
            {
                Phone = phone,
                Pwd = pwd,
                CountryCode = countryCode
            };

            JsonResult<dynamic> result = null;
            try
            {
                result = await PostAsync<JsonResult<dynamic>>("NoAuth/v1/Login", param);
            }
            catch (Exception ex)
            {
                // Any exception from the request or parsing becomes a failed result carrying the
                // exception message, so Login's callers read the result flag rather than catching.
                return new JsonResult<t_user>()
                {
                    result = false,
                    errMsg = ex.Message
                };
            }

            if (result.result == true)
            {
                // The reply is read as dynamic, so each field is bound at runtime and converted on
                // assignment to the matching t_user property type.
                var user = new t_user
                {
                    Id = result.data.Id,
                    Nickname = result.data.NickName,
                    Phone = ((string)result.data.Phone).Trim(),
                    Country = result.data.Country,
                    Province = result.data.Province,
                    City = result.data.City,
                    Area = result.data.Area,
                    Pass = result.data.Pass,
                    Sex = result.data.Sex,
                    Unit = result.data.Unit,
                    Weight = result.data.Weight,
                    FTP = result.data.FTP,
                    WheelDiameter = result.data.WheelDiameter
                };
                // Email and OtherPlatforms are not copied from the reply; these three coalesces
                // mean Email, Pass and OtherPlatforms hold an empty string instead of null.
                user.Email = user.Email ?? "";
                user.Pass = user.Pass ?? "";
                user.OtherPlatforms = user.OtherPlatforms ?? "";
                user.WxHeadImg = result.data.WxHeadImg ?? "";
                user.LastLoginTime = result.data.LastLoginTime;
                user.AutoPause = result.data.AutoPause;
                user.MaxHeartRate = result.data.MaxHeartRate;
                user.CanEditRoom = result.data.CanEditRoom;
                user.BicycleWeight = result.data.BicycleWeight;
                user.Contact = result.data.Contact;
                user.ContactPhone = result.data.ContactPhone;
                user.ContactAddress = result.data.ContactAddress;
                user.Sensitivity = result.data.Sensitivity;

                // The value is assigned only when the server sent it, so a missing value leaves
                // the t_user default in place.
                if (result.data.ConnectedToStrava != null)
                {
                    user.ConnectedToStrava = result.data.ConnectedToStrava;
                }

                return new JsonResult<t_user>()
                {
                    result = true,
                    data = user
                };
            }

            // On a server-side failure the server's own errMsg is passed through with no user.
            return new JsonResult<t_user>()
            {
                result = false,
                data = null,
                errMsg = result.errMsg
            };
        }

        public async Task<JsonResult<object>> Update(t_user currUser, string filePath = "")
        {
            // When filePath is empty or whitespace the list stays empty and the upload carries
            // only the settings fields.
            List<string> fileList = new List<string>();
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                fileList.Add(filePath);
            }

            // Only editable profile settings are sent; Phone, Email, Pass and login data stay out
            // of the update.
            var param = new
            {
                Id = currUser.Id,
                Sex = currUser.Sex,
                Unit = currUser.Unit,
                Weight = currUser.Weight,
                FTP = currUser.FTP,
                WheelDiameter = currUser.WheelDiameter,
                Nickname = currUser.Nickname,
                Country = currUser.Country,
                Province = currUser.Province,
                City = currUser.City,
                Area = currUser.Area,
                AutoPause = currUser.AutoPause,
                MaxHeartRate = currUser.MaxHeartRate,
                BicycleWeight = currUser.BicycleWeight,
                Contact = currUser.Contact,
                ContactPhone = currUser.ContactPhone,
                ContactAddress = currUser.ContactAddress,
                Sensitivity = currUser.Sensitivity
            };

            // Upload hands back the raw response text, which is parsed here into a JsonResult with
            // an untyped data payload.
            var result = Upload("v1/User/UpdateUserSetting",param, fileList);
            return JsonConvert.DeserializeObject<JsonResult<object>>(result);
        }

        /// <summary>
        /// 获取绑定二维码
        /// </summary>
        public async Task<JsonResult<object>> GetBindQrCode()
        {
            // The empty anonymous object is sent as the request body because this call needs no
            // parameters.
            var param = new
            {
                
            };

            // The call is awaited before the try block, so exceptions from PostAsync reach the
            // caller here, unlike in Login.
            var result = await PostAsync<JsonResult<object>>("User/GetBindQrCode",param);
            try
            {

                return result;

            }
            catch (Exception ex)
            {
                return new JsonResult<object>
                {
                    result = false,
                    errMsg = ex.Message
                };
            }
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        public async Task<JsonResult> GetCaptcha(string phone)
        {
            return await PostAsync<JsonResult>("NoAuth/v1/GetCaptcha", new { Phone = phone });
        }

        /// <summary>
        /// 发送更新密码验证码
        /// </summary>
        public async Task<JsonResult> SendUpdatePwdCaptcha(string phone)
        {
            return await PostAsync<JsonResult>("NoAuth/v1/SendUpdatePwdCaptcha", new { Phone = phone });
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        public JsonResult ResetPwd(string phone, string captcha, string newPwd)
        {
            return Post<JsonResult>("NoAuth/v1/ResetPassword", new
            {
                Phone = phone,
                captcha = captcha,
                Pwd = newPwd
            });
        }

        public async Task<JsonResult> Register(object param)
        {
            return await PostAsync<JsonResult>("NoAuth/v1/Register", param);
        }

        /// <summary>
        /// 解除绑定
        /// </summary>
        public JsonResult<t_user> UnbindWx()
        {
            // Passes null as the body; the reply carries the user data in the typed result.
            return Post<JsonResult<t_user>>("User/UnbindWx", null);
        }

        /// <summary>
        /// 返回是否绑定及UserId,NickName,WxHeadImg
        /// </summary>
        public JsonResult<t_user> HasBindWx()
        {
            return Post<JsonResult<t_user>>("User/HasBindWx", null);
        }

        /// <summary>
        /// 获取总累计
        /// </summary>
		public JsonResult<SummaryResultModel> GetSummary()
        {
            return Get<JsonResult<SummaryResultModel>>("User/GetSummary");
        }

        public DateTime GetNow()
        {
            // The server answers with plain time text rather than a JsonResult.
            var result = Get("NoAuth/GetNow");
            // DateTime.Parse follows the current culture and throws FormatException if the text is
            // not a recognizable date.
            return DateTime.Parse(result);
        }
    }
}
