/*
 * Extension helpers that turn a JobRequest and its parts into the single-element JSON arrays sent
 * by DataUpLoader, plus small conversions. Each JSON builder fills one json model object, writes
 * coordinates as WKT text with SRID=4326, and returns the Newtonsoft output. If serialization
 * throws, the builder returns an empty string instead. ToResultJson and DataUpLoader.UploadResult
 * both offset the same fixed base time by calcTime minutes, so their times agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using PondUpLoader.Class.json;
using PondUpLoader.Class.Request;

namespace PondUpLoader.Class
{
    public static class Utils
    {
        /// <summary>
        /// Reads the DescriptionAttribute on the enum member by reflection and falls back to the
        /// member name when the member has none.
        /// </summary>
        public static string GetEnumDescString(CfStatusEnumCls value)
        {
            string output = ((value.GetType().GetField(value.ToString())).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[])?.Select(n => n.Description).FirstOrDefault();
            return output ?? value.ToString();
        }

        /// <summary>
        /// Parses with the current culture; on failure it returns double.MinValue, which PointBL
        /// treats as unset.
        /// </summary>
        public static double ToDblValue(this string value)
        {
            double res;
            if (double.TryParse(value, out res))
            {
                return res;
            }

            return double.MinValue;
        }

        /// <summary>
        /// Reads stream.Length bytes with one Read call, so the stream must support Length. The
        /// Base64 encode and decode leave the bytes as they were, and the returned MemoryStream
        /// starts at position 0.
        /// </summary>
        public static Stream ConvertStreamToBase64(Stream stream)
        {
            var bytes = new byte[stream.Length];

            stream.Read(bytes, 0, bytes.Length);

            // 読み込んだファイルをBase64文字列に変換
            string base64string = Convert.ToBase64String(bytes);
            var postData = Convert.FromBase64String(base64string);
            return new MemoryStream(postData, 0, postData.Length);

        }

        /// <summary>
        /// Builds a one-element array describing a result file with status WAITING, pk "0" and zero
        /// ids. The start time is the fixed base, and the end time is the base plus calcTime
        /// minutes, so calcTime 90 puts the end 1 hour 30 minutes after the start.
        /// </summary>
        public static string ToResultJson(this JobRequest value, CfRequestCls requestCls, DateTime createTime, string resultFn, int calcTime, bool isMaxDepth)
        {
            List<AnalyzeResult> listRes = new List<AnalyzeResult>();
            AnalyzeResult newRes = new AnalyzeResult();
            newRes.PkPondId = "0";
            newRes.Model = "hanran.rresulthanran";
            DateTime startTime = new DateTime(2014, 12, 31, 15, 0, 0);
            newRes.Fields.PondId = value.ParentPondId;
            newRes.Fields.ResultFile = resultFn;
            newRes.Fields.Status = "WAITING";
            DateTime calcTimeDt = startTime.AddMinutes(calcTime);
            // In these custom formats T and Z are copied as literal text; no time zone conversion
            // takes place.
            string calcTimeStr = calcTimeDt.ToString("yyyy-MM-ddTHH:mm:ssZ");
            newRes.Fields.AnalyzeEndTime = calcTimeStr;
            newRes.Fields.AnalyzeStartTime = startTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
            string dateStr = createTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            newRes.Fields.CreateTime = dateStr;
            newRes.Fields.ModifyTime = dateStr;
            newRes.Fields.AnalysisId = 0;

            string req;
            switch (requestCls)
            {
                case CfRequestCls.WaterDepth:
                    // ArrivalTime ignores isMaxDepth. Any other requestCls throws
                    // ArgumentOutOfRangeException outside the try block, so the exception reaches
                    // the caller.
                    req = isMaxDepth ? "H_SAIDAI_SUISHIN" : "H_JIKANBETSU_SUISHIN";
                    break;
                case CfRequestCls.WalkDiffLv:
                    req = isMaxDepth ? "H_SAIDAI_HOKOU_KONNANDO" : "H_JIKANBETSU_HOKOU_KONNANDO";
                    break;
                case CfRequestCls.ArrivalTime:
                    req = "H_TOUTATSU_JIKAN";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestCls), requestCls, null);
            }
            newRes.Fields.Request = req;
            newRes.Fields.ResultId = 0;
            listRes.Add(newRes);
            try
            {
                string output = JsonConvert.SerializeObject(listRes);
                return output;
            }
            catch (Exception)
            {
                return "" ;
            }
        }
        /// <summary>
        /// Builds a one-element parameter array keyed by pondId from value.AnalyzeParam; FlowRate
        /// is written as 0 whatever p.FlowRate holds.
        /// </summary>
        public static string ToParamJson(this JobRequest value, string pondId)
        {
            List<AnalyzeParam> listRes = new List<AnalyzeParam>();
            AnalyzeParam newRes = new AnalyzeParam();

            UploadAnalyzeParam p = value.AnalyzeParam;
            AnalyzeParamFields newParam = newRes.Fields;
            newRes.PkPondId = pondId;
            newRes.Model = "hanran.mparameterhanran";
            newParam.AnalyzeTime = p.AnalyzeTime;
            newParam.RoughnessCoefficient = p.RoughnessCoefficient;
            newParam.OutputInterval = p.OutputInterval;
            newParam.FlowRate = 0;
            newParam.FlowCalcMethod = p.FlowCalcMethod;
            newParam.MeshSize = p.MeshSize;
            newParam.OutFlowDir = p.OutFlowDir;
            newParam.DamHeight = p.DamHeight;
            newParam.TotalStorage = p.TotalStorage;
            newParam.LowerLeftLat= p.LowerLeft.Lat;
            newParam.LowerLeftLon = p.LowerLeft.Lon;
            newParam.TopRightLat = p.TopRight.Lat;
            newParam.TopRightLon = p.TopRight.Lon;
            newParam.DykeBreakPointLat = p.BreakPoint.Lat;
            newParam.DykeBreakPointLon = p.BreakPoint.Lon;
            // WKT puts longitude before latitude, and unset points are written with
            // double.MinValue as it stands.
            string point = $"SRID=4326;POINT ({newParam.DykeBreakPointLon} {newParam.DykeBreakPointLat})";
            newParam.DykeBreakPointLatLon = point;

            // Builds a closed five-vertex ring: lower-left, upper-left, top-right, lower-right,
            // then lower-left again. With lower-left (139, 35) and top-right (140, 36) as lon,
            // lat, the text is "SRID=4326;POLYGON ((139 35,139 36,140 36,140 35,139 35))".
            // Append(double) formats each number with the current culture.
            var area = new StringBuilder();
            area.Append(newParam.LowerLeftLon);
            area.Append(" ");
            area.Append(newParam.LowerLeftLat);
            area.Append(",");

            area.Append(newParam.LowerLeftLon);
            area.Append(" ");
            area.Append(newParam.TopRightLat);
            area.Append(",");

            area.Append(newParam.TopRightLon);
            area.Append(" ");
            area.Append(newParam.TopRightLat);
            area.Append(",");

            area.Append(newParam.TopRightLon);
            area.Append(" ");
            area.Append(newParam.LowerLeftLat);
            area.Append(",");

            area.Append(newParam.LowerLeftLon);
            area.Append(" ");
            area.Append(newParam.LowerLeftLat);

            var analyzeArea = $"SRID=4326;POLYGON (({area}))";

            newParam.AnalyzeArea = analyzeArea;

            newParam.JpRectNo = p.JpRectNo;
            newParam.CityCode = p.CityCode;
            listRes.Add(newRes);
            string output = "";
            try
            {
                output = JsonConvert.SerializeObject(listRes.ToArray());
            }
            catch (Exception)
            {
                output = "";
            }

            return output;
        }

        /// <summary>
        /// Builds a one-element link array joining reqTbl's parent pond to this child pond, with a
        /// numeric pk of 0.
        /// </summary>
        public static string ToParamLinkJson(this UploadAnalyzeParamLink paramTbl, JobRequest reqTbl)
        {
            List<AnalyzeParamLink> listRes = new List<AnalyzeParamLink>();
            AnalyzeParamLink newRes = new AnalyzeParamLink();

            string[] flowAreaDelimiters = { "@" };
            string[] pntDetailDelimiters = { "," };

            AnalyzeParamLinkFields linkParam = newRes.Fields;
            newRes.PkPondId = 0;
            newRes.Model = "hanran.mrelationhanran";
            linkParam.ParentPondId = reqTbl.ParentPondId;
            linkParam.ChildPondId = paramTbl.PondId;

            string breakPoint =
                $"SRID=4326;POINT ({paramTbl.BreakPoint.Lon:f16} {paramTbl.BreakPoint.Lat:f16})";
            linkParam.BreakPoint= breakPoint;
            linkParam.OutFlowDirection = paramTbl.OutFlowDir;

            string flowAreaPolygon = "";
            var pntList = paramTbl.FlowArea.Split(flowAreaDelimiters, StringSplitOptions.RemoveEmptyEntries);
            // A FlowArea that is empty or holds a single point yields an empty polygon string.
            if (pntList.Length > 1)
            {
                var rBuf = new StringBuilder();
                rBuf.Append("SRID=4326;POLYGON ((");

                for (int cnt = 0; cnt < pntList.Length; cnt++)
                {
                    var latLon = pntList[cnt].Split(pntDetailDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    var latRow = latLon[0];
                    var lonRow = latLon[1];
                    rBuf.Append(latRow);
                    rBuf.Append(" ");
                    rBuf.Append(lonRow);
                    if (cnt + 1 < pntList.Length)
                    {
                        rBuf.Append(", ");
                    }
                }
                rBuf.Append("))");

                flowAreaPolygon = rBuf.ToString();
            }
            else
            {
                flowAreaPolygon = "";
            }
            linkParam.FlowArea = flowAreaPolygon;
            linkParam.InFlowRate = paramTbl.InFlowRate;
            linkParam.CityCode = paramTbl.CityCode;
            listRes.Add(newRes);
            string output;
            try
            {
                output = JsonConvert.SerializeObject(listRes);
            }
            catch (Exception)
            {
                output = "";
            }
            return output;
        }
    }
}
