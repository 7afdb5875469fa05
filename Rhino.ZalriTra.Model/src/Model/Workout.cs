/*
 * A workout row stored through SQLite and keyed by Id, holding descriptive text, intensity
 * figures, training-zone flags, media links, visibility settings and the workout's data.
 */
using SQLite;
using System;
// 课程
namespace Rhino.ZalriTra.Model
{
    public class Workout : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public int MemberId { get; set; }

        public float AverageFtpPercent { get; set; }

        public DateTime Created { get; set; }

        public string Description { get; set; }

        public float FtpMultiplier { get; set; }

        public string FileLocal { get; set; }

        public string Goals { get; set; }

        /// <summary>
        /// HasText, HasVideo and the Is zone flags are stored as int, unlike the bool IsPublic,
        /// IsRecommend and IsRoom further down.
        /// </summary>
        public int HasText { get; set; }

        public int HasVideo { get; set; }

        public float IntensityFactor { get; set; }

        public int IsActive { get; set; }

        public int IsAnaerobic { get; set; }

        public int IsEndurance { get; set; }

        public int IsSprint { get; set; }

        public int IsSweetSpot { get; set; }

        public int IsTempo { get; set; }

        public int IsThreshold { get; set; }

        public int IsVO2Max { get; set; }

        /// <summary>
        /// The only nullable multiplier, so a missing value stays null instead of becoming 0.
        /// </summary>
        public float? LthrMultiplier { get; set; }

        public string Name { get; set; }
        public string ThumbnailLocal { get; set; }// 图片本地地址

        public int TotalTicks { get; set; }

        public float Tss { get; set; }

        public int Type { get; set; }

        public DateTime Updated { get; set; }

        public int VideoPublisherId { get; set; }

        public string VideoInstructionLink { get; set; }

        public string VideoPreviewLink { get; set; }
        /// <summary>
        /// 课程简称
        /// </summary>
        public string ShortDesc { get; set; }

        public string MemberName { get; set; }

        public bool IsDeleted { get; set; }
        /// <summary>
        /// 课程是否公开标识
        /// </summary>
        public bool IsPublic { get; set; }
        /// <summary>
        /// 课程训练次数计数器
        /// </summary>
        public int TrainNumber { get; set; }
        public bool IsRecommend { get; set; }
        public bool IsRoom { get; set; }//房间课程
        /// <summary>
        /// Data is Ignore-marked and never stored; only DataTxt is persisted, so bytes held in Data
        /// are not there when the row is read back.
        /// </summary>
        [Ignore]
        public byte[] Data { get; set; }
        public string DataTxt { get; set; }
    }
}
