/*
 * Turns a ride's samples into colored speed segments along a route. Each sample's speed falls in a
 * 10-wide band, and consecutive samples in the same band share a bucket. Each bucket's end is its
 * largest distance as a fraction of RouteDistance, and a final bucket closes the range at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.ZalriTra.CefGis.Model;

namespace Rhino.ZalriTra.CefGis.Units
{
    public class MapSpeedRange
    {
        /// <summary>
        /// Band edges; a speed outside 0 to 150 gets the band {0, 0}.
        /// </summary>
        private static int[] cycling_speed = new int[] {0,10,20,30,40,50,60,70,80,90,100,110,120,130,140,150 };
        /// <summary>
        /// Each 10-wide band fits inside exactly one entry, as does {0, 0} (inside 0 to 20), so
        /// lookup order does not matter.
        /// </summary>
        static Dictionary<int[],string > speed_color = new Dictionary<int[], string>()
        {
            {new int[]{0,20 },"#61ff05" },
            {new int[]{20,30 },"#ffb700" },
            {new int[]{30,50 },"#ff003c" },
            {new int[]{50,60 },"#3366ff" },
            {new int[]{60,150 },"#9900ff" }
        };
        /// <summary>
        /// Band of the previous sample. The first sample always opens a bucket, because the list is
        /// empty then.
        /// </summary>
        private int[] pre_bucket=new int[2];
        List<Bucket> buckets;
        public List<Bucket> GetSpeedRange(List<TargetData> riderDatas,double RouteDistance)
        {
            buckets = new List<Bucket>();
            
            for (int i = 0; i < riderDatas.Count; i++)
            {
                  var speedscope = GetCyclingSpeedscope (riderDatas[i]._Speed);
                  var color = GetSpeedColor(speedscope);
                if (buckets.Count > 0 && speedscope.SequenceEqual(pre_bucket))
                {
                    buckets.Last().Container.Add(new Record() { Distance = riderDatas[i]._Distance, Speed = riderDatas[i]._Speed });
                    continue;
                }
                List<Record> container = new List<Record>();
                container.Add(new Record() { Distance = riderDatas[i]._Distance, Speed = riderDatas[i]._Speed });
                buckets.Add(new Bucket() { Min = speedscope[0], Max = speedscope[1], Color = color, Container = container });
                pre_bucket = speedscope;
            }
            double pre_percent = -1;
            for (int i= 0; i < buckets.Count; i++)
            {
                // Example: RouteDistance 1000 with samples (100, 15), (200, 18), (300, 25) gives
                // buckets 10–20 ending at 0.2 and 20–30 ending at 0.3, plus the closing bucket at
                // 1.
                var p = Math.Round(buckets[i].Container.Max(m => m.Distance) / RouteDistance, 6);
                // Equal consecutive ends are nudged by 0.000001 so that each stop differs from the
                // one before.
                if (p == pre_percent)
                {
                    p += 0.000001;
                }
                    
                buckets[i].Precent = p ;
                pre_percent = p;
            }
            // An empty riderDatas makes Last throw InvalidOperationException.
            if (buckets.Last().Precent < 1)
                buckets.Add(new Bucket { Precent = 1,Color="#0094fc"});

            return buckets;
        }


        string GetSpeedColor(int[] speedscope)
        {
            return speed_color.FirstOrDefault(n => (speedscope[0] >= n.Key[0] && speedscope[1] <= n.Key[1])).Value;
             
        }

        
        int[] GetCyclingSpeedscope(double speed)
        {
            int[] speedscope = new int[2];
            // The loop does not stop at a match, so a speed on an edge takes the higher band: 20
            // gives {20, 30}.
            for (int i = 0; i < cycling_speed.Length - 1; i++)
            {
                if (speed >= cycling_speed[i] && speed <= cycling_speed[i + 1])
                {
                    speedscope[0] = cycling_speed[i];
                    speedscope[1] = cycling_speed[i + 1];
                }
            }
            return speedscope;
        }
    }
}
