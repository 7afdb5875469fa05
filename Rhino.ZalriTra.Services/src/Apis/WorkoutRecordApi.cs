/*
 * Client calls for workout records, built on the ApiBase helpers. Most methods send one GET or
 * POST and read the result flag of the JsonResult reply, turning its data into WorkoutRecord
 * lists. Add uploads a record with its local image and text files, and SyncRecordDataFile
 * downloads a record's data file into that same local WorkoutRecords directory.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    internal class WorkoutRecordApi : ApiBase
    {
        public async Task<bool> Add(WorkoutRecord info)
        {
            var imgFile = new FileInfo(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.Id.ToString() + ".png");
            var txtFile = new FileInfo(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.Id.ToString() + ".txt");

            // The upload list holds the record's .png and .txt paths, both named by its Id inside
            // the WorkoutRecords data directory; for Id 42 they end in 42.png and 42.txt.
            List<string> fileList = new List<string>();
            fileList.Add(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.Id.ToString() + ".png");

            fileList.Add(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.Id.ToString() + ".txt");

            // Upload returns the reply body as a string, which is parsed here, and its "result"
            // value becomes the return value.
            JObject reply = JObject.Parse(Upload("WorkoutRecord/Add", info, fileList));
            var result = reply.Value<bool>("result");
            return result;
        }
        public async Task<List<WorkoutRecord>> GetList()
        {
            var response = await GetAsync<JsonResult<dynamic>>("WorkoutRecord/AsyncAll");
            if (response.result)
            {
                // The data part is turned back into text and deserialized into records; when
                // result is false an empty list is returned rather than null.
                var list = JsonConvert.DeserializeObject<List<WorkoutRecord>>(response.data.ToString());
                return list;
            }
            return new List<WorkoutRecord>();
        }
        /// <summary>
        /// 从服务器同步骑行记录的数据文件
        /// </summary>
        /// <param name="fileName">文件名，不含路径</param>
        /// <returns></returns>
        public async Task<bool> SyncRecordDataFile(string fileName)
        {
            var path = System.IO.Path.Combine(FileHelper.GetDataDire("WorkoutRecords"), fileName);
            // An existing local file counts as synced and returns true without asking the server,
            // so a file that is already present is never downloaded again.
            if (File.Exists(path))
            {
                return true;
            }
            var result = await GetAsFileAsync($"WorkoutRecord/GetRecordDataFile?fileName={fileName}", path);
            return result;
        }
        public async Task<List<object>> GetCount()
        {
            var response = await GetAsync<JsonResult<dynamic>>("WorkoutRecord/Count");
            if (response.result)
            {
                var list = JsonConvert.DeserializeObject<List<object>>(response.data.ToString());
                return list;
            }
            // Unlike the list methods, a failed reply yields null here, so callers must check for
            // null.
            return null;
        }
        public async Task<bool> Delete(string id)
        {
            var response = await PostAsync<JsonResult>("WorkoutRecord/Delete", new { id });
            return response.result;
        }
        public async Task<JsonResult> AddComment(string id, string roomComment, DateTime roomCommentTime, string roomCommentHeadImg)
        {
            // The anonymous object's property names come from the parameter names, so renaming a
            // parameter changes the field names sent to the server.
            var response = await PostAsync<JsonResult>("WorkoutRecord/AddComment", new { id, roomComment, roomCommentTime, roomCommentHeadImg });
            return response;
        }
        public async Task<List<WorkoutRecord>> GetLightWeightAll()
        {
            var response = await GetAsync<JsonResult<dynamic>>("WorkoutRecord/GetLigthWeightAll");
            if (response.result)
            {
                var list = JsonConvert.DeserializeObject<List<WorkoutRecord>>(response.data.ToString());
                return list;
            }
            return new List<WorkoutRecord>();
        }
        public async Task<List<WorkoutRecord>> GetListByIds(IEnumerable<string> ids)
        {
            // Ids are joined with commas into the query string, so a and b give ids=a,b; an empty
            // sequence sends ids= with no value.
            var response = await GetAsync<JsonResult<dynamic>>("WorkoutRecord/GetListByIds?ids=" + string.Join(",", ids));
            if (response.result)
            {
                var list = JsonConvert.DeserializeObject<List<WorkoutRecord>>(response.data.ToString());
                return list;
            }
            return new List<WorkoutRecord>();
        }
        public async Task<JsonResult> UploadToStrava(string id)
        {
            // The whole JsonResult is returned rather than a bool, so callers get the reply object
            // itself.
            return await PostAsync<JsonResult>("WorkoutRecord/UploadToStrava", new { id });
        }
    }
}
