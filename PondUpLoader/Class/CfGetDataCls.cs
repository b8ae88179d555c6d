/*
 * Enumerations for analysis status, request kind, mesh size, time interval, direction and flow
 * calculation method. Most carry explicit numeric values, so casting a member to int yields the
 * number given here.
 */
using System.ComponentModel;

namespace PondUpLoader.Class
{
    /// <summary>
    /// 解析状態Enum
    /// </summary>
    public enum CfStatusEnumCls
    {
        /// <summary>
        /// The Description text is each status's string form. The numeric values do not follow
        /// declaration order, so code must not rely on ordinal position.
        /// </summary>
        [Description("WAITING")]
        Waiting = 3,
        [Description("COMPLETE")]
        Complete = 1,
        [Description("ERROR")]
        Error = 2,
        [Description("CANCELED")]
        Canceled = 0
    }

    public enum CfRequestCls
    {
        WaterDepth,
        WalkDiffLv,
        ArrivalTime
    }

    /// <summary>
    /// メッシュサイズの指定値
    /// </summary>
    public enum MeshSizeEnumCls
    {
        None = 0,
        Rect5M = 5,
        Rect10M = 10
    }
    
    /// <summary>
    /// 計算間隔の指定値
    /// </summary>
    public enum TimeIntervalEnumCls
    {
        None = 0,
        Interval1 = 1,
        Interval5 = 5,
        Interval10 = 10
    }
    
    /// <summary>
    /// 方向の指定値
    /// </summary>
    public enum DirectionEnumCls
    {
        None = 0,
        East = 1,
        South = 2,
        West = 3,
        North = 4
    }

    public enum FlowCalcMethodEnum
    {
        None = 0,
        Costa = 1,
        Free = 2,
    }

}
