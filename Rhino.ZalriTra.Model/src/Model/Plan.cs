/*
 * Course-plan records stored through SQLite and keyed by Id, plus a subclass that adds a category
 * name. The numeric State field holds the review status. StateStr turns it into a label in English
 * or Chinese, chosen from the static PubCommData.Language setting, so that setting must be
 * assigned before the label is read.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    public class Plan : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Description { get; set; }
        public DateTime Updated { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public int CategoryId { get; set; }
        /// <summary>
        /// 课程计划简称
        /// </summary>
        public string ShortName { get; set; }
        /// <summary>
        /// 排序字段 ，方便用户自定义排序
        /// </summary>
        public double SortOrder { get; set; }
        public int ParentId { get; set; }
        /// <summary>
        /// 创建人(管理员id)
        /// </summary>
        public int MemberId { get; set; }
        /// <summary>
        /// 是否是公开课程计划(否默认)
        /// </summary>
        public bool IsPublic { get; set; }
        /// <summary>
        /// 状态(0:未提交(默认),1已提交,2已拒绝,3已发布)
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// 总学习次数
        /// </summary>
        public int TrainNumber { get; set; }
        /// <summary>
        /// 周平均TSS值
        /// </summary>
        public double WeekAverageTss { get; set; }
        /// <summary>
        /// 总训练时长
        /// </summary>
        public int WeekTime { get; set; }
        /// <summary>
        /// 设置是否推荐(否默认)
        /// </summary>
        public bool IsRecommend { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Ignore tells SQLite to keep no column for this property, and the label is computed again
        /// on each read.
        /// </summary>
        [Ignore]
        public string StateStr
        {
            get
            {
                // Only 1, 2 and 3 have their own labels; 0 and any other value, such as -1 or 9,
                // fall through to the unpublished label. English text is used only when Language
                // is exactly "en"; an empty or any other value gives Chinese.
                switch (State)
                {
                    case 1:
                        return PubCommData.Language == "en" ? "In review" : "提交审核";
                    case 2:
                        return PubCommData.Language == "en" ? "Refused" : "已拒绝";
                    case 3:
                        return PubCommData.Language == "en" ? "Published" : "已发布";
                    default:
                        return PubCommData.Language == "en" ? "Unpublished" : "未发布";
                }
            }
        }

        /// <summary>
        /// 管理员名称
        /// </summary>
        public string MemberName { get; set; }

        public bool IsRoom { get; set; }

    }

    /// <summary>
    /// Carries every Plan property plus CategoryName.
    /// </summary>
    public class PlanModelData : Plan
    {
        public string CategoryName { get; set; }
    }
}
