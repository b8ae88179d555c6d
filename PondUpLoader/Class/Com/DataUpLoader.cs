/*
 * Static HTTP helpers that post a result file with its JSON description, post parameter and
 * link-parameter JSON, and fetch parameter text. Each one returns a status value paired with the
 * response body. Every call reads shared static settings: the endpoint URLs, the key appended as
 * oauth_consumer_key and the timeout. All calls also share one static CookieContainer, so cookies
 * set by one response are sent on later calls, and these settings must be assigned before any
 * call. Each method builds its own HttpClientHandler and HttpClient, which are disposed when the
 * call ends. UploadResult derives its metadata from the upload file name and relies on
 * Utils.ToResultJson for the params part.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using PondUpLoader.Class.Request;

namespace PondUpLoader.Class.Com
{
    public static class DataUpLoader
    {
        /// <summary>
        /// Outcome reported to callers. UploadResult maps HTTP 401 to UnAuthorized, maps both HTTP
        /// 504 and a client timeout to TimeOut, and turns any other non-200 reply into Fail.
        /// </summary>
        public enum TermResultStatus
        {
            Ok,
            Fail,
            UnAuthorized,
            TimeOut
        }

        /// <summary>
        /// Appended unencoded to each upload endpoint as the oauth_consumer_key query value;
        /// DownLoadParam takes its key as an argument instead.
        /// </summary>
        public static string OuathKey { set; get; } = "";

        public static string CsrfToken { set; get; } = "";

        public static string CsrfSessionId { set; get; } = "";

        /// <summary>
        /// UploadResult applies this as the HttpClient timeout in whole seconds; going past it
        /// surfaces as TaskCanceledException, which becomes the TimeOut status.
        /// </summary>
        public static int TimeOutSecond { set; get; } = 100;
        public static bool UseProxyServer { set; get; } = false;

        /// <summary>
        /// Every handler this class creates uses this container, so cookies received by any call
        /// are replayed on later calls of all methods; replacing it through CookieObj drops them.
        /// </summary>
        public static CookieContainer _cookie = new CookieContainer();

        /// <summary>
        /// Each method appends "/?oauth_consumer_key=" plus OuathKey to its base URL, so a trailing
        /// slash here produces a double slash.
        /// </summary>
        public static string UploadAnalyzeResultUrl { get; set; } = "";

        public static string UploadAnalyzeParamUrl { get; set; } = "";
        public static string UploadAnalyzeParamLinkUrl { get; set; } = "";

        public static CookieContainer CookieObj
        {
            set => _cookie = value;
            get => _cookie;
        }

        /// <summary>
        /// Posts one result file as multipart form data with two parts: a "params" part holding the
        /// JSON from ToResultJson, and a file part whose form name combines the parent pond id, a
        /// request label and a time stamp. The file name must split on '-' into at least two
        /// pieces, and the second names the request. Unless that piece contains H_SAIDAI_SUISHIN, a
        /// third piece must be an integer count of minutes. For "abc-H_JIKANBETSU_SUISHIN-60.zip"
        /// the pieces are abc, H_JIKANBETSU_SUISHIN and 60, so calcTime is 60 and the result name
        /// is "abc-H_JIKANBETSU_SUISHIN-60.shp".
        /// </summary>
        public static async Task<(TermResultStatus, string)> UploadResult(CfRequestCls requestCls, JobRequest param, string uploadFilePath)
        {
            var resStat = TermResultStatus.Ok;
            // UTC moment of the upload, written into the JSON as both CreateTime and ModifyTime.
            var reTime = DateTime.UtcNow;

            
            var sfn = Path.GetFileNameWithoutExtension(uploadFilePath) ?? "";

            // Only the last extension is removed, so the .shp name keeps any other dot-separated
            // parts of the base name.
            string reFn = sfn + ".shp";

            string[] delimiters = { "-" };
            var buf = sfn.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            bool isMaxDepth = false;
            // Parsing runs before any try block, so a name with too few pieces or a non-numeric
            // minutes piece throws to the caller instead of returning Fail.
            if (buf[1].IndexOf("H_SAIDAI_SUISHIN", StringComparison.Ordinal) != -1)
            {
                isMaxDepth = true;
            }

            int calcTime = 0;
            if (!isMaxDepth)
            {
                // Max-depth files carry no time piece and keep calcTime 0, which puts their time
                // stamp at the fixed base time.
                calcTime = Convert.ToInt32(buf[2]);
            }
            var jsonChunk = param.ToResultJson(requestCls, reTime, reFn, calcTime, isMaxDepth);

            HttpClientHandler handler = new HttpClientHandler();
            // Using the shared container carries session cookies between this call and the other
            // methods.
            handler.CookieContainer = _cookie;
            //gzip解凍を有効にする
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            handler.UseCookies = true;

            string recvText;
            using (var client = new HttpClient(handler))
            {
                try
                {
                    var strEPoint = UploadAnalyzeResultUrl + "/?oauth_consumer_key=" + OuathKey;


                    // new TimeSpan(0, 0, n) accepts more than 59 seconds, so the default of 100
                    // becomes 1 minute 40 seconds.
                    client.Timeout = new TimeSpan(0, 0, TimeOutSecond);
                    client.DefaultRequestHeaders.ConnectionClose = false;
                    client.DefaultRequestHeaders.Add("Accept", "*/*");
                    client.DefaultRequestHeaders.Add("Accept-Language", "ja");
                    client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko");
                    client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
                    client.DefaultRequestHeaders.ExpectContinue = false;
                    client.DefaultRequestHeaders.Connection.Add("keep-alive");

                    using (var multiPartContent = new MultipartFormDataContent())
                    {
                        var jP = new StringContent(jsonChunk, Encoding.UTF8, "application/json");

                        multiPartContent.Add(jP, "params");
                        //file: 池不整合IDRealtimesuisin20170609200959に相当する部分
                        var pondId = param.ParentPondId;
                        // Unlike the label inside ToResultJson, this one depends only on
                        // isMaxDepth, not on requestCls.
                        var req = isMaxDepth ? "H_SAIDAI_SUISHIN" : "H_JIKANBETSU_SUISHIN";
                        var bTime = new DateTime(2014, 12, 31, 15, 0, 0);
                        // This is the same base time plus calcTime minutes that ToResultJson uses
                        // for the end time. With calcTime 60 the stamp is one hour after the base,
                        // formatted as yyyyMMddHHmmss; for max-depth files it is the base time
                        // itself.
                        bTime = bTime.AddMinutes(calcTime);
                        var fileId = "file" + pondId + req + bTime.ToString("yyyyMMddHHmmss");


                        //データ読み込み
                        var fi = new FileInfo(uploadFilePath);
                        // The bytes go out unchanged, because the helper encodes to Base64 and
                        // decodes back, returning a MemoryStream of the original file bytes.
                        HttpContent pfile1 = new StreamContent(Utils.ConvertStreamToBase64(File.OpenRead(fi.FullName)));
                        //ファイルのデータをFormDataのnameやfilenameによって判定しています

                        var cName = "\"" + fileId + "\"";
                        var fName = "\"" + fi.Name + "\"";

                        pfile1.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = cName,
                            FileName = fName
                        };
                        pfile1.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        multiPartContent.Add(pfile1);

                        recvText = "";
                        try
                        {
                            // A client timeout arrives as TaskCanceledException and is caught
                            // below as TimeOut; other transport errors fall to the general catch.
                            var postResult = await client.PostAsync(strEPoint, multiPartContent);

                            recvText = await postResult.Content.ReadAsStringAsync();
                            // Only exactly 200 counts as Ok; any other 2xx code falls to the
                            // default branch and reports Fail.
                            if (postResult.StatusCode != HttpStatusCode.OK)
                            {
                                switch (postResult.StatusCode)
                                {
                                    case HttpStatusCode.Unauthorized:
                                        resStat = TermResultStatus.UnAuthorized;
                                        break;
                                    case HttpStatusCode.GatewayTimeout:
                                        resStat = TermResultStatus.TimeOut;
                                        break;
                                    default:
                                        resStat = TermResultStatus.Fail;
                                        break;
                                }
                            }
                            else
                            {
                                resStat = TermResultStatus.Ok;
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            // recvText stays empty when the request times out.
                            resStat = TermResultStatus.TimeOut;
                        }
                        catch (Exception ex)
                        {
                            var errMsg = ex.Message;
                            // The exception message is appended to any body text already read,
                            // while the console line carries a fixed message rather than the
                            // exception text.
                            recvText += Environment.NewLine + errMsg;
                            errMsg = Environment.NewLine;

                            errMsg += "通信中にエラーが発生しました。";
                            Console.WriteLine(errMsg);
                            resStat = TermResultStatus.Fail;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the request itself, such as the upload file failing
                    // to open, and replaces recvText with the message.
                    var errMsg = ex.Message;

                    recvText = Environment.NewLine + errMsg;
                    Console.WriteLine(errMsg);
                    resStat = TermResultStatus.Fail;
                }
            }
            return (resStat, recvText);
        }

        /// <summary>
        /// Posts parameter JSON as a text/plain body to UploadAnalyzeParamUrl. A non-200 reply maps
        /// to UnAuthorized for 401 and to Fail otherwise. Unlike the other uploads, any exception,
        /// timeouts included, is rethrown to the caller instead of becoming a status. No timeout is
        /// set, so HttpClient's default timeout applies.
        /// </summary>
        public static async Task<(TermResultStatus, string)> UploadParam(string jsonText)
        {
            var resStat = TermResultStatus.Ok;

            var recvText = "";
            // Holds the caught exception so that the finally block can rethrow it.
            Exception exTemp = null;

            HttpClientHandler handler = new HttpClientHandler();
            handler.CookieContainer = _cookie;
            //gzip解凍を有効にする
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            handler.UseCookies = true;

            using (var client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.ConnectionClose = false;
                client.DefaultRequestHeaders.Add("Accept", "*/*");
                client.DefaultRequestHeaders.Add("Accept-Language", "ja");
                client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko");
                client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
                client.DefaultRequestHeaders.ExpectContinue = false;
                client.DefaultRequestHeaders.Connection.Add("keep-alive");

                try
                {
                    var strEPoint = UploadAnalyzeParamUrl + "/?oauth_consumer_key=" + OuathKey;

                    var jContent = new StringContent(jsonText, Encoding.UTF8, "text/plain");

                    var postResult = await client.PostAsync(strEPoint, jContent);

                    recvText = await postResult.Content.ReadAsStringAsync();
                    if (postResult.StatusCode != HttpStatusCode.OK)
                    {
                        resStat = postResult.StatusCode == HttpStatusCode.Unauthorized
                            ? TermResultStatus.UnAuthorized
                            : TermResultStatus.Fail;
                    }
                }
                catch (Exception ex)
                {
                    var errMsg = ex.Message;
                    recvText = Environment.NewLine + errMsg;
                    exTemp = ex;
                }
                finally
                {
                    if (exTemp != null)
                    {
                        throw exTemp;
                    }
                }
            }


            return (resStat, recvText);
        }

        /// <summary>
        /// Fetches parameter text for one pond with a GET, passing acsToken and pondId unencoded as
        /// query values. The work runs inside Task.Run and writes the captured resStat and
        /// recvText; the lambda's return value is discarded and the outer variables are returned. A
        /// non-success status prints the code and returns Fail with empty text. Exceptions are not
        /// caught and reach the caller.
        /// </summary>
        public static async Task<(TermResultStatus, string)> DownLoadParam(string acsToken, string pondId)
        {
            var resStat = TermResultStatus.Ok;

            var recvText = "";
            await Task.Run(async () =>
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.CookieContainer = _cookie;
                //gzip解凍を有効にする
                handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                handler.UseCookies = true;

                using (var client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.ConnectionClose = false;
                    client.DefaultRequestHeaders.Add("Accept", "*/*");
                    client.DefaultRequestHeaders.Add("Accept-Language", "ja");
                    client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko");
                    client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
                    client.DefaultRequestHeaders.ExpectContinue = false;

                    var sb = new StringBuilder();
                    sb.Append("http://pondservice.example/hanran/parameter/mparameterhanran/?oauth_consumer_key=");
                    sb.Append(acsToken);
                    sb.Append("&id=");
                    sb.Append(pondId);
                    var postResult = await client.GetAsync(sb.ToString());

                    recvText = await postResult.Content.ReadAsStringAsync();
                    // IsSuccessStatusCode accepts any 2xx code, unlike the uploads, which require
                    // exactly 200.
                    if (postResult.IsSuccessStatusCode == false)
                    {
                        var buf = "Code:" + postResult.StatusCode;
                        Console.WriteLine(buf);
                        resStat = TermResultStatus.Fail;
                        recvText = "";
                        return (resStat, recvText);
                    }
                }

                return (resStat, recvText);
            });
            return (resStat, recvText);
        }

        /// <summary>
        /// Posts link JSON as text/plain to UploadAnalyzeParamLinkUrl and maps the reply the same
        /// way as UploadParam, but catches errors instead of rethrowing. A TaskCanceledException
        /// gives TimeOut, and any other exception gives Fail with its message appended to recvText.
        /// No default headers and no TimeOutSecond are applied to this client.
        /// </summary>
        public static async Task<(TermResultStatus, string)> UploadLinkParam(string jsonText)
        {
            var resStat = TermResultStatus.Ok;

            var recvText = "";

            HttpClientHandler handler = new HttpClientHandler();
            handler.CookieContainer = _cookie;
            //gzip解凍を有効にする
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            handler.UseCookies = true;

            using (var client = new HttpClient(handler))
            {
                try
                {
                    var strEPoint = UploadAnalyzeParamLinkUrl + "/?oauth_consumer_key=" + OuathKey;

                    var jContent = new StringContent(jsonText, Encoding.UTF8, "text/plain");

                    try
                    {
                        var postResult = await client.PostAsync(strEPoint, jContent);

                        recvText = await postResult.Content.ReadAsStringAsync();
                        if (postResult.StatusCode != HttpStatusCode.OK)
                        {
                            resStat = postResult.StatusCode == HttpStatusCode.Unauthorized
                                ? TermResultStatus.UnAuthorized
                                : TermResultStatus.Fail;
                        }
                        else
                        {
                            resStat = TermResultStatus.Ok;
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        resStat = TermResultStatus.TimeOut;
                    }
                    catch (Exception ex)
                    {
                        var errMsg = ex.Message;
                        recvText += Environment.NewLine + errMsg;
                        errMsg = Environment.NewLine;

                        errMsg += "通信中にエラーが発生しました。";
                        Console.WriteLine(errMsg);
                        resStat = TermResultStatus.Fail;
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures raised while building the request content, before the post.
                    var errMsg = ex.Message;
                    recvText += Environment.NewLine + errMsg;
                    Console.WriteLine(errMsg);
                    resStat = TermResultStatus.Fail;
                }
            }

            return (resStat, recvText);
        }

    }
}
