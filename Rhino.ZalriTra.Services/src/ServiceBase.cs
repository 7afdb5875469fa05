/*
 * Gives every entity service the same SQLite access. Each call opens a new connection to
 * ConfigHelper.DbPath with tracing off and disposes it at the end of its using block, so calls
 * never share a connection.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Helper;
using System.Collections.Generic;
using SQLite;

namespace Rhino.ZalriTra.Services
{
    public abstract class ServiceBase<T> where T : BaseEntity
	{
		public SQLiteConnection GetSQLiteConnection(bool open=true)
		{
			// The second argument makes sqlite-net store DateTime values as ticks.
			return new SQLiteConnection(ConfigHelper.DbPath ?? "", true) { Trace = false };

		}

		public virtual void Add(T info)
		{
			using (var conn = GetSQLiteConnection())
			{
				conn.Insert(info);
			}
		}

		/// <summary>
		/// 默认开启事务 添加连续数据
		/// </summary>
		public virtual void InsertAll(System.Collections.IEnumerable objects)
		{
			using (var conn = GetSQLiteConnection())
			{
				conn.InsertAll(objects, true);
			}
		}

		public virtual void Update(T info)
		{
			using (var conn = GetSQLiteConnection())
			{
				conn.Update(info);
			}
		}

		public virtual void Delete(T info)
		{
			using (var conn = GetSQLiteConnection())
			{
				conn.Delete(info);
			}
		}
	}
}
