/*
 * Route position messages. MsgModel is the fuller shape, adding exit and command fields.
 * ReceiveMsgModel is built from one comma-separated line by Parse, which returns null instead of
 * throwing on any malformed line, so callers must check for null.
 */
using System;
using System.Net.Sockets;

namespace Rhino.ZalriTra.Model
{
    public class MsgModel
    {
        public int RouteId { get; set; }

        public int MemberId { get; set; }

        public double[] Point { get; set; }

        public bool exit { get; set; }

        public double Speed { get; set; }

        public bool IsCompleted { get; set; }

        public double EndDistance { get; set; }

        public byte CommandType { get; set; }

        public double WeightKg { get; set; }

        public double PreDistance { get; set; }

        public int Competitionid { get; set; }

        public bool Saved { get; set; }//是否保存

        public int V { get; set; }
    }


    public class ReceiveMsgModel
    {
        public int RouteId { get; set; }
        public int MemberId { get; set; }
        public double[] Point { get; set; }
        public double Speed { get; set; }
        public bool IsCompleted { get; set; }
        public double EndDistance { get; set; }
        public double PreDistance { get; set; }
        public double WeightKg { get; set; }
        public int Competitionid { get; set; }
        public bool Saved { get; set; }//是否保存
        /// <summary>
        /// Needs exactly 10 fields, in the order RouteId, MemberId, Point as two numbers joined by
        /// ':', IsCompleted, Speed, PreDistance, EndDistance, WeightKg, Competitionid, Saved. For
        /// example "5,12,120.1:30.2,1,25.5,100,200,70,3,0" gives Point [120.1, 30.2], IsCompleted
        /// true and Saved false. A missing ':' or an unparsable number throws inside the try and
        /// yields null; numbers parse with the current culture.
        /// </summary>
        public static ReceiveMsgModel Parse(string str)
        {
            string[] vals = str.Split(',');
            if (vals.Length != 10) return null;
            try
            {
                ReceiveMsgModel model = new ReceiveMsgModel();
                model.RouteId = Convert.ToInt32(vals[0]);
                model.MemberId = Convert.ToInt32(vals[1]);
                model.Point = new[] { double.Parse(vals[2].Split(':')[0]), double.Parse(vals[2].Split(':')[1]) };
                model.IsCompleted = ToBoolean(vals[3]);
                model.Speed = Convert.ToDouble(vals[4]);
                model.PreDistance = Convert.ToDouble(vals[5]);
                model.EndDistance = Convert.ToDouble(vals[6]);
                model.WeightKg = Convert.ToDouble(vals[7]);
                model.Competitionid = Convert.ToInt32(vals[8]);
                model.Saved = ToBoolean(vals[9]);
                return model;
            }
            catch { return null; }
        }

        /// <summary>
        /// Treats "0" as false and any other integer, such as "2", as true; text such as "true"
        /// fails int.Parse, so Parse returns null.
        /// </summary>
        static bool ToBoolean(string str)
        {
            return Convert.ToBoolean(int.Parse(str));
        }
    }
}
