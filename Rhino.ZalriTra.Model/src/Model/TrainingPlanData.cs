/*
 * A plan view model that combines plan details, training metrics, a list of CourseData entries and
 * display helpers. It carries no SQLite attributes. Derived properties turn stored values into
 * display values: whole minutes from TotalTicks, and a visibility string from IsFavorite.
 */
using System;
using System.Collections.Generic;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// 训练计划
    /// </summary>
    public class TrainingPlanData
    {
        /// <summary>
        /// 课程计划id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 课程计划名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 时长
        /// </summary>
        public string Duration { get; set; }

        /// <summary>
        /// 平均功率
        /// </summary>
        public int NP { get; set; }

        /// <summary>
        /// 强度均值
        /// </summary>
        public float TSS { get; set; }

        /// <summary>
        /// 适应性比值
        /// </summary>
        public float IF { get; set; }

        /// <summary>
        /// 千焦
        /// </summary>
        public double KJ { get; set; }

        
        /// <summary>
        /// FTP
        /// </summary>
        public double FTP { get; set; }

        /// <summary>
        /// 是否为收藏课程计划.0为否,1为是
        /// </summary>
        public int IsFavorite { get; set; }
        public int TotalTicks { get; set; }
        public string FileLocal { get; set; }
        public string ThumbnailLocal { get; set; }
        /// <summary>
        /// Defaults to -1, so a plan that was never given a week reads as -1 rather than 0;
        /// _dayOfWeek below follows the same rule.
        /// </summary>
        int _week = -1;
        public int Week {
            get
            {
                return _week;

            }
            set
            {
               _week = value;
            }
        }
        int _dayOfWeek =-1;
        public int DayOfWeek
        {
            get
            {
                return _dayOfWeek;

            }
            set
            {
                _dayOfWeek = value;
            }
        }

        public int IsAttention { get; set; }
        /// <summary>
        /// Depends only on IsFavorite: 0 gives "Collapsed", and every other value, such as 1 or -1,
        /// gives "Visible". These strings match the names of the WPF Visibility members.
        /// </summary>
        public string IsAttentionStr
        {
            get
            {
                if(IsFavorite == 0)
                {
                    return "Collapsed";
                }
                return "Visible";
            }
        }
        public List<CourseData> cdlist { get; set; }
        /// <summary>
        /// 训练时间
        /// </summary>
        public DateTime RiddenOn { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string ImgSource { get; set; }
        /// <summary>
        /// 介绍
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 课程目标
        /// </summary>
        public string Goals { get; set; }


        /// <summary>
        /// 简介推荐
        /// </summary>
        public string ShortDesc { get; set; }

        /// <summary>
        /// 课程计划被学习次数
        /// </summary>
        public int TrainNumber { get; set; }
        /// <summary>
        ///我学习课程计划次数
        /// </summary>
        public int MyTotal { get; set; }
        public string MemberName { get; set; }

        public double Kcal { get; set; }
        public bool IsRecommend { get; set; }

        /// <summary>
        /// 视频开始播放时间
        /// </summary>
        public int VideoStartPlayTime { get; set; }

        /// <summary>
        /// 视频预览地址
        /// </summary>
        public string VideoPreviewLink { get; set; }

        /// <summary>
        /// TotalTicks is taken as seconds and rounded to whole minutes by Math.Round, which rounds
        /// halves to even. For example, 5430 seconds is 90.5 minutes and gives 90, while 5490
        /// seconds is 91.5 and gives 92.
        /// </summary>
        public int Min { get { return (int)Math.Round(TimeSpan.FromSeconds(TotalTicks).TotalMinutes); } }



        public string Source { get; set; }

        public int SourceId { get; set; }


    }
}
