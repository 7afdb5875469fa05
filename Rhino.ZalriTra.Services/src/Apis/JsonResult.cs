/*
 * Deserialization targets for server replies: a bool result, errMsg text and typed data.
 */
namespace Rhino.ZalriTra.Services.Apis
{
    public class JsonResult
    {
        public bool result { get; set; }
        public string errMsg { get; set; }
    }

    public class JsonResult<T> : JsonResult
    {
        public T data { get; set; }
    }
}
