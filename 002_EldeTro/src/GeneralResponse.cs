namespace EldeTro{
    /// <summary>
    /// Result of a call. The outcome is judged only by iErr: any nonzero value means error.
    /// </summary>
    public class GeneralResponse{
		public int iRetVal;
		public int iErr;
		// Summarize : If you want string return val - you should pass also iErr as 1 - meaning there's error
        public bool bStatus{
            get{
                return !bErr;
            }
        }
        public bool bErr{
            get{
                return this.iErr != 0;
            }
        }
        public string sRetVal = "";
        public string sErrMsg = "";
    }
}
