namespace Rhino.ZalriTra.Models
{
    /// <summary>
    /// Action keys compared as plain strings, so values such as "loginSucess" must stay spelled
    /// exactly as they are.
    /// </summary>
    public class LoginActions
    {
        /// <summary>
        /// 登录
        /// </summary>
        public const string Login = "login";

        /// <summary>
        /// 注册
        /// </summary>
        public const string Regist = "regist";

        /// <summary>
        /// 重置密码
        /// </summary>
        public const string ResetPwd = "resetPwd";

        /// <summary>
        /// 登录成功
        /// </summary>
        public const string LoginSucess = "loginSucess";

        /// <summary>
        /// 切换账号
        /// </summary>
        public const string SwitchAccount = "switchAccount";
    }
}
