/*
 * Helpers for converting latitude and longitude between decimal degrees and
 * degrees-minutes-seconds, deleting files, parsing point and polygon WKT text that follows a ";"
 * into (lat, lon) pairs, and reading named fields from key/value JSON objects. The parsers and
 * JSON readers report missing data as double.MinValue, an empty list or an empty string instead of
 * throwing, so callers must check for these values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PondDownLoader.Class
{
    static public class Utils
    {
        /// <summary>10進数に変換した緯度経度の値を返す</summary>
        public static double ConvertBl60To10(double degree, double minute, double second)
        {
            // For example, 35°30'36" gives 35 + 30/60 + 36/3600 = 35.51.
            return degree + minute / 60d + second / 3600d;
        }

        /// <summary>60進数に変換した緯度経度とその差分の値を返す
        /// ※国土交通省のexeに変換する場合、TupleをVB.NETのライブラリに変換する必要があるので注意
        /// </summary>
        public static (double degree, double minute, double second) ConvertBl10To60(double blDegValue)
        {
            double dTempValue = blDegValue;
            // Each step floors the whole part and multiplies the remainder by 60. For example,
            // 35.51 gives 35°, then 30.6 gives 30', then 36".
            int iDeg = (int)Math.Floor(dTempValue);
            dTempValue = (dTempValue - iDeg) * 60d;
            int iMinute = (int)Math.Floor(dTempValue);
            dTempValue = (dTempValue - iMinute) * 60d;
            // Seconds are rounded to three decimals by formatting with "F3" and parsing the text
            // back.
            double dSecond = Convert.ToDouble(dTempValue.ToString("F3"));
            return (iDeg, iMinute, dSecond);
        }

        /// <summary>ファイル削除メソッド</summary>
        public static void DeleteFile(this string fn)
        {
            // Errors are printed to the console rather than rethrown, so a failed delete does not
            // stop the caller.
            try
            {
                if (File.Exists(fn))
                {
                    File.Delete(fn);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>フォルダ配下のファイルを削除する</summary>
        public static void DeleteFiles(string deletePath, string deleteFile)
        {
            if (!Directory.Exists(deletePath))
            {
                // 削除パスが存在しない場合は何もしない
                return;
            }

            // 対象ファイル指定が無い場合は全てを削除対象とする
            string targetFilter = deleteFile;
            if (string.IsNullOrWhiteSpace(targetFilter))
            {
                targetFilter = "*";
            }

            // The search includes subdirectories, but only files are deleted; the folders stay.
            foreach (string fn in Directory.EnumerateFiles(deletePath, targetFilter, SearchOption.AllDirectories))
            {
                DeleteFile(fn);
            }
        }

        /// <summary>WKT文字列から緯度・経度の数値を取得する</summary>
        public static (double lat, double lon) ConvertPosFromWktPoint(this string value)
        {
            (double lat, double lon) pos = (double.MinValue, double.MinValue);

            // Empty input, or input without exactly one ";" separator, returns the
            // (double.MinValue, double.MinValue) sentinel.
            if (!string.IsNullOrWhiteSpace(value))
            {
                // 経緯度行を「;」で分割
                var wktParts = value.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                // WKT文字列を分割できない場合はエラー
                if (wktParts.Length != 2) return pos;

                // The text after ";" is WKT in x y order, so the first number is longitude. For
                // example, "POINT(139.7 35.6)" gives lat 35.6 and lon 139.7.
                var coords = wktParts[1]
                    .Replace("POINT", " ")
                    .Replace("(", " ")
                    .Replace(")", " ")
                    .Trim()
                    .Split(new[]{" "},StringSplitOptions.RemoveEmptyEntries);
                pos.lat = Convert.ToDouble(coords[1]);
                pos.lon = Convert.ToDouble(coords[0]);
            }
            return pos;
        }


        /// <summary>WKT文字列（Polygon型）から緯度・経度の座標リストを取得する</summary>
        public static List<(double lat, double lon)> ConvertPosFromWktPolygon(this string value)
        {
            List<(double lat, double lon)> pos = new List<(double, double)>();
            if (!string.IsNullOrWhiteSpace(value))
            {
                // 経緯度行を「;」で分割
                var wktParts = value.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                // WKT文字列を分割できない場合はエラー
                if (wktParts.Length != 2) return pos;

                // All parentheses are stripped, so the points of every ring end up in one flat
                // list split on commas.
                var points = wktParts[1]
                    .Replace("POLYGON", " ")
                    .Replace("(", " ")
                    .Replace(")", " ")
                    .Trim()
                    .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var point in points)
                {
                    var coords = point.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // A vertex that does not split into exactly two numbers is skipped without
                    // error.
                    if (coords.Length == 2)
                    {
                        //通常のデータの場合
                        (double lat, double lon) tempPos;
                        tempPos.lat = Convert.ToDouble(coords[1]);
                        tempPos.lon = Convert.ToDouble(coords[0]);
                        pos.Add(tempPos);
                    }
                }
            }
            return pos;
        }

        /// <summary>JSON形式のBLOBフィールドから文字列を取得する</summary>
        public static string ConvertJsonFieldToStr(object value, string fieldName)
        {
            string sBuf = string.Empty;
            try
            {
                // The value is enumerated dynamically as Key/Value pairs, and only the first pair
                // whose key matches is used.
                foreach (var item in (dynamic)value)
                {
                    if (item.Key == fieldName)
                    {
                        sBuf = Convert.ToString(item.Value);
                        sBuf = sBuf.Trim();
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // 項目が無い場合は空文字を返して処理継続
                sBuf = "";
            }

            // An empty string is returned both when the key is missing and when enumeration or
            // conversion throws.
            return sBuf;
        }

        /// <summary>JSON形式のBLOBフィールドから倍精度の値を取得する</summary>
        public static double ConvertJsonFieldToDbl(object value, string fieldName)
        {
            double dBuf = double.MinValue;
            try
            {
                foreach (var item in (dynamic)value)
                {
                    if (item.Key == fieldName)
                    {
                        // If the key is missing, the method returns double.MinValue without
                        // logging. If the conversion fails, it logs the field name and also
                        // returns double.MinValue.
                        dBuf = Convert.ToDouble(item.Value);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // 項目が無い場合は最小値を返して処理継続
                Console.WriteLine("ConvertJsonFieldToDbl:" + fieldName);
                dBuf = double.MinValue;
            }

            return dBuf;
        }

    }
}
