namespace PondUpLoader.Class.Request
{
    public class UploadAnalyzeParamLink
    {
        public string PondId { set; get; }

        public PointBL BreakPoint { set; get; } = new PointBL();

        public int OutFlowDir { set; get; }

        /// <summary>
        /// Views OutFlowDir as the enum; the cast does not check that the number is a defined
        /// member.
        /// </summary>
        public DirectionEnumCls OutFlowDirEnum
        {
            get => (DirectionEnumCls)(this.OutFlowDir);
            set => this.OutFlowDir = (int)value;
        }
        public string FlowArea { set; get; }

        public double InFlowRate { set; get; }

        public string CityCode { set; get; }

    }
}
