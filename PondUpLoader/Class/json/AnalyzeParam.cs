/*
 * JSON envelope for one parameter record, written as fields, then model, then the string pk, in
 * that order.
 */
using Newtonsoft.Json;

namespace PondUpLoader.Class.json
{
    [JsonObject("AnalyzeParam")]
    public class AnalyzeParam
    {
        [JsonProperty("fields", Order = 1)] public AnalyzeParamFields Fields { set; get; } = new AnalyzeParamFields();

        [JsonProperty("model", Order = 2)] public string Model { set; get; } = "";

        [JsonProperty("pk", Order = 3)] public string PkPondId { set; get; } = "";
    }
}
