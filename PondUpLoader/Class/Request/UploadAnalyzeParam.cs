/*
 * Parameter set for one parent pond, read by ToParamJson, with several integer fields also exposed
 * as enums through converting properties. ToParamJson copies every field except HasRequest,
 * FlowRate (always written as 0) and ChildPonds.
 */
using System.Collections.Generic;

namespace PondUpLoader.Class.Request
{
    public class UploadAnalyzeParam
    {
        public bool HasRequest { get; set; }

        public PointBL LowerLeft { set; get; } = new PointBL();

        public PointBL TopRight { set; get; } = new PointBL();

        public int AnalyzeTime { set; get; }


        public double RoughnessCoefficient { set; get; }

        public int OutputInterval { set; get; }

        public double FlowRate { set; get; }

        public int FlowCalcMethod { set; get; }

        /// <summary>
        /// Only a stored 0 reads as Costa and any other value reads as Free, while setting writes 0
        /// or 1; a stored 2 therefore becomes 1 after a read and write round trip.
        /// </summary>
        public FlowCalcMethodEnum FlowCalcMethodEnum
        {
            get => this.FlowCalcMethod == 0 ? Class.FlowCalcMethodEnum.Costa : Class.FlowCalcMethodEnum.Free;
            set => this.FlowCalcMethod = value == Class.FlowCalcMethodEnum.Costa ? 0 : 1;
        }

        public int MeshSize { set; get; }

        public MeshSizeEnumCls MeshSizeEnum
        {
            // These are plain casts, so an integer with no matching member round-trips unchanged.
            get => (MeshSizeEnumCls)(this.MeshSize);
            set => this.MeshSize = (int)value;
        }

        public int OutFlowDir { set; get; }

        public DirectionEnumCls OutFlowDirEnum
        {
            get => (DirectionEnumCls)(this.OutFlowDir);
            set => this.OutFlowDir = (int)value;
        }

        public double DamHeight { set; get; }

        public double TotalStorage { set; get; }

        public PointBL BreakPoint { set; get; } = new PointBL();

        public int JpRectNo { set; get; }

        public string CityCode { set; get; }

        public List<UploadAnalyzeParamLink> ChildPonds { set; get; } = new List<UploadAnalyzeParamLink>();

        /// <summary>
        /// Resets only HasRequest; all other values and ChildPonds are kept.
        /// </summary>
        public void Init()
        {
            this.HasRequest = false;
            
        }
    }
}
