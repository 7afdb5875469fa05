/*
 * Turns the per-tick samples gathered during a ride into a summary record and uploads it. SaveData
 * derives training metrics from RiderDatas and fills a MapInterruptRecord from this object's
 * route, device and progress state. It writes every sample as one line of a new text file,
 * optionally saves a base64 image as a PNG beside it, and passes the record and both file paths to
 * MapWorkoutService.AddServerRecordCyclingData. Whenever RiderDatas is non-empty, CurrentUser and
 * CurrentRoute with its RouteInstance must be set before saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Apis.Models;
using Rhino.ZalriTra.Services.Helper;
using Newtonsoft.Json;


namespace Rhino.ZalriTra.CefGis.Model
{
    public class RecorderDataModel
    {
        private readonly MapWorkoutService service = new MapWorkoutService();

        public t_user CurrentUser { get; set; }
        /// <summary>
        /// Requires CurrentUser to be assigned; reading this while CurrentUser is null throws.
        /// </summary>
        public int BelongUserId => CurrentUser.Id;
        
        /// <summary>
        /// Samples in recording order; SaveData takes Ticks from the last one and writes all of
        /// them to the record file.
        /// </summary>
        public List<TargetData> RiderDatas = new List<TargetData>();
        public bool IsCompleted { get; set; }
        public bool IsNeedRanking { get; set; }
        public int ContinueIndex { get; set; }
        public CyclingStateEnum CyclingState { get; set; }
        public int Competitionid { get; set; }
        public double EndDistance { get; set; }

        public double PreDistance { get; set; }
        public string ContinueMark { get; set; }
        public int ManufacturerId { get; set; }
        public int? AntModelId { get; set; }
        public Route CurrentRoute { get; set; }
        public string DeviceNumber { get; set; }
        public SendDataMode SendDataMode { get; set; }

        public double SlopeGrade { get; set; }
        public double Elevation { get; set; }
        public double CurrentRouteStartDistance { get; set; }
        public DateTime StartTime { get; set; }

        public bool Saved { get; set; }
        public int GlobalCyclingId { get; set; }

        public JsonResult<AddMapRecordResultModel> SaveData(CyclingModel cyclingModel, SelectParamModel selectParam, DateTime createTime, string base64Image = "")
        {
            // An empty recording counts as success: nothing is written or sent, and data stays
            // null.
            if (RiderDatas.Count <= 0)
            {
                return new JsonResult<AddMapRecordResultModel>() { result = true };
            }
            

            // A random base name means each save writes a new record file rather than appending to
            // an earlier one.
            string filePathName = Guid.NewGuid().ToString();
            int ftp = TargetHelper.GetFtp();
            double NP = TargetHelper.GetNP(RiderDatas);
            double IF = NP / ftp;
            // Sample count times NP times IF, over ftp times 3600, as a percentage. With 3600
            // samples, NP 200 and ftp 250, IF is 0.8 and TSS is 3600*200*0.8/(250*3600)*100 = 64.
            double TSS = RiderDatas.Count * NP * IF / (ftp * 3600) * 100;
            double AveragePower = TargetHelper.AveragePower(RiderDatas);

            var AntManufacturer = service.GetAntManufacturer(ManufacturerId);

            string id = Guid.NewGuid().ToString();
            // Kj is the summed power divided by 1000. WeightKg and both weights come from
            // PubCommData.CurrentUser rather than the CurrentUser property. GlobalCyclingId is
            // taken from selectParam, not from this object's property, and Param keeps selectParam
            // as JSON.
            MapInterruptRecord record = new MapInterruptRecord()
            {
                Id = id,
                RouteId = CurrentRoute.RouteInstance.Id,
                RouteName = CurrentRoute.RouteInstance.Name,
                TotalDistance = CurrentRoute.RouteInstance.Distance,
                UserId = BelongUserId,
                RecordFileName = $"{filePathName}.txt",
                Ftp = ftp,
                IF = Math.Round(IF, 2),
                Kj = (RiderDatas.Sum(a => a._Power)) / 1000,
                Tss = Math.Round(TSS, 2),
                EndDistance = EndDistance,
                IsCompleted = IsCompleted,
                NormalizedPower = Math.Floor(NP),
                AveragePower = AveragePower,
                MaxPower = RiderDatas.Max(a => a._Power),
                WeightKg = Math.Round(AveragePower / PubCommData.CurrentUser.Weight, 2),
                Weight = PubCommData.CurrentUser.Weight,
                BicycleWeight = PubCommData.CurrentUser.BicycleWeight,
                ContinueMark = ContinueMark,
                ContinueIndex = ContinueIndex,
                IsDelete = false,
                MapCompetitionId = Competitionid,
                ManufacturerName = AntManufacturer?.Name ?? "",
                DeviceNumber = DeviceNumber,
                IsRanking = IsNeedRanking,
                CurrentRouteStartDistance = CurrentRouteStartDistance,
                ManufacturerId = ManufacturerId,
                AntModelId = AntModelId,
                StartTime = StartTime,
                CreateTime = createTime,
                Ticks = RiderDatas.Last().Ticks,
                Mode = cyclingModel.ToString(),
                Param = JsonConvert.SerializeObject(selectParam),
                GlobalCyclingId = selectParam.GlobalCyclingId,
            };
            record.SpeedRange = null;

            // Share of the route ridden since CurrentRouteStartDistance, rounded to two places and
            // capped at 1: EndDistance 15 from a start of 5 on a route of length 20 gives 0.5.
            double progress = Math.Round((EndDistance - record.CurrentRouteStartDistance) / CurrentRoute.RouteInstance.Distance, 2);
            record.Progress = progress > 1 ? 1 : progress;

            // Only positive cadence readings count toward the average, so pauses and missing
            // readings do not pull it down; with none, AverageCadence keeps its default.
            var avaCadence = RiderDatas.Where(x => x._Cadence.HasValue && x._Cadence.Value > 0);
            if (avaCadence.Any())
            {
                record.AverageCadence = Math.Round(avaCadence.Average(a => a._Cadence.GetValueOrDefault(0)));
            }
            
            record.MaxCadence = Math.Round(RiderDatas.Max(a => a._Cadence.GetValueOrDefault(0)));

            // Unlike cadence, heart rate averages missing readings as 0.
            record.AverageHeartRate = Math.Round(RiderDatas.Average(a => a._HeartRate.GetValueOrDefault(0)));
            record.MaxHeartRate = RiderDatas.Max(a => a._HeartRate.GetValueOrDefault(0));

            string directory = FileHelper.GetDataDire("MapWorkoutRecords");
            string path = directory + $@"/{filePathName}.txt";
            List<string> filePaths = new List<string>();
            // OpenWrite does not truncate, so the seek to the end appends; with a fresh file name
            // the file starts empty either way. Each sample becomes one CRLF-terminated line in
            // TargetData.Write format.
            using (FileStream fs = new FileInfo(path).OpenWrite())
            {
                StreamWriter sw = new StreamWriter(fs);
                //开始写入
                sw.BaseStream.Seek(0, SeekOrigin.End);

                RiderDatas.ForEach(a => { sw.Write(a.Write() + "\r\n"); });

                sw.Flush();
                // Closing the writer also closes the file stream, after Flush has pushed out the
                // buffered lines.
                sw.Close();
                filePaths.Add(path);
            }    

            if (!string.IsNullOrEmpty(base64Image)) //关闭骑行记录时传入了图片，则保存
            {
                string imagePath = directory + $@"/{ Guid.NewGuid().ToString()}.png";
                // Strips the listed data-URL prefixes so that only the base64 payload is decoded;
                // any other prefix stays in the string and makes FromBase64String throw a
                // FormatException.
                string base64Data = base64Image.Replace("data:image/png;base64,", "").Replace("data:image/jgp;base64,", "").Replace("data:image/jpg;base64,", "").Replace("data:image/jpeg;base64,", "");
                byte[] imageBytes = Convert.FromBase64String(base64Data);

                using (MemoryStream ms = new MemoryStream(imageBytes))
                {
                    // Whatever format the bytes hold, the image is re-encoded as PNG to match the
                    // .png name.
                    using (Image image = Image.FromStream(ms))
                    {
                        image.Save(imagePath, ImageFormat.Png);
                    }
                }
                filePaths.Add(imagePath);
            }

            // The record and its files go to the service in one call; the service's result flag,
            // error and data are copied into a fresh result object.
            var result = service.AddServerRecordCyclingData(record, filePaths);

            return new JsonResult<AddMapRecordResultModel>
            {
                result = result.result,
                errMsg = result.errMsg,
                data = result.data
            };
        }
    }

    public class SelectParamModel
    {
        public int OnlineUserId { get; set; }
        public string ContinueMark { get; set; }
        public int? ContinueIndex { get; set; }
        public int RouteId { get; set; }
        public int CompetitionId { get; set; }
        public double EndDistance { get; set; }

        public List<string> RankingsId { get; set; }
        public int GlobalCyclingId { get; set; }
    }
}
