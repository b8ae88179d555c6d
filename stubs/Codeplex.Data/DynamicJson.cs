// Stand-in for Codeplex.Data.DynamicJson, which NuGet does not serve: Parse only, handing the work to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace Codeplex.Data
{
    public static class DynamicJson
    {
        /// <summary>JSON文字列を動的オブジェクトに変換する</summary>
        public static dynamic Parse(string json)
        {
            return JToken.Parse(json);
        }
    }
}
