/*
 * Holds plain data objects for moving settings between the local database and the central server:
 * an enum for what a translated name belongs to, room records grouped by room type, and one class
 * per settings table. CSIRoomsList.LoadFromDB fills its groups from a single ordered query. The
 * caller fills each line class field by field, then sends it with one call (InsUpd, InsDeposit or
 * Upd). That call hands the fields to the matching CWebService method and returns its result
 * unchanged, so Service must be set first. CUsersLine is the only class that can also write to the
 * local database instead.
 */
using System;
using System.Collections;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace MidaLia
{
    /// <summary>What a translated name (CWebService.SetLangName) belongs to: the item, its city, or a room type.</summary>
    public enum eLangSubType_t
    {
        /// <summary>
        /// The members carry explicit values, so casting them to int gives 1, 2 or 3.
        /// </summary>
        ci_Self = 1,
        ci_Location = 2,
        si_BookingItems = 3
    }

    /// <summary>A room (tblSIRoomsNames row) of a room type.</summary>
    public class CSIRoom
    {
        public short iRoomId;
        public int iSubItemId;
        public string sRoomName = "";
        public short iSort;
        public short iBlockSort;
        /// <summary>
        /// Read as 0 when the column is null.
        /// </summary>
        public decimal cPropertyOwnerPercent;
        public decimal cManagementFee;
        /// <summary>
        /// A null dtCreated or dtEnd becomes a fixed far-past or far-future date, so a room with no
        /// dates covers any stay.
        /// </summary>
        public DateTime dtCreated;
        public DateTime dtEnd;
    }

    /// <summary>A room type and its rooms.</summary>
    public class CSIRooms
    {
        public int iSubItemId;
        /// <summary>
        /// Holds CSIRoom objects untyped, so readers cast each entry.
        /// </summary>
        public ArrayList lstRooms = new ArrayList();
    }

    /// <summary>The rooms of an item grouped by room type (lstSIsRooms of CSIRooms), from the local database.</summary>
    public class CSIRoomsList
    {
        private CMdb _mdb;
        /// <summary>
        /// Holds one CSIRooms per room type, in the iSubItemId order LoadFromDB builds them in.
        /// </summary>
        public ArrayList lstSIsRooms = new ArrayList();

        public CSIRoomsList(CMdb mdb)
        {
            _mdb = mdb;
        }

        /// <summary>Loads the rooms of iItemId; bHiddenToo also those of hidden room types.</summary>
        public bool LoadFromDB(bool bHiddenToo, CMdb mdb, short iItemId)
        {
            // The list is cleared first, so a failed query (null DataSet) returns false and leaves
            // the list empty rather than holding old rooms.
            lstSIsRooms.Clear();
            // bHiddenToo goes in as the int 1 or 0 for the SQL's @bHiddenToo = 1 test, which
            // decides whether hidden room types (SubItems.bHide) are dropped. A null bHide counts
            // as shown.
            DataSet ds = mdb.Fill("select R.* from TblSIRoomsNames R inner join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId where R.iItemId = @iItemId and (@bHiddenToo = 1 or ifnull(S.bHide, 0) = 0) order by R.iSubItemId, R.iSort, R.iRoomId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, bHiddenToo ? 1 : 0, "@bHiddenToo") });
            if (ds == null) return false;
            CSIRooms SIRooms = null;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                int iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                // Rows come sorted by iSubItemId, so a new group starts only when the type
                // changes. Rows of types 3, 3, 5 give two groups, the first with two rooms.
                // Without that sort order, one type could end up in several groups.
                if (SIRooms == null || SIRooms.iSubItemId != iSubItemId)
                {
                    SIRooms = new CSIRooms { iSubItemId = iSubItemId };
                    lstSIsRooms.Add(SIRooms);
                }
                SIRooms.lstRooms.Add(new CSIRoom
                {
                    iRoomId = Convert.ToInt16(dr["iRoomId"]),
                    iSubItemId = iSubItemId,
                    sRoomName = dr["sRoomName"].ToString(),
                    iSort = Convert.ToInt16(dr["iSort"]),
                    iBlockSort = Convert.ToInt16(dr["iBlockSort"]),
                    cPropertyOwnerPercent = dr.IsNull("cPropertyOwnerPercent") ? 0 : Convert.ToDecimal(dr["cPropertyOwnerPercent"]),
                    cManagementFee = dr.IsNull("cManagementFee") ? 0 : Convert.ToDecimal(dr["cManagementFee"]),
                    dtCreated = dr.IsNull("dtCreated") ? new DateTime(2000, 1, 1) : Convert.ToDateTime(dr["dtCreated"]),
                    dtEnd = dr.IsNull("dtEnd") ? new DateTime(2100, 1, 1) : Convert.ToDateTime(dr["dtEnd"])
                });
            }
            return true;
        }
    }

    // The settings rows an off-line station sends to the central server when it goes on line
    // (CReplByLocal.TransferOffLineToOnLine_OtherTables): each is filled and sent by InsUpd.

    public class CItemBarcodeLineOnLine
    {
        /// <summary>
        /// Must be set before InsUpd, since it is the only target this class writes to.
        /// </summary>
        public CWebService Service;
        public short iItemId;
        public string sItemInternalCode = "";
        public string sCode = "";
        public string sCode2 = "";

        /// <summary>
        /// Forwards every field to the server call and returns its bool result unchanged.
        /// </summary>
        public bool InsUpd()
        {
            return Service.InsUpdItemBarcode(iItemId, sItemInternalCode, sCode, sCode2);
        }
    }

    /// <summary>
    /// A room's maintenance line. bDeleted is sent along with the other fields, so a deletion goes
    /// through the same InsUpd as an insert or update.
    /// </summary>
    public class CRoomMaintenanceLine
    {
        public CWebService Service;
        public short iItemId;
        public int iLineId;
        public short iRoomId;
        public string sDesc = "";
        public int iOrderId;
        public DateTime dtCreated;
        public DateTime dtStart;
        public DateTime dtEnd;
        public bool bStatus;
        public bool bDeleted;

        /// <summary>
        /// Returns the server's int result as is.
        /// </summary>
        public int InsUpd()
        {
            return Service.InsUpdRoomMaintenance(iItemId, iLineId, iRoomId, sDesc, iOrderId, dtCreated, dtStart, dtEnd, bStatus, bDeleted);
        }
    }

    /// <summary>
    /// A line of room information. iLineType and bBold are passed through without checks.
    /// </summary>
    public class CRoomInfoLine
    {
        public CWebService Service;
        public short iItemId;
        public int iLineId;
        public short iRoomId;
        public short iLineType;
        public string sValue = "";
        public bool bBold;
        public bool bDeleted;

        public int InsUpd()
        {
            return Service.InsUpdRoomInfo(iItemId, iLineId, iRoomId, iLineType, sValue, bBold, bDeleted);
        }
    }

    /// <summary>
    /// A clean type. The item id is an argument of InsUpd, not a field, so the same line can be
    /// sent for any item.
    /// </summary>
    public class CCleanTypeLine
    {
        public CWebService Service;
        public int iCleanId;
        public string sDesc = "";
        public string sShortDesc = "";
        public bool bCheckIn;
        public bool bCheckOut;
        public bool bDaily;

        public int InsUpd(short iItemId)
        {
            return Service.InsUpdCleanTypes(iItemId, iCleanId, sDesc, sShortDesc, bCheckIn, bCheckOut, bDaily);
        }
    }

    /// <summary>
    /// The cleaning time of a clean type for a room type or room. dTime is a decimal passed through
    /// unchanged.
    /// </summary>
    public class CRoomsCleanLine
    {
        public CWebService Service;
        public short iRefType;
        public int iSubItemId;
        public short iRoomId;
        public int iCleanId;
        public decimal dTime;

        public int InsUpd(short iItemId)
        {
            return Service.InsUpdRoomsCleanTime(iItemId, iRefType, iSubItemId, iRoomId, iCleanId, dTime);
        }
    }

    public class CDepositHeaderLine
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        public CWebService Service;
        public short iDepositId;
        public short iLineStatus;
        public DateTime dtDate;
        public int iUpdateBy;
        public short iHPIndex;

        public CDepositHeaderLine(CInfoToken Token, CMdb mdb)
        {
            _Token = Token;
            _mdb = mdb;
        }

        /// <summary>
        /// Sends the HP index given as the argument, together with the item, the reservation item
        /// and the header fields.
        /// </summary>
        public int InsDeposit(short iItemId, short iResItemId, short a_iHPIndex)
        {
            return Service.InsDeposit(iItemId, iResItemId, a_iHPIndex, iDepositId, iLineStatus, dtDate, iUpdateBy);
        }
    }

    /// <summary>
    /// Links a deposit line to an invoice tender line (iInvoiceTenderLineId) through
    /// UpdDepositLine.
    /// </summary>
    public class CDepositLinesLine
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        public CWebService Service;
        public short iItemId;
        public short iDepositId;
        public int iLineId;
        public int iInvoiceTenderLineId;

        public CDepositLinesLine(CInfoToken Token, CMdb mdb)
        {
            _Token = Token;
            _mdb = mdb;
        }

        /// <summary>
        /// Returns the bool result of the server call.
        /// </summary>
        public bool Upd()
        {
            return Service.UpdDepositLine(iItemId, iDepositId, iLineId, iInvoiceTenderLineId);
        }
    }

    /// <summary>
    /// A holiday range. Its item id is given to InsUpd rather than held as a field.
    /// </summary>
    public class CHolidayLine
    {
        public CWebService Service;
        public int iLineId;
        public string sDesc = "";
        public DateTime dtStart;
        public DateTime dtEnd;

        public int InsUpd(short iItemId)
        {
            return Service.InsUpdHolidays(iItemId, iLineId, sDesc, dtStart, dtEnd);
        }
    }

    /// <summary>A clerk (Users row): to the central server when Service is set, else into the local database (mdb).</summary>
    public class CUsersLine
    {
        public CWebService Service;
        public CMdb mdb;
        public int iUserId;
        public string sFullName = "";
        public string sUserName = "";
        public string sUserPwd = "";
        public RalteRia.Data.Types.eUserPermission_t ePermission = RalteRia.Data.Types.eUserPermission_t.Clerk;
        public bool bActive = true;
        public string sEMaillAdd = "";
        public int iBranchItemId;
        public string sTel1 = "";
        public bool bMidaliaNewsLetter;

        public int InsUpd(short iItemId)
        {
            // With Service set, the line goes only to the server and the local database is not
            // touched. Otherwise mdb must be set.
            if (Service != null)
            {
                return Service.InsUpdUsers(iItemId, iUserId, sFullName, sUserName, sUserPwd, (short)ePermission, bActive, sEMaillAdd, iBranchItemId, sTel1, bMidaliaNewsLetter);
            }
            // The same parameter array is given to each statement below, with dtUpdate stamped
            // once as the current time.
            EzSqlParam[] aParams = {
                new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iUserId, "@iUserId"),
                new EzSqlParam(SqlDbType.NVarChar, sFullName, "@sFullName"), new EzSqlParam(SqlDbType.NVarChar, sUserName, "@sUserName"),
                new EzSqlParam(SqlDbType.NVarChar, sUserPwd, "@sUserPwd"), new EzSqlParam(SqlDbType.Int, (int)ePermission, "@iPermission"),
                new EzSqlParam(SqlDbType.Bit, bActive, "@bActive"), new EzSqlParam(SqlDbType.NVarChar, sEMaillAdd, "@sEMailAdd"),
                new EzSqlParam(SqlDbType.Int, iBranchItemId, "@iBranchItemId"), new EzSqlParam(SqlDbType.NVarChar, sTel1, "@sTel1"),
                new EzSqlParam(SqlDbType.Bit, bMidaliaNewsLetter, "@bMidaliaNewsLetter"), new EzSqlParam(SqlDbType.DateTime, dt.Now(), "@dtUpdate") };
            // a line with only its user id (the change of password; the password is the UsrPwd param) keeps the stored user
            if (sUserName.Length == 0) return mdb.Execute("update Users set dtUpdate = @dtUpdate where iItemId = @iItemId and iUserId = @iUserId", aParams) > 0 ? iUserId : 0;
            // Updates first and inserts only when no row matched. A new user id gives 0 updated
            // rows and then an insert; an existing one is updated in place.
            int iRows = mdb.Execute("update Users set sFullName = @sFullName, sUserName = @sUserName, sUserPwd = @sUserPwd, iPermission = @iPermission, bActive = @bActive, sEMailAdd = @sEMailAdd, iBranchItemId = @iBranchItemId, sTel1 = @sTel1, bMidaliaNewsLetter = @bMidaliaNewsLetter, dtUpdate = @dtUpdate where iItemId = @iItemId and iUserId = @iUserId", aParams);
            if (iRows == 0)
            {
                iRows = mdb.Execute("insert into Users (iItemId, iUserId, sFullName, sUserName, sUserPwd, iPermission, bActive, sEMailAdd, iBranchItemId, sTel1, bMidaliaNewsLetter, dtUpdate) values (@iItemId, @iUserId, @sFullName, @sUserName, @sUserPwd, @iPermission, @bActive, @sEMailAdd, @iBranchItemId, @sTel1, @bMidaliaNewsLetter, @dtUpdate)", aParams);
            }
            // Returns the user id when a row was written and 0 when none was, matching the server
            // branch's int result.
            return iRows > 0 ? iUserId : 0;
        }
    }

    /// <summary>
    /// Takes its service in the constructor and holds it privately, unlike the other line classes,
    /// whose Service is a public field.
    /// </summary>
    public class CExpenseType
    {
        private CWebService _Service;
        public short iItemId;
        public short iExpenseId;
        public string sDesc = "";
        public eExpenseType_t eExpenseType;
        public decimal cPartiality;
        public decimal cDepreciation;
        public decimal cVatPartiality;

        public CExpenseType(CWebService Service)
        {
            _Service = Service;
        }

        public bool InsUpd()
        {
            // The expense type enum is sent as its int value.
            return _Service.InsUpdExpensesTypes(iItemId, iExpenseId, sDesc, (int)eExpenseType, cPartiality, cDepreciation, cVatPartiality);
        }
    }

    /// <summary>
    /// Its underscore-named fields are public. InsUpd reads only _Service and the plain fields.
    /// </summary>
    public class CCurrency
    {
        public CMdb _mdb;
        public CWebService _Service;
        public short iItemId;
        public short iCurrencyId;
        public string sShortDesc = "";
        public string sCountryName = "";
        public string sCurrencySymbol = "";

        public bool InsUpd()
        {
            return _Service.InsUpdCurrencies(iItemId, iCurrencyId, sShortDesc, sCountryName, sCurrencySymbol);
        }
    }

    /// <summary>
    /// Sets a price level for a date range. InsUpd forwards dtStart, dtEnd and bActive unchanged.
    /// </summary>
    public class CPriceLevels_BetweenDates
    {
        public CMdb _mdb;
        public CWebService _Service;
        public short iItemId;
        public int iLineId;
        public short iPriceLevel;
        public DateTime dtStart;
        public DateTime dtEnd;
        public bool bActive;

        public int InsUpd()
        {
            return _Service.InsUpdPriceLevels_BetweenDates(iItemId, iLineId, iPriceLevel, dtStart, dtEnd, bActive);
        }
    }
}
