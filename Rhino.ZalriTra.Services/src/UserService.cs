/*
 * Manages the user record: login, profile updates and account calls go through a UserApi created
 * in the constructor, and returned user data is kept in the local t_user table. Add skips any
 * phone that already has a row. Login therefore clears the older row for that phone before saving
 * the server's copy.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Apis.Models;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services
{
    public class UserService : ServiceBase<t_user>
    {
        #region Local Methods

        /// <summary>
        /// Static, so the check-then-insert in Add is serialized across all UserService instances
        /// in the process.
        /// </summary>
        private static readonly object _lock = new object();
		public UserService()
		{
            _userApi = new UserApi();
		}

		/// <summary>
		/// A user whose phone is already stored is not inserted, and the existing row is left
		/// unchanged.
		/// </summary>
		public override void Add(t_user info)
        {
            lock (_lock)
            {
                var dbuser = GetByPhone(info.Phone);
                if (dbuser == null)
                {
                    base.Add(info);
                }
            }
        }
		#endregion

		#region Remote Methods

		private readonly UserApi _userApi;

        /// <summary>
        /// The server result is returned as it is; only on success is the head image value copied
        /// from its dynamic data onto info, and the local row updated.
        /// </summary>
        public async Task<JsonResult<object>> UpdateAndSync(t_user info, string filePath = "")
		{
			var res = await _userApi.Update(info, filePath);
			if (res.result)
			{
				info.WxHeadImg = ((dynamic)res.data).WxHeadImg;
				base.Update(info);
			}

			return res;
		}



		public t_user GetById(int id)
		{
			var sql = "select * from t_user where Id=?";
			using (var conn = GetSQLiteConnection())
			{
				// SingleOrDefault yields null when no row matches and throws if more than one
				// does, as in GetByPhone.
				return conn.Query<t_user>(sql, id).SingleOrDefault();
			}
		}

		public t_user GetByPhone(string phone)
        {
            using (var conn = GetSQLiteConnection())
            {
				return conn.Table<t_user>().Where(u => u.Phone == phone).SingleOrDefault();
			}
		}

		public async Task<JsonResult<t_user>> Login(string phone, string pwd, string countryCode = "86")
		{
            var res = await _userApi.Login(phone, pwd, countryCode);
            if (!res.result)
            {
                return new JsonResult<t_user>()
                {
                    result = false,
                    errMsg = res.errMsg
                };
            }

            t_user dbUser = res.data;

            #region 删掉数据表中同手机号的用户
            // This connection serves only the delete, because GetByPhone opens its own. Removing
            // the old row first lets Add below insert the server's user instead of skipping it.
            using (var conn = GetSQLiteConnection())
            {
                var user = GetByPhone(phone);
                if (user != null)
                {
                    conn.Delete<t_user>(user.Id);
                }
            }
            #endregion

            Add(dbUser);

            return new JsonResult<t_user>
            {
                result = true,
                data = dbUser
            };
        }

		public async Task<JsonResult> Register(object param)
		{
			return await _userApi.Register(param);
		}

		public async Task<JsonResult> GetCaptcha(string phone)
		{
			return await _userApi.GetCaptcha(phone);
		}

		public async Task<JsonResult<dynamic>> GetBindQrCode()
		{
			return await _userApi.GetBindQrCode();
		}

		public async Task<JsonResult> SendUpdatePwdCaptcha(string phone)
		{
			return await _userApi.SendUpdatePwdCaptcha(phone);
		}

		public JsonResult ResetPwd(string phone, string captcha, string newPwd)
		{
			return _userApi.ResetPwd(phone, captcha, newPwd);
		}

		public JsonResult<t_user> UnbindWx()
		{
			return _userApi.UnbindWx();
		}

		public JsonResult<t_user> HasBindWx()
		{
			return _userApi.HasBindWx();
		}

		public JsonResult<SummaryResultModel> GetSummary()
		{
            return _userApi.GetSummary();   
		}

        public DateTime GetNow()
        {
            return _userApi.GetNow();
        }
        #endregion
    }
}
