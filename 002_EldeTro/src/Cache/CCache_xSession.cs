/*
 * Defines cached session entries. bxSession carries iItemId and dtClean and requires each subclass
 * to create a blank instance of itself (NewMe) and to copy another entry into itself (Copy).
 * xSession holds a string value and xSession_2 a bxSubItems value. Both copy constructors only
 * call Copy, so NewMe followed by Copy duplicates an entry without the caller naming its subtype.
 */
using RalteRia.Data.Cache;
using System;
namespace EldeTro.Cache
{
    public abstract class bxSession
    {
        public short iItemId;
        public DateTime dtClean;
        public abstract bxSession NewMe();
        public abstract void Copy(bxSession ToCopy);
    }

    /// <summary>
    /// Session with string value
    /// </summary>
    public class xSession : bxSession
    {
        public string sValue;
        public xSession()
        {
        }

        public xSession(bxSession ToCopy)
        {
            Copy(ToCopy);
        }
        public override bxSession NewMe()
        {
            return new xSession();
        }

        /// <summary>
        /// ToCopy must be an xSession. Any other bxSession subtype makes the cast throw
        /// InvalidCastException, and by then iItemId and dtClean have already been overwritten.
        /// </summary>
        public override void Copy(bxSession ToCopy)
        {
            iItemId = ToCopy.iItemId;
            dtClean = ToCopy.dtClean;
            this.sValue = ((xSession)ToCopy).sValue;

        }
    }


    /// <summary>
    /// Session with RalteRia.Data.Cache.xSubItems value
    /// </summary>
    public class xSession_2 : bxSession
    {
        /// <summary>
        /// Session Value - RalteRia.Data.Cache.xSubItems
        /// </summary>
        public bxSubItems Value;
        public xSession_2()
        {
        }

        public xSession_2(bxSession ToCopy)
        {
            Copy(ToCopy);
        }
        public override bxSession NewMe()
        {
            return new xSession_2();
        }

        public override void Copy(bxSession ToCopy)
        {
            iItemId = ToCopy.iItemId;
            dtClean = ToCopy.dtClean;
            // Value is rebuilt as a new xSubItems from the source's Value instead of sharing the
            // same reference. ToCopy must be an xSession_2, or the cast throws
            // InvalidCastException.
            bxSubItems c = new xSubItems(((xSession_2)ToCopy).Value);
            this.Value = c;

        }
    }
}
