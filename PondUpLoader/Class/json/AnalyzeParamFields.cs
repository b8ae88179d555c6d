/*
 * Parameter values serialized under the short JSON names given in each JsonProperty. Newtonsoft
 * emits properties in ascending Order, so AnalyzeTime with -2 comes first, and the gap between 7
 * and 13 has no effect.
 */
using Newtonsoft.Json;

namespace PondUpLoader.Class.json
{

    [JsonObject("fields")]
    public class AnalyzeParamFields
    {
        [JsonProperty("ffKaisekiJikan", Order = -2)]
        public int AnalyzeTime { set; get; }

        [JsonProperty("ffSodoKeisuu", Order = 1)]
        public double RoughnessCoefficient { set; get; }

        /// <summary>
        /// Declared double, while UploadAnalyzeParam.OutputInterval is int; the integer converts
        /// implicitly and is serialized as a floating-point number.
        /// </summary>
        [JsonProperty("ffJikanKankaku", Order = 2)]
        public double OutputInterval { set; get; }

        [JsonProperty("ffRyuuryou", Order = 3)]
        public double FlowRate { set; get; }

        [JsonProperty("iRyuuryouHousiki", Order = 4)]
        public int FlowCalcMethod { set; get; }

        [JsonProperty("iMeshHousiki", Order = 5)]
        public int MeshSize { set; get; }


        [JsonProperty("iOrientation", Order = 6)]
        public int OutFlowDir { set; get; }

        [JsonProperty("ffA54", Order = 7)]
        public double DamHeight { set; get; }

        [JsonProperty("ffA56", Order = 13)]
        public double TotalStorage { set; get; }

        [JsonProperty("lat0", Order = 14)]
        public double LowerLeftLat { set; get; }

        [JsonProperty("lng0", Order = 15)]
        public double LowerLeftLon { set; get; }

        [JsonProperty("lat2", Order = 16)]
        public double TopRightLat { set; get; }

        [JsonProperty("lng2", Order = 17)]
        public double TopRightLon { set; get; }

        [JsonProperty("lat5", Order = 18)]
        public double DykeBreakPointLat { set; get; }

        [JsonProperty("lng5", Order = 19)]
        public double DykeBreakPointLon { set; get; }

        /// <summary>
        /// Holds the WKT point text built by ToParamJson, "SRID=4326;POINT (lon lat)", alongside
        /// the separate lat5 and lng5 numbers.
        /// </summary>
        [JsonProperty("point", Order = 20)]
        public string DykeBreakPointLatLon { set; get; }

        /// <summary>
        /// Closed rectangle WKT built from the lat0/lng0 and lat2/lng2 corners.
        /// </summary>
        [JsonProperty("polygon", Order = 21)]
        public string AnalyzeArea { set; get; }


        [JsonProperty("jpr_cs", Order = 22)]
        public int JpRectNo { set; get; }

        [JsonProperty("city_code", Order = 23)]
        public string CityCode { set; get; }

    }
}
