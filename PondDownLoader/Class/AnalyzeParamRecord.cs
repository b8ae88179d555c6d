namespace PondDownLoader.Class
{
    /// <summary>シミュレーション情報テーブル緒元</summary>
    public class AnalyzeParamRecord
    {
        /// <summary>調整池ID</summary>
        public string PondId { get; set; } = "";

        /// <summary>計算時間</summary>
        public int AnalyzeTime { get; set; }

        /// <summary>粗度係数</summary>
        public double RoughnessCoefficient { get; set; }

        /// <summary>解析対象範囲左下（調整池範囲図形全体の範囲）</summary>
        public (double lat, double lon) AnalyzeAreaBl { get; set; } = (double.MinValue, double.MinValue)
;

        /// <summary>解析対象範囲右上（調整池範囲図形全体の範囲）</summary>
        public (double lat, double lon) AnalyzeAreaTr { get; set; } = (double.MinValue, double.MinValue)
;

        /// <summary>出力間隔時間</summary>
        public int OutPutIntervalTime { get; set; }

        /// <summary>流量算定方法</summary>
        public int FlowRateMethod { get; set; }

        /// <summary>メッシュ幅（解析幅）</summary>
        public int MeshWidth { get; set; }

        /// <summary>流向（メイン池の入口の方向を指定（X+, X-, Y+, Y-））</summary>
        public int FlowDirection { get; set; }

        /// <summary>省略JP1RectNo（調整池画像作成壁班）</summary>
        public int JpRectNo { get; set; }

        /// <summary>越流堤（直線遊水池以外のみ使用される）（断面2の座標）</summary>
        public (double x, double y) BreakPoint { get; set; } = (double.MinValue, double.MinValue)
;
    }
}
