/*
 * Checks the PondDownLoader Utils helpers for reading field dictionaries, parsing WKT, converting
 * degrees and deleting files by pattern. Missing or malformed input is expected to give a default
 * (empty string, double.MinValue or an empty array) rather than throw.
 */
using System.Collections.Generic;
using System.IO;
using PondDownLoader.Class;
using Xunit;

namespace BackEnd.Tests
{
    public class DownLoaderTests
    {
        [Fact]
        public void JsonFields_ReadWithDefaultsForMissingOnes()
        {
            // The padded string should come back trimmed, and the long 60 should read as a double.
            var fields = new Dictionary<string, object> { ["city_code"] = " 13101 ", ["ffKaisekiJikan"] = 60L, ["name"] = "abc" };
            Assert.Equal("13101", Utils.ConvertJsonFieldToStr(fields, "city_code"));
            Assert.Equal(60d, Utils.ConvertJsonFieldToDbl(fields, "ffKaisekiJikan"));
            Assert.Equal("", Utils.ConvertJsonFieldToStr(fields, "none"));
            Assert.Equal(double.MinValue, Utils.ConvertJsonFieldToDbl(fields, "none"));
            Assert.Equal(double.MinValue, Utils.ConvertJsonFieldToDbl(fields, "name"));
            // A value that is not a field dictionary gives an empty string.
            Assert.Equal("", Utils.ConvertJsonFieldToStr(42, "city_code"));
        }

        [Fact]
        public void Wkt_ReadsLatLonAndGivesDefaultsForMalformedText()
        {
            // WKT gives longitude first, while the result is (lat, lon).
            Assert.Equal((35.5, 139.25), "SRID=4326;POINT (139.25 35.5)".ConvertPosFromWktPoint());
            Assert.Equal(new[] { (35.0, 139.0), (35.5, 139.5) },
                "SRID=4326;POLYGON ((139 35, 139.5 35.5))".ConvertPosFromWktPolygon());
            // Text without the SRID=4326; prefix, or with it twice as below, counts as malformed.
            Assert.Equal((double.MinValue, double.MinValue), "POINT (139.25 35.5)".ConvertPosFromWktPoint());
            Assert.Equal((double.MinValue, double.MinValue), "".ConvertPosFromWktPoint());
            Assert.Empty("SRID=4326;SRID=4326;POLYGON ((139 35, 139.5 35.5))".ConvertPosFromWktPolygon());
        }

        [Fact]
        public void Bl_ConvertsBetweenDecimalAndSexagesimal()
        {
            // 35°30'36" is 35 + 30/60 + 36/3600 = 35.51; the other way, 0.515 × 60 = 30.9 gives 30
            // minutes and 0.9 × 60 = 54 seconds.
            Assert.Equal(35.51, Utils.ConvertBl60To10(35, 30, 36), 10);
            Assert.Equal((35d, 30d, 36d), Utils.ConvertBl10To60(35.51));
            Assert.Equal((139d, 30d, 54d), Utils.ConvertBl10To60(139.515));
        }

        [Fact]
        public void DeleteFiles_DeletesOnlyMatchingFilesBelowPath()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            foreach (var fn in new[] { "a.shp", "a.dbf", "sub/b.shp" }) { File.WriteAllText(Path.Combine(dir, fn), ""); }

            Utils.DeleteFiles(dir, "*.shp");
            Assert.Equal(new[] { Path.Combine(dir, "a.dbf") }, Directory.GetFiles(dir, "*", SearchOption.AllDirectories));

            // A missing directory is passed over without an exception, and an empty pattern then
            // removes every remaining file.
            Utils.DeleteFiles(Path.Combine(dir, "none"), "");
            Utils.DeleteFiles(dir, "");
            Assert.Empty(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            Directory.Delete(dir, true);
        }
    }
}
