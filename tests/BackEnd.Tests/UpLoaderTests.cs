/*
 * Checks the JSON that PondUpLoader builds for parameter, link and result records, reading WKT
 * back with the PondDownLoader parsers so both sides agree on coordinate order. NewJob builds the
 * fixed job that these tests and ServiceTests share. The rest covers JobRequest.Init, enum
 * properties that sit over integer codes, and small Utils helpers.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PondDownLoader.Class;
using PondUpLoader.Class;
using PondUpLoader.Class.Request;
using Xunit;
using Utils = PondUpLoader.Class.Utils;

namespace BackEnd.Tests
{
    public class UpLoaderTests
    {
        public static JobRequest NewJob(string pondId)
        {
            // Only the parent pond id differs between callers; the breakpoint 35.51, 139.515 is
            // the pair the degree conversions in DownLoaderTests use.
            var job = new JobRequest { ParentPondId = pondId };
            UploadAnalyzeParam p = job.AnalyzeParam;
            p.AnalyzeTime = 60;
            p.RoughnessCoefficient = 0.025;
            p.OutputInterval = 5;
            p.FlowCalcMethodEnum = FlowCalcMethodEnum.Free;
            p.MeshSizeEnum = MeshSizeEnumCls.Rect10M;
            p.OutFlowDirEnum = DirectionEnumCls.West;
            p.LowerLeft = new PointBL { Lat = 35.5, Lon = 139.5 };
            p.TopRight = new PointBL { Lat = 35.52, Lon = 139.53 };
            p.BreakPoint = new PointBL { Lat = 35.51, Lon = 139.515 };
            p.CityCode = "13101";
            return job;
        }

        [Fact]
        public void ToParamJson_WritesFieldsPointAndAreaThatReadBack()
        {
            var rec = JArray.Parse(NewJob("P001").ToParamJson("P001"))[0];
            var f = rec["fields"];
            Assert.Equal("P001", (string)rec["pk"]);
            Assert.Equal("hanran.mparameterhanran", (string)rec["model"]);
            Assert.Equal(60, (int)f["ffKaisekiJikan"]);
            // Enums are written as numeric codes: Free as 1, Rect10M as 10 and West as 3.
            Assert.Equal(1, (int)f["iRyuuryouHousiki"]);
            Assert.Equal(10, (int)f["iMeshHousiki"]);
            Assert.Equal(3, (int)f["iOrientation"]);
            Assert.Equal("13101", (string)f["city_code"]);
            // Reading back as (lat, lon) shows that the stored WKT holds longitude first.
            Assert.Equal((35.51, 139.515), ((string)f["point"]).ConvertPosFromWktPoint());
            // The box from LowerLeft to TopRight becomes a closed ring of five points: lower-left,
            // upper-left, upper-right, lower-right and lower-left again.
            Assert.Equal(new[] { (35.5, 139.5), (35.52, 139.5), (35.52, 139.53), (35.5, 139.53), (35.5, 139.5) },
                ((string)f["polygon"]).ConvertPosFromWktPolygon());
        }

        [Fact]
        public void ToParamLinkJson_WritesChildLinkAndPolygonOnlyForSeveralPoints()
        {
            var link = new UploadAnalyzeParamLink
            {
                PondId = "C01", BreakPoint = new PointBL { Lat = 35.5, Lon = 139.25 }, OutFlowDir = 2,
                FlowArea = "35.1,139.1@35.2,139.2", InFlowRate = 0.5
            };
            var f = JArray.Parse(link.ToParamLinkJson(NewJob("P001")))[0]["fields"];
            Assert.Equal("C01", (string)f["cfChild"]);
            Assert.Equal("P001", (string)f["parent"]);
            // The point has longitude first, with sixteen decimals.
            Assert.Equal("SRID=4326;POINT (139.2500000000000000 35.5000000000000000)", (string)f["point"]);
            // FlowArea pairs are split at @ and each comma becomes a space, keeping the given
            // order.
            Assert.Equal("SRID=4326;POLYGON ((35.1 139.1, 35.2 139.2))", (string)f["polygon"]);
            Assert.Equal(2, (int)f["iOrientation"]);

            // A single point is too few for a polygon, so the field is left empty.
            link.FlowArea = "35.1,139.1";
            Assert.Equal("", (string)JArray.Parse(link.ToParamLinkJson(NewJob("P001")))[0]["fields"]["polygon"]);
        }

        [Theory]
        [InlineData(CfRequestCls.WaterDepth, false, "H_JIKANBETSU_SUISHIN")]
        [InlineData(CfRequestCls.WaterDepth, true, "H_SAIDAI_SUISHIN")]
        [InlineData(CfRequestCls.WalkDiffLv, false, "H_JIKANBETSU_HOKOU_KONNANDO")]
        [InlineData(CfRequestCls.WalkDiffLv, true, "H_SAIDAI_HOKOU_KONNANDO")]
        [InlineData(CfRequestCls.ArrivalTime, true, "H_TOUTATSU_JIKAN")]
        public void ToResultJson_NamesRequestAndEndTime(CfRequestCls requestCls, bool isMaxDepth, string request)
        {
            // The check holds whenever the test runs, so dtfEnd comes from a fixed base plus the
            // 90 minutes, 15:00 plus 1:30, not from the time passed in.
            var json = NewJob("P001").ToResultJson(requestCls, DateTime.UtcNow, "r.shp", 90, isMaxDepth);
            var f = JArray.Parse(json)[0]["fields"];
            Assert.Equal(request, (string)f["cfRequest"]);
            Assert.Equal("P001", (string)f["cfTameikeId"]);
            Assert.Equal("r.shp", (string)f["cfResultFile"]);
            Assert.Contains("\"dtfEnd\":\"2014-12-31T16:30:00Z\"", json);
            // A value outside CfRequestCls is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => NewJob("P001").ToResultJson((CfRequestCls)9, DateTime.UtcNow, "r.shp", 0, false));
        }

        [Fact]
        public void JobRequest_InitResetsAndEnumViewsReadBack()
        {
            var job = NewJob("P001");
            // State is moved off its defaults so that Init can be seen resetting it.
            job.Result = ResultStat.Success;
            job.AnalyzeParam.HasRequest = true;
            job.AnalyzeResult.UploadFileList.Add("a.shp");
            Assert.Equal(FlowCalcMethodEnum.Free, job.AnalyzeParam.FlowCalcMethodEnum);
            job.AnalyzeParam.FlowCalcMethodEnum = FlowCalcMethodEnum.Costa;
            // Setting Costa stores 0 in the integer FlowCalcMethod, which the enum property reads
            // back; Free is 1 as above.
            Assert.Equal(0, job.AnalyzeParam.FlowCalcMethod);
            Assert.Equal(FlowCalcMethodEnum.Costa, job.AnalyzeParam.FlowCalcMethodEnum);
            Assert.Equal(MeshSizeEnumCls.Rect10M, job.AnalyzeParam.MeshSizeEnum);
            Assert.Equal(DirectionEnumCls.West, job.AnalyzeParam.OutFlowDirEnum);

            job.Init();
            Assert.Equal("", job.ParentPondId);
            Assert.Equal(ResultStat.None, job.Result);
            Assert.False(job.AnalyzeParam.HasRequest);
            Assert.Empty(job.AnalyzeResult.UploadFileList);
        }

        [Fact]
        public void EnumDescAndDblValue_ReadOrFallBack()
        {
            Assert.Equal("WAITING", Utils.GetEnumDescString(CfStatusEnumCls.Waiting));
            Assert.Equal(1.5, "1.5".ToDblValue());
            // Text that is not a number gives double.MinValue instead of throwing.
            Assert.Equal(double.MinValue, "x".ToDblValue());
        }
    }
}
