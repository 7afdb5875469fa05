/*
 * Stores key/value settings in the GlobalSetting SQLite table, read as raw strings or converted to
 * a requested type, and written as an insert-or-update keyed by id. Reads of one setting go
 * through the private Get lookup, so a missing row and a blank value both end up as an empty
 * string or a default value. It also runs batches of raw SQL inside one transaction and hands out
 * the underlying connection.
 */
using Newtonsoft.Json.Linq;
using Rhino.ZalriTra.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Rhino.ZalriTra.Services
{
    public class GlobalSettingService : ServiceBase<GlobalSetting>
    {

        /// <summary>
        /// 获取全局设置
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private GlobalSetting Get(string id)
        {
            var db = GetSQLiteConnection();
            var data = db.Query<GlobalSetting>(
                "SELECT * FROM GlobalSetting where Id = ?", id)
                .SingleOrDefault();
            return data;
        }

        /// <summary>
        /// 获取全局设置列表
        /// </summary>
        /// <returns></returns>
        public List<GlobalSetting> GetList()
        {
            var db = GetSQLiteConnection();
            var data = db.Query<GlobalSetting>(
                "SELECT * FROM GlobalSetting")
                .ToList();
            return data;
        }
        /// <summary>
        /// 获取全局设置字符值
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetValue(string id)
        {
            var setting = Get(id);
            // A missing row and a null Value both become an empty string, so callers cannot tell
            // them apart.
            return setting?.Value ?? "";
        }

        /// <summary>
        /// 获取全局设置字符值
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T GetValue<T>(string id)
        {
            var setting = Get(id);
            // A missing row or a whitespace value returns default(T), for example 0 for int,
            // instead of attempting the conversion.
            if (setting == null || string.IsNullOrWhiteSpace(setting.Value))
                return default(T);

            // Convert.ChangeType parses the stored text, so "42" with T as int gives 42; text that
            // cannot be converted throws.
            return (T)Convert.ChangeType(setting.Value, typeof(T));
        }
        /// <summary>
        /// 更新全局设置字符值
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        public void Update(string id, string value)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new Exception("id不能为空");
            }
            // The row is updated when the id exists and inserted otherwise, so calling twice with
            // one id keeps a single row.
            var setting = Get(id);
            if (setting != null)
            {
                setting.Value = value;
                Update(setting);
            }
            else
            {
                Add(new GlobalSetting()
                {
                    Id = id,
                    Value = value
                });
            }
        }


        /// <summary>
        /// 更新数据库
        /// </summary>
        /// <param name="sql"></param>
        public void UpdateDb(string sql)
        {

            var db = GetSQLiteConnection();

            // Running the whole batch in one transaction means a failing statement rolls back
            // those already run before the exception propagates.
            db.RunInTransaction(() =>
            {
                // Empty pieces, such as the one after a trailing semicolon, are dropped so no
                // blank statement is executed.
                var sqlList = sql.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in sqlList)
                {
                    Console.WriteLine(item);
                    db.Execute(item);
                }
            });
                        
        }

        public SQLite.SQLiteConnection GetConn()
        {
            return GetSQLiteConnection();
        }

        public void Test()
        {
            string sql = @"INSERT INTO ""main"".""PlanWeek""(""PlanId"", ""Name"", ""Description"", ""Tips"", ""SortOrder"") VALUES(250, ?, '', '', 0.0)";

            var db = GetSQLiteConnection();

            db.Execute(sql, "第一abc周");
        }
    }
}
