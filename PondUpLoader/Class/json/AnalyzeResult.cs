/*
 * Newtonsoft.Json mapping for an analysis result record: model, a string primary key, and a nested
 * fields object carrying status, timestamps, request kind, result file and ids. Timestamps stay
 * raw strings.
 */
using Newtonsoft.Json;

namespace PondUpLoader.Class.json
{
    [JsonObject("AnalyzeResult")]
    public class AnalyzeResult
    {
        [JsonProperty("fields", Order = 1)]
        public AnalyzeResultFields Fields { get; set; } = new AnalyzeResultFields();

        [JsonProperty("model", Order = 2)]
        public string Model { get; set; } = "";

        [JsonProperty("pk", Order = 3)]
        public string PkPondId { get; set; } = "";

    }

    [JsonObject("fields")]
    public class AnalyzeResultFields
    {
        /// <summary>
        /// Serialized order follows Order, not declaration: dtfModified, cfTameikeId, cfResultFile,
        /// cfStatus, then Orders 4 through 9.
        /// </summary>
        [JsonProperty("dtfModified", Order = -2)]
        public string ModifyTime { get; set; } = "";
        [JsonProperty("cfStatus", Order = 3)]
        public string Status { get; set; } = "";
        /// <summary>
        /// With no initializer, PondId is null until set, unlike its empty-string siblings.
        /// </summary>
        [JsonProperty("cfTameikeId", Order = 1)]
        public string PondId { get; set; }
        [JsonProperty("dtfEnd", Order = 4)]
        public string AnalyzeEndTime { get; set; } = "";
        [JsonProperty("dtfStart", Order = 5)]
        public string AnalyzeStartTime { get; set; } = "";
        [JsonProperty("dtfCreated", Order = 6)]
        public string CreateTime { get; set; } = "";
        /// <summary>
        /// Defaults to -1, which remains after deserializing JSON that lacks the iAnalysisId key.
        /// </summary>
        [JsonProperty("iAnalysisId", Order = 7)]
        public int AnalysisId { get; set; } = -1;
        [JsonProperty("cfRequest", Order = 8)]
        public string Request { get; set; } = "";
        [JsonProperty("cfResultFile", Order = 2)]
        public string ResultFile { get; set; } = null;
        [JsonProperty("iResultId", Order = 9)]
        public int ResultId { get; set; } = -1;
    }
}
