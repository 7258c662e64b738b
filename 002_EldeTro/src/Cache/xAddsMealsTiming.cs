/*
 * Holds cached meal-timing rows in memory. The abstract base declares the fields and the
 * Fill(DataRow) contract, and xAddsMealsTiming reads each column by name, using defaults for
 * DBNull. A subclass adds extra-type, order and status fields: it calls the base Fill first and
 * then reads its own columns.
 */
using System;
using System.Data;
using RalteRia.Data.Types;

namespace EldeTro.Cache
{

    #region "Abstracts"

    public abstract class bxAddsMealsTiming
    {

        #region "Variables"

        public short iItemId;
        public int iAddsLineId;
        public DateTime dtDate;
        public short iAdults;
        public short iChilds;
        public bool bUsed;
        public short iSeat;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }



    #endregion

    #region "Implimentations"

    public class xAddsMealsTiming : bxAddsMealsTiming
    {
        public xAddsMealsTiming()
        { }

        /// <summary>
        /// Makes a separate object with the same seven values; all are value types, so later edits
        /// to one object never reach the other.
        /// </summary>
        public xAddsMealsTiming(bxAddsMealsTiming ToCopy)
        {
            this.bUsed = ToCopy.bUsed;
            this.dtDate = ToCopy.dtDate;
            this.iAddsLineId = ToCopy.iAddsLineId;
            this.iAdults = ToCopy.iAdults;
            this.iChilds = ToCopy.iChilds;
            this.iItemId = ToCopy.iItemId;
            this.iSeat = ToCopy.iSeat;
        }

        /// <summary>
        /// A null row leaves every field unchanged. A column absent from the table makes DataRow
        /// throw, and that exception is rethrown to the caller.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    bUsed = (dr.IsNull("bUsed") == false) ? Convert.ToBoolean(dr["bUsed"]) : false;
                    // A DBNull date becomes the fixed date parsed from the literal rather than
                    // DateTime.MinValue.
                    dtDate = (dr.IsNull("dtDate") == true) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtDate"]);
                    iAddsLineId = (dr.IsNull("iAddsLineId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iAddsLineId"]);
                    iAdults = (dr.IsNull("iAdults") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdults"]);
                    iChilds = (dr.IsNull("iChilds") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iChilds"]);
                    // iItemId has no DBNull guard: a null there makes Convert.ToInt16 throw
                    // InvalidCastException, and the row fails to load.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iSeat = (dr.IsNull("iSeat") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSeat"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    public class bxAddsMealsTiming_PlusExtraType : xAddsMealsTiming
    {
        #region "Variables"

        public eExtraType_t eExtraType;
        public short iLineStatus;
        public short iLineType;
        public int iOrderId;
        public int iReservationLineId;
        public short iResLineId;
        public short iExtraId;
        public short iStatus;
        public string sRemark;
        #endregion

        /// <summary>
        /// The row must be non-null: base.Fill skips a null row, but the reads below call dr.IsNull
        /// on it directly.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            base.Fill(dr);
            // The stored short is cast to the enum with no range check, so a column value of 7
            // yields (eExtraType_t)7 whether or not that member is named.
            eExtraType = (eExtraType_t)((dr.IsNull("iExtraType") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iExtraType"]));
            // Unlike the numeric fields around it, a DBNull iLineStatus (and iStatus below)
            // defaults to 1, not 0.
            iLineStatus = (dr.IsNull("iLineStatus") == true) ? Convert.ToInt16(1) : Convert.ToInt16(dr["iLineStatus"]);
            iLineType = (dr.IsNull("iLineType") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iLineType"]);
            iOrderId = (dr.IsNull("iOrderId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iOrderId"]);
            // The field is fed from column iReservationsLineId, whose name differs from the
            // field's.
            iReservationLineId = (dr.IsNull("iReservationsLineId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iReservationsLineId"]);
            iResLineId = (dr.IsNull("iResLineId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iResLineId"]);
            iExtraId = (dr.IsNull("iExtraId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iExtraId"]);
            iStatus = (dr.IsNull("iStatus") == true) ? Convert.ToInt16(1) : Convert.ToInt16(dr["iStatus"]);
            // Only sRemark is wrapped in a try, so a table without that column still loads;
            // sRemark then keeps its previous value, which is null on a fresh object.
            try { sRemark = (dr.IsNull("sRemark") == true) ? "" : Convert.ToString(dr["sRemark"]); } catch { }
        }
    }
    #endregion
}
