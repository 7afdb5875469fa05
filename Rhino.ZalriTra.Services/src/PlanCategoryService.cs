/*
 * Reads plan categories from the local SQLite store by id, by parent in SortOrder, or all at once,
 * and climbs a category's parent chain to its root; each query opens and disposes its own
 * connection.
 */
using System.Collections.Generic;
using Rhino.ZalriTra.Model;
using System.Linq;
using System;

namespace Rhino.ZalriTra.Services
{
    [Obsolete]
    public class PlanCategoryService : ServiceBase<PlanCategory>
    {
        public PlanCategory GetById(int id)
        {
            using (var c = GetSQLiteConnection())
            {
                return c.Query<PlanCategory>("select * from PlanCategory where Id = ?", id).FirstOrDefault();
            }
        }
        /// <summary>
        /// 获取指定父级分类下的子分类
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public List<PlanCategory> GetListByParentId(int parentId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanCategory>("select * from plancategory where ParentID =? order by SortOrder", parentId).ToList();
            }
        }

        public List<PlanCategory> GetAll()
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanCategory>("select * from plancategory").ToList();
            }
        }

        /// <summary>
        /// 获取顶级父级分类
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlanCategory GetTopParent(int id)
        {
            // Reloads all categories at every step; Single throws when no category, or more than
            // one, has this id.
            var category = GetAll().Single(c => c.Id.Equals(id));
            // Null and 0 both mark a root. Example: id 7 with parent 3, and 3 with parent 0,
            // returns category 3.
            if (category.ParentId == null || category.ParentId == 0)
                return category;
            return GetTopParent(category.ParentId.GetValueOrDefault());
        }
    }
}
