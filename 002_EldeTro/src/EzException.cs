using System;

namespace EldeTro
{
    // Summarize : Needed in few places where we want to get a nice enf user response - may be changed in the future to impement many nice error responses
    public class EzException : Exception
    {
        /// <summary>
        /// Exception whose message is meant to be shown to the end user as it is.
        /// </summary>
        public EzException(String Msg) : base(Msg){
        }
    }
}
