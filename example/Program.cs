/*
 * Signs in with the login ID and password from the command line and returns unless sign-in
 * succeeds. It then sets the token and three endpoint URLs as static fields on DataUpLoader, which
 * the later upload calls read, so they must be set first. A JobRequest's analysis parameters are
 * uploaded, then a child-pond link built against that job, then a small result file. Finally it
 * downloads the parameters with the token, prints chosen fields and deletes the work files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OAuth2Lib;
using PondDownLoader.Class;
using PondUpLoader.Class;
using PondUpLoader.Class.Com;
using PondUpLoader.Class.Request;
using DownUtils = PondDownLoader.Class.Utils;

namespace Example
{
    /// <summary>
    /// ライブラリの使用例：サインインし、解析パラメータ・子池リンク・解析結果をアップロードし、
    /// パラメータをダウンロードして読み出す
    /// 使い方：Example ログインID パスワード
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            //サインイン（スタンドインの設定と同じClient ID / Secret）
            var manager = new Manager { ClientId = "backend-client", SecretId = "backend-secret" };
            // Needs at least two arguments; with fewer, indexing args throws
            // IndexOutOfRangeException before any request is made.
            var (stat, token) = await manager.GetAccessToken(args[0], args[1]);
            Console.WriteLine($"sign-in: {stat} {token} {manager.ErrorMessage}");
            // Any status other than Ok ends the run, so no upload is attempted without a valid
            // token.
            if (stat != Manager.AuthResultStat.Ok) { return; }

            // Static and shared, so every following DataUpLoader call in this run uses this token.
            DataUpLoader.OuathKey = token;
            DataUpLoader.UploadAnalyzeParamUrl = "http://pondservice.example/hanran/parameter/mparameterhanran";
            DataUpLoader.UploadAnalyzeParamLinkUrl = "http://pondservice.example/hanran/parameter/mrelationhanran";
            DataUpLoader.UploadAnalyzeResultUrl = "http://pondservice.example/hanran/result/rresulthanran";

            //解析パラメータ
            var job = new JobRequest();
            job.Init();
            job.ParentPondId = "P001";
            UploadAnalyzeParam p = job.AnalyzeParam;
            p.AnalyzeTime = 60;
            p.RoughnessCoefficient = 0.025;
            p.OutputInterval = 5;
            p.FlowCalcMethodEnum = FlowCalcMethodEnum.Costa;
            p.MeshSizeEnum = MeshSizeEnumCls.Rect10M;
            p.OutFlowDirEnum = DirectionEnumCls.East;
            p.DamHeight = 3.5;
            p.TotalStorage = 1200;
            p.LowerLeft = new PointBL { Lat = 35.5, Lon = 139.5 };
            p.TopRight = new PointBL { Lat = 35.52, Lon = 139.53 };
            p.BreakPoint = new PointBL { Lat = 35.51, Lon = 139.515 };
            p.JpRectNo = 9;
            p.CityCode = "13101";
            // Item1 of the returned tuple is the status and Item2 the response text; the status is
            // printed, not checked.
            var res = await DataUpLoader.UploadParam(job.ToParamJson(job.ParentPondId));
            Console.WriteLine($"upload param: {res.Item1} {res.Item2}");

            //子池リンク
            var child = new UploadAnalyzeParamLink
            {
                PondId = "P002",
                BreakPoint = new PointBL { Lat = 35.515, Lon = 139.52 },
                OutFlowDirEnum = DirectionEnumCls.South,
                FlowArea = "35.51,139.51@35.51,139.52@35.52,139.52@35.51,139.51",
                InFlowRate = 0.8,
                CityCode = "13101"
            };
            // The link JSON is built from both the child and the job, so it is uploaded as part of
            // the parent job P001. FlowArea lists four lat,lon pairs joined by '@', the last
            // repeating the first to close the ring.
            res = await DataUpLoader.UploadLinkParam(child.ToParamLinkJson(job));
            Console.WriteLine($"upload link: {res.Item1} {res.Item2}");

            //解析結果ファイル（ファイル名から要求と経過分を読む）
            var workDir = Path.Combine(Path.GetTempPath(), "pond-example");
            // Created first because File.WriteAllText does not create missing directories.
            Directory.CreateDirectory(workDir);
            // The name carries the pond ID and, as its last '-' part, 30 minutes elapsed.
            var resultFile = Path.Combine(workDir, job.ParentPondId + "-H_JIKANBETSU_SUISHIN-30.shp");
            File.WriteAllText(resultFile, "result of " + job.ParentPondId);
            res = await DataUpLoader.UploadResult(CfRequestCls.WaterDepth, job, resultFile);
            Console.WriteLine($"upload result: {res.Item1} {res.Item2}");

            //パラメータのダウンロードと読み出し
            res = await DataUpLoader.DownLoadParam(token, job.ParentPondId);
            Console.WriteLine($"download param: {res.Item1}");
            if (res.Item1 == DataUpLoader.TermResultStatus.Ok)
            {
                // Expects a JSON array whose first element holds a "fields" object; an empty array
                // or a non-array body makes this line throw.
                var fields = JArray.Parse(res.Item2)[0]["fields"].ToObject<Dictionary<string, object>>();
                Console.WriteLine("  ffKaisekiJikan: " + DownUtils.ConvertJsonFieldToDbl(fields, "ffKaisekiJikan"));
                Console.WriteLine("  city_code: " + DownUtils.ConvertJsonFieldToStr(fields, "city_code"));
                // The "point" field is a WKT point string, turned here into a lat/lon pair.
                var bp = DownUtils.ConvertJsonFieldToStr(fields, "point").ConvertPosFromWktPoint();
                Console.WriteLine($"  point: {bp.lat} {bp.lon}");
                Console.WriteLine("  polygon: " + string.Join(" / ", DownUtils.ConvertJsonFieldToStr(fields, "polygon").ConvertPosFromWktPolygon()));
                // Splits decimal degrees into degree, minute and second parts for display.
                var lat = DownUtils.ConvertBl10To60(bp.lat);
                var lon = DownUtils.ConvertBl10To60(bp.lon);
                Console.WriteLine($"break point: {lat.degree}°{lat.minute}'{lat.second}\" {lon.degree}°{lon.minute}'{lon.second}\"");
            }

            //作業ファイルの削除
            DownUtils.DeleteFiles(workDir, "*.shp");
            // Prints True when the "*.shp" delete above removed the result file.
            Console.WriteLine("work files deleted: " + !File.Exists(resultFile));
        }
    }
}
