/*
 * Latitude and longitude pair in which double.MinValue marks an unset coordinate; ToDblValue
 * returns the same value when a parse fails.
 */
using System;

namespace PondUpLoader.Class.Request
{
    public class PointBL
    {
        public double Lat { set; get; } = double.MinValue;

        public double Lon { set; get; } = double.MinValue;

        /// <summary>
        /// True only when both coordinates still hold the sentinel; a point with one coordinate set
        /// is not empty.
        /// </summary>
        public bool IsEmpty()
        {
            return Math.Abs(this.Lat - double.MinValue) <= double.Epsilon && Math.Abs(this.Lon-double.MinValue) <= double.Epsilon;
        }
    }
}
