/*
 * Holds one job's parent pond id, its result-upload and parameter-upload requests and a status,
 * and resets them together.
 */
namespace PondUpLoader.Class.Request
{
    public class JobRequest
    {
        public string ParentPondId { set; get; } = "";

        public UploadAnalyzeResult AnalyzeResult { set; get; } = new UploadAnalyzeResult();

        public UploadAnalyzeParam AnalyzeParam { set; get; } = new UploadAnalyzeParam();

        public ResultStat Result { get; set; }

        /// <summary>
        /// Init calls Init on both sub-objects, so neither one may have been set to null.
        /// </summary>
        public void Init()
        {
            
            this.Result = ResultStat.None;
            this.ParentPondId = "";
            this.AnalyzeResult.Init();
            this.AnalyzeParam.Init();
        }
    }
}
