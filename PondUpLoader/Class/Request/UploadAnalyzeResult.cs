/*
 * Files to upload for a job, together with their base path and a request flag.
 */
using System.Collections.Generic;

namespace PondUpLoader.Class.Request
{
    public class UploadAnalyzeResult
    {
        public bool HasRequest { set; get; }

        public string BasePath { get; set; } = "";

        public List<string> UploadFileList { get; set; } = new List<string>();
        public List<string> UploadZipFileList { get; set; } = new List<string>();


        /// <summary>
        /// Each list is cleared in place when present, so any other holder of that list sees it
        /// emptied; a null list is replaced with a new one.
        /// </summary>
        public void Init()
        {
            this.HasRequest = false;
            this.BasePath = "";
            if (this.UploadFileList == null)
            {
                this.UploadFileList = new List<string>();
            }
            else
            {
                this.UploadFileList.Clear();
            }

            if (this.UploadZipFileList == null)
            {
                this.UploadZipFileList = new List<string>();
            }
            else
            {
                this.UploadZipFileList.Clear();
            }
        }
    }
}
