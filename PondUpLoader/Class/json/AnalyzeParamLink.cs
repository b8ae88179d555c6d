/*
 * Newtonsoft.Json mapping for an analysis parameter link record: a model name, an integer primary
 * key, and a nested fields object holding child and parent ids, a polygon, a point, an
 * orientation, an inflow coefficient and a city code.
 */
using Newtonsoft.Json;

namespace PondUpLoader.Class.json
{
    [JsonObject("AnalyzeParamLink")]
    public class AnalyzeParamLink
    {
        /// <summary>
        /// Order -2 puts fields before model and pk in serialized output. Every property starts
        /// non-null, so serializing a fresh instance writes empty strings and zeros.
        /// </summary>
        [JsonProperty("fields", Order = -2)]
        public AnalyzeParamLinkFields Fields { get; set; } = new AnalyzeParamLinkFields();

        [JsonProperty("model", Order = 1)]
        public string Model { get; set; } = "";

        [JsonProperty("pk", Order = 2)]
        public int PkPondId { get; set; } = 0;

    }

    [JsonObject("fields")]
    public class AnalyzeParamLinkFields
    {
        [JsonProperty("cfChild", Order = -2)]
        public string ChildPondId { get; set; } = "";
        [JsonProperty("polygon", Order = 1)]
        public string FlowArea { get; set; } = "";
        [JsonProperty("parent", Order = 2)]
        public string ParentPondId { get; set; } = "";
        [JsonProperty("point", Order = 3)]
        public string BreakPoint { get; set; } = "";
        [JsonProperty("iOrientation", Order = 4)]
        public int OutFlowDirection { get; set; } = 0;
        [JsonProperty("ffRyuunyuuKeisuu", Order = 5)]
        public double InFlowRate { get; set; } = 0;
        [JsonProperty("city_code", Order = 6)]
        public string CityCode { get; set; } = "";

    }

}
