/*
 * Wraps HTTP calls to the server at ConfigHelper.Host for the API classes that derive from it. One
 * static HttpClient, handler and cookie container serve every instance, so cookies set on async
 * responses are sent on later calls. Most async helpers refresh the Language header and then
 * return raw bytes, text or Newtonsoft-deserialized JSON. The synchronous Get, Post and Upload use
 * HttpWebRequest instead. They copy the shared cookies into a fresh per-request container and set
 * Language, Accept and User-Agent themselves. Relative URLs are joined to the host by plain string
 * concatenation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NuGet;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    public abstract class ApiBase
    {
        /// <summary>
        /// Static, so every subclass instance sends through one client and its connection pool; it
        /// is built once in the static constructor.
        /// </summary>
        private static HttpClient httpClient;
        private static HttpClientHandler httpClientHandler;
        /// <summary>
        /// Serves as the handler's cookie store, so cookies set on HttpClient responses collect
        /// here; the cookies property reads them for the HttpWebRequest calls.
        /// </summary>
        private static CookieContainer _cookieContainer = new CookieContainer();
        /// <summary>
        /// Returns only the cookies that match the ConfigHelper.Host URI, as a new collection, so
        /// adding to the result leaves the container unchanged.
        /// </summary>
        public static CookieCollection cookies { get => _cookieContainer.GetCookies(new Uri(ConfigHelper.Host)); }

        static ApiBase()
        {
            // Gzip or deflate bodies are decompressed transparently; UseCookies with the shared
            // container makes the handler send and store cookies itself.
            httpClientHandler = new HttpClientHandler {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                CookieContainer = _cookieContainer,
                UseCookies = true
            };
            httpClient = new HttpClient(httpClientHandler);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Produces a header such as "WPF/<AppVersion>"; the sync calls copy this same text
            // onto their HttpWebRequest.
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("WPF", ConfigHelper.AppVersion));
        }

        /// <summary>
        /// Writes the bytes from GetAsync to fileName, creating or overwriting it; a non-success
        /// status returns false and leaves the file untouched.
        /// </summary>
        protected async Task<bool> GetAsFileAsync(string url,string fileName)
        {
            var data =  await GetAsync(url);
            if (data != null)
            {
                using (var fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    fileStream.Write(data, 0, data.Length);
                }
                return true;
            }
            return false;
        }

        protected async Task<byte[]> GetAsync(string url)
        {
            AddLanguage();
            // The url is appended to the host string with no separator added. A non-success status
            // yields null rather than an exception, while network failures still throw.
            var response = await httpClient.GetAsync(ConfigHelper.Host + url, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false); ;
        }

        protected async Task<byte[]> GetUrlAsync(string url)
        {
            // Takes an absolute url and skips AddLanguage, so it sends whatever Language header
            // the last refreshing call left, or none before any such call.
            var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false); ;
        }

        protected async Task<T> GetAsync<T>(string url)
        {
            AddLanguage();
            // The status code isn't checked here: the body of any response goes to ParseJsonAsync.
            var response = await httpClient.GetAsync(ConfigHelper.Host + url, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            return await ParseJsonAsync<T>(response);
        }

        private async Task<T> ParseJsonAsync<T>(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            Console.WriteLine(content);
            // Local handling converts parsed dates to local time, e.g. a UTC 02:00 value read at
            // UTC+8 becomes 10:00.
            return JsonConvert.DeserializeObject<T>(content, new JsonSerializerSettings()
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            });
        }


        /// <summary>
        /// Each file is keyed by its file name only. Two paths with the same file name make Add
        /// throw ArgumentException. The opened files are closed when the upload ends or fails.
        /// </summary>
        protected string Upload(string url, Object data, IList<string> files)
        {
            var dic = new Dictionary<string, System.IO.Stream>();
            try
            {
                foreach (var item in files)
                {
                    // If an open throws partway through, the finally block still disposes the
                    // streams already added.
                    var st = System.IO.File.OpenRead(item);
                    dic.Add(System.IO.Path.GetFileName(item), st);
                }
                return Upload(url, data, dic);
            }
            finally
            {
                foreach (var st in dic.Values)
                {
                    st.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends data's properties as form fields and each stream as a file part in one synchronous
        /// multipart/form-data POST, and returns the response body as text.
        /// </summary>
        protected string Upload(string url, Object data, Dictionary<string, System.IO.Stream> files)
        {
            var request = (HttpWebRequest)WebRequest.Create(ConfigHelper.Host + url);
            request.UserAgent = httpClient.DefaultRequestHeaders.UserAgent.ToString();
            request.Headers.Add("Language", PubCommData.Language);
            // Cookies that this response sets stay in this per-request container and are not
            // stored back in _cookieContainer.
            request.CookieContainer = new CookieContainer();
            foreach (Cookie item in cookies)
            {
                request.CookieContainer.Add(item);
            }
            //生成post内容
            var postNVC = new StringBuilder();
            // Data is round-tripped through JSON into string pairs, so it must be a flat object
            // (an int property 5 becomes "5"); nested objects or arrays can't map to strings.
            var postData = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(data));
            foreach (var item in postData)
            {
                postNVC.Append(WebUtility.UrlEncode(item.Key + "=" + item.Value + "&"));

            }

            // The N format gives 32 hex digits without hyphens, which serves as the part
            // delimiter.
            var boundary = string.Format("{0:N}", Guid.NewGuid());
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (var requestStream = request.GetRequestStream())
            using (var writer = new System.IO.StreamWriter(requestStream))
            {
                foreach (var pair in postData)
                {
                    // Each part opens with CRLF, --boundary, CRLF; the CRLF before the first
                    // boundary falls in the preamble, which multipart parsers ignore.
                    writer.Write("\r\n--" + boundary + "\r\n");
                    writer.Write("Content-Disposition: form-data; name=\"" + pair.Key + "\"\r\n\r\n" + pair.Value);
                }
                foreach (var file in files)
                {
                    //file
                    writer.Write("\r\n--" + boundary + "\r\n");
                    // The dictionary key serves as both the field name and the file name.
                    writer.Write("Content-Disposition: form-data; name=\"" + file.Key + "\"; filename=\"" + file.Key + "\"");
                    writer.Write("\r\nContent-Type: application/octet-stream\r\n\r\n");
                    // The writer buffers its text, so the part headers must be flushed before the
                    // file bytes go straight into requestStream; without this the headers would
                    // land after the content.
                    writer.Flush();
                    // Copies from the stream's current position to its end, so a stream already
                    // read to its end sends an empty part.
                    file.Value.CopyTo(requestStream);
                }
                // The closing delimiter ends with --. Disposing the writer flushes it and closes
                // the request stream, and both must happen before GetResponse.
                writer.Write("\r\n--" + boundary + "--\r\n");
            }
            // GetResponse throws WebException on error statuses, so failures surface as
            // exceptions, not as an empty string.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                if (responseStream == null)
                    return string.Empty;
                using (var reader = new System.IO.StreamReader(responseStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private string GetMimeType(string extension)
        {
            // Matches by substring and checks .txt first, so a string containing both .txt and
            // .png gets text/plain.
            if (extension.Contains(".txt"))
                return "text/plain";
            else if (extension.Contains(".png"))
                return "image/png";
            return "application/octet-stream";
        }

        protected async Task<string> PostAsync(string url, Object data)
        {
            StringContent content;
            if (data != null)
            {
                #region
                // With AssumeUniversal the converter writes each DateTime in UTC with a literal Z
                // and milliseconds: a local 10:00 at UTC+8 goes out as 02:00:00.000Z. The ':' in
                // the pattern is CurrentCulture's time separator.
                var setting = new JsonSerializerSettings
                {
                    Converters = { new IsoDateTimeConverter
                    {
                        DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ" ,
                        Culture = CultureInfo.CurrentCulture,
                        DateTimeStyles = DateTimeStyles.AssumeUniversal
                    } }
                };
                content = new StringContent(JsonConvert.SerializeObject(data, Formatting.None, setting), Encoding.UTF8, "application/json");
                #endregion
            }
            else
            {
                // An empty body with no media type, which StringContent labels text/plain.
                content = new StringContent("", Encoding.UTF8);
            }
            AddLanguage();

            var response = await httpClient.PostAsync(ConfigHelper.Host + url, content).ConfigureAwait(false);
            // Returns the raw body whatever the status code.
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        protected async Task<T> PostAsync<T>(string url, Object data)
        {
            StringContent content;
            if (data != null)
            {
                // Uses Newtonsoft's default date settings rather than the UTC converter in
                // PostAsync, so dates are not forced to UTC.
                content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            }
            else
            {
                content = new StringContent("", Encoding.UTF8);
            }
            AddLanguage();
            var response = await httpClient.PostAsync(ConfigHelper.Host + url, content).ConfigureAwait(false);
            return await ParseJsonAsync<T>(response);
        }


        /// <summary>
        /// Language is a default header on the shared static client. It is replaced before each
        /// request so that the current PubCommData.Language is sent.
        /// </summary>
        private void AddLanguage()
        {
            httpClient.DefaultRequestHeaders.Remove("Language");
            httpClient.DefaultRequestHeaders.Add("Language", PubCommData.Language);
        }

        public string Get(string url)
        {
            var uri = url;
            // Any url that contains "http" anywhere is used as given; otherwise "Map/X" becomes
            // Host + "Map/X".
            if (uri.IndexOf("http") == -1)
            {
                uri = ConfigHelper.Host + uri;
            }
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            request.UserAgent = httpClient.DefaultRequestHeaders.UserAgent.ToString();
            request.Accept = "application/json";
            request.Headers.Add("Language", PubCommData.Language);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.CookieContainer = new CookieContainer();
            foreach (Cookie item in cookies)
            {
                request.CookieContainer.Add(item);
            }
            // GetResponse throws WebException on error statuses; a successful body is read whole
            // as text.
            using (var reader = new System.IO.StreamReader(request.GetResponse().GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public T Get<T>(string url)
        {
            // Default settings apply here, so dates are not converted to local time as they are in
            // ParseJsonAsync.
            return JsonConvert.DeserializeObject<T>(Get(url));
        }

        public string Post(string url, Object data)
        {
            // Unlike Get, url is always prefixed with Host and no decompression is requested.
            var request = (HttpWebRequest)WebRequest.Create(ConfigHelper.Host + url);
            request.Method = "POST";
            request.UserAgent = httpClient.DefaultRequestHeaders.UserAgent.ToString();
            request.Accept = "application/json";
            request.Headers.Add("Language", PubCommData.Language);
            request.CookieContainer = new CookieContainer();
            foreach (Cookie item in cookies)
            {
                request.CookieContainer.Add(item);
            }
            request.ContentType = "application/json";
            // 创建请求流
            if (data != null)
            {
                // Disposing the writer closes the request stream before GetResponse is called.
                using (var writer = new System.IO.StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(JsonConvert.SerializeObject(data));
                }
            }
            else
            {
                // Declares an empty body, because the request stream is never opened when data is
                // null.
                request.ContentLength = 0;
            }
            using (var responseStream = request.GetResponse().GetResponseStream())
            using (var reader = new System.IO.StreamReader(responseStream))
            {
                return reader.ReadToEnd();
            }
        }

        public T Post<T>(string url, Object data)
        {
            return JsonConvert.DeserializeObject<T>(Post(url, data));
        }

        protected byte[] GetBytes(string url)
        {
            // Takes an absolute url and sends none of the Language, cookie or User-Agent headers
            // that the other calls add.
            using (var webResponse = WebRequest.Create(url).GetResponse() as HttpWebResponse)
            using (var stream = webResponse.GetResponseStream())
            {
                return stream.ReadAllBytes();
            }
        }
    }
}
