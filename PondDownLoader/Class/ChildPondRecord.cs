namespace PondDownLoader.Class
{
    /// <summary>調整池緒元</summary>
    public class ChildPondRecord
    {

        /// <summary>調整池ID</summary>
        public string ParentPondId { get; set; } = "";

        /// <summary>上流調整池ID</summary>
        public string ChildPondId { get; set; } = "";

        /// <summary>越流堤（断面2の座標）</summary>
        public (double x, double y) BreakPoint { get; set; } = (double.MinValue, double.MinValue);

        /// <summary>調整池の形状</summary>
        public string PondSurface { get; set; } = "";

        /// <summary>流向</summary>
        public int FlowDirection { get; set; }

        /// <summary>流量（直接流量調整池かつ入力が流量の場合）</summary>
        public double FlowRate { get; set; }
    }
}
