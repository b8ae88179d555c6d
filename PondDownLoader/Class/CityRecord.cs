/*
 * Record of a municipality: its city code with the prefecture and city names.
 */
namespace PondDownLoader.Class
{
    public class CityRecord
    {
        /// <summary>市区町村コード</summary>
        public string CityCode { get; set; } = "";

        /// <summary>都道府県名</summary>
        public string PrefName { get; set; } = "";

        /// <summary>市区町村名</summary>
        public string CityName { get; set; } = "";
    }
}
