/*
 * Carries profile fields with aggregate totals and maxima as a plain model of public get/set
 * properties and no logic of its own. Nothing here checks ranges, units or nulls, so those rules
 * rest entirely on the code that fills and reads an instance.
 */
namespace Rhino.ZalriTra.Services.Apis.Models
{
    public class SummaryResultModel
    {
        public string NickName { get; set; }
        public int Id { get; set; }
        public string Phone { get; set; }
        public string WxHeadImg { get; set; }
        public int Ftp { get; set; }
        public int Sex { get; set; }
        public string CountryCode { get; set; }
        public string CountryImg { get; set; }
        public double TotalKj { get; set; }
        public double MaxPower { get; set; }
        public double MaxHeartRate { get; set; }
        public double Weight { get; set; }
        public double BicycleWeight { get; set; }
        public int WheelDiameter { get; set; }
        public double Count { get; set; }
        public double TotalDistance { get; set; }
        public double TotalTicks { get; set; }
        /// <summary>
        /// TotalClimb, Kcal, MaxKcal, SingleElevationIncrease and SingleTripDistance are strings
        /// while neighbouring figures are doubles, so any arithmetic or comparison on them needs
        /// parsing first.
        /// </summary>
        public string TotalClimb { get; set; }
        public string Kcal { get; set; }
        public double TwentyMinutesMaxAP { get; set; }
        public string SingleElevationIncrease { get; set; }
        public double OneMinuteMaxAP { get; set; }
        public double SingleMaxCyclingTime { get; set; }
        public string MaxKcal { get; set; }
        public double FiveMinutesMaxAp { get; set; }
        public string SingleTripDistance { get; set; }
        public double CompleteRoute { get; set; }
        public string Tips { get; set; }
    }
}
