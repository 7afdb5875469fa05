using System;
using System.Text;

namespace Rhino.ZalriTra.Helper.Extensions
{
    /// <summary>
    /// 字符串扩展类
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// 将普通字符串按UTF8格式编码转换成Base64字符串
        /// </summary>
        /// <param name="source">普通字符串</param>
        /// <returns>Base64字符串</returns>
        public static string ToBase64String(this string source)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
        }

        /// <summary>
        /// 将经过Base64编码的字符串转换成普通字符串
        /// </summary>
        /// <param name="encodedString">经过Base64编码的字符串</param>
        /// <returns>普通字符串</returns>
        public static string FromBase64String(this string encodedString)
        {
            // Null, empty or whitespace input gives an empty string instead of throwing; other
            // input that is not valid Base64 throws FormatException.
            if (string.IsNullOrWhiteSpace(encodedString))
            {
                return String.Empty;
            }

            byte[] packetBytes = Convert.FromBase64String(encodedString);
            return Encoding.UTF8.GetString(packetBytes);
        }

        /// <summary>
        /// The enum member a page names, by name (any case) or by number.
        /// </summary>
        public static T ParseEnum<T>(this string source) where T : struct
        {
            return (T)Enum.Parse(typeof(T), source, true);
        }
    }
}
