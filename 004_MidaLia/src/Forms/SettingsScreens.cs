using EZdb;
using EZMisc;

namespace MidaLia.Forms
{
    // The settings screens COpenForms opens by name: each is the table (or the parameters) it edits.

    /// <summary>The chain's users (Users: name, password, permission level, mail, phone, active).</summary>
    public class Users : frmTblSettings
    {
        public Users(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iRealParentItemId, "Users", "iUserId", new[] { "sUserName", "sFullName", "sUserPwd", "iPermission", "sEMailAdd", "sTel1", "iClerkId", "bActive" })
        {
        }
    }

    /// <summary>The item's holidays (Holidays: name and dates).</summary>
    public class Holidays : frmTblSettings
    {
        public Holidays(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "Holidays", "iLineId", new[] { "sDesc", "dtStart", "dtEnd", "iType" })
        {
        }
    }

    /// <summary>The item's price levels (PriceLevels: name, board bases and meals included, active).</summary>
    public class PriceLevels : frmTblSettings
    {
        public PriceLevels(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "PriceLevels", "iPriceLevel", new[] { "sDesc", "iBoardBases", "bBreakFastInclude", "bLunchInclude", "bDinnerInclude", "bVirtual", "bActive" })
        {
        }
    }

    /// <summary>The price level in force between dates (PriceLevels_BetweenDates).</summary>
    public class PriceLevelsBetweenDates : frmTblSettings
    {
        public PriceLevelsBetweenDates(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "PriceLevels_BetweenDates", "iLineId", new[] { "iPriceLevel", "dtStart", "dtEnd", "iWorkerId", "bActive" })
        {
        }
    }

    /// <summary>The rooms' price list (ItemPrice: per room type, price level and dates).</summary>
    public class ItemPrice : frmTblSettings
    {
        public ItemPrice(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "ItemPrice", "iLineId", new[] { "iSubItemId", "iPriceLevel", "iBoardBase", "dtStart", "dtEnd", "cMidWeek", "cWeekEnd", "cSingle_MidWeek", "cSingle_WeekEnd", "cAddAdult", "cChild", "cInfant", "iCurrency", "bActive" })
        {
        }
    }

    /// <summary>The extras' price list (ItemExtrasPriceList).</summary>
    public class AddsPriceList : frmTblSettings
    {
        public AddsPriceList(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "ItemExtrasPriceList", "iExtraId", new[] { "sDesc", "sDesc_1", "iDeptId", "iSubDeptId", "iExtraType", "cPrice", "cChildPrice", "cCost", "iSort", "bActive" })
        {
        }
    }

    /// <summary>Coupon types (CouponTypes) of other companies, or the item's own (bMyCoupon).</summary>
    public class CouponTypes : frmTblSettings
    {
        public CouponTypes(CInfoToken a_Token, CMdb a_mdb, bool bMyCoupon)
            : base(a_Token, a_mdb, a_Token.iItemId, "CouponTypes", "iCouponId", new[] { "sDesc", "sCouponCode", "iCouponType", "cCouponValue", "iCouponCompanyId", "dtStart", "dtEnd", "bActive", "bMyCoupon" }, "bMyCoupon", bMyCoupon)
        {
        }
    }

    /// <summary>Coupon series (CouponHeader: the coupon numbers of a coupon type).</summary>
    public class CouponsSeries : frmTblSettings
    {
        public CouponsSeries(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "CouponHeader", "iSeriesId", new[] { "iCouponId", "sCouponNo", "bDynamicSeries" })
        {
        }
    }

    /// <summary>The room types (SubItems: name, quantity, persons).</summary>
    public class SubItemsInfo : frmTblSettings
    {
        public SubItemsInfo(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "SubItems", "iSubItemId", new[] { "sName", "sName_1", "iQty", "iStandardPersons", "iMaxPersons", "iMaxAdults", "iMaxChilds", "iSort", "sColor", "bHide" })
        {
        }
    }

    /// <summary>The rooms' info lines (RoomInfo).</summary>
    public class RoomsInfo : frmTblSettings
    {
        public RoomsInfo(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "RoomInfo", "iLineId", new[] { "iRoomId", "iLineType", "sValue", "bBold", "bDeleted" })
        {
        }
    }

    /// <summary>The rooms (tblSIRoomsNames: type, name, group, cleaning, owner).</summary>
    public class MngRooms : frmTblSettings
    {
        public MngRooms(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "tblSIRoomsNames", "iLineId", new[] { "iSubItemId", "iRoomId", "sRoomName", "iRoomGroup", "iCleanId", "iSort", "bOOO", "iPropertyOwnerId", "cPropertyOwnerPercent", "cManagementFee" })
        {
        }
    }

    /// <summary>The cleaning types (CleanTypes).</summary>
    public class CleanTypes : frmTblSettings
    {
        public CleanTypes(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "CleanTypes", "iCleanId", new[] { "sDesc", "sShortDesc", "bCheckIn", "bCheckOut", "bDaily", "iFrequency" })
        {
        }
    }

    /// <summary>The clients' status types (ClientStatusTypes) of the chain.</summary>
    public class ClientStatusTypes : frmTblSettings
    {
        public ClientStatusTypes(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iParentItemId, "ClientStatusTypes", "iStatusId", new[] { "sDesc" })
        {
        }
    }

    /// <summary>The advertisers (Advertisers) of the chain.</summary>
    public class Advertisers : frmTblSettings
    {
        public Advertisers(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iParentItemId, "Advertisers", "iAdvertiserId", new[] { "sDesc", "bActive" })
        {
        }
    }

    /// <summary>The agents (Agents: the agent's client, commission, kind, price level) of the chain.</summary>
    public class Agents : frmTblSettings
    {
        public Agents(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iParentItemId, "Agents", "iAgentId", new[] { "iClientId", "cAgent", "iAgentType", "iPriceLevel", "iLineStatus" })
        {
        }
    }

    /// <summary>The bill types of orders (BillsTypes).</summary>
    public class Bills : frmTblSettings
    {
        public Bills(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "BillsTypes", "iBillId", new[] { "sDesc" })
        {
        }
    }

    /// <summary>The clients' opening balances (ClientOpeningCredits).</summary>
    public class OpeningCredits : frmTblSettings
    {
        public OpeningCredits(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iInvoiceItemId, "ClientOpeningCredits", "iClientId", new[] { "iOrderId", "cInvoice", "cReciept" })
        {
        }
    }

    /// <summary>The rooms' maintenance lines (RoomMaintenance).</summary>
    public class RoomMaintenance : frmTblSettings
    {
        public RoomMaintenance(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "RoomMaintenance", "iLineId", new[] { "iRoomId", "dtStart", "dtEnd", "sDesc", "cCost", "bStatus", "bDeleted" })
        {
        }
    }

    /// <summary>The notices (Notices: date, time, text, order or client, done).</summary>
    public class AddNotice : frmTblSettings
    {
        public AddNotice(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "Notices", "iNoticeId", new[] { "dtNotice", "sTime", "sTranslation", "iOrderId", "iClientId", "bJumping", "bDone" })
        {
        }
    }

    /// <summary>The activities' kinds (ActivitiesTypes).</summary>
    public class ActivityInfo : frmTblSettings
    {
        public ActivityInfo(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "ActivitiesTypes", "iActivityId", new[] { "sDesc", "iType", "iQty", "iDeptId", "iDefaultCleanId", "iSort", "bActive" })
        {
        }
    }

    /// <summary>The item's general parameters.</summary>
    public class GeneralParams : frmParamsSettings
    {
        public GeneralParams(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, new[] { "CheckInTime", "CheckOutTime", "FirstDayOfWeek", "iWorkingHoursStart", "iWorkingHoursEnd",
                "bWeekend_1", "bWeekend_2", "bWeekend_3", "bWeekend_4", "bWeekend_5", "bWeekend_6", "bWeekend_7",
                "eTariffType", "frmResMode", "iResFrmMandatoryFields", "bDailyBackup", "bRptsWithNoVat", "bPropertyManagement", "iPropMng_FixedAmountType", "MnthlyPay_CoordinatePayments" })
        {
        }
    }

    /// <summary>The mail parameters (the mail item's SMTP server and account).</summary>
    public class SMTPSettings : frmParamsSettings
    {
        public SMTPSettings(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iMailItemId, new[] { "SMTPServer", "iSmtpPort", "sMailUsrName", "sMailPwd", "bEnableSSL", "SendMailViaMidalia", "SendMailViaSupplier", "Mails_Bcc_Bulk" })
        {
        }
    }

    /// <summary>The greetings' parameters.</summary>
    public class GreetingsSettings : frmParamsSettings
    {
        public GreetingsSettings(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, new[] { "SendMailViaMidalia", "bWelcomeRoomTypeRemark", "bWelcomeSMS_ArrivalLink", "bByeByeAgentTypeRemark", "bActvSMS_ArrivalLink", "iDefaultItemId" })
        {
        }
    }

    /// <summary>The dynamic coupon's texts and logo.</summary>
    public class DynamicCouponSettings : frmParamsSettings
    {
        public DynamicCouponSettings(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, new[] { "DynamicCoupons_OpeningLine", "DynamicCoupons_BottomLine", "DynamicCoupons_BottomLine2", "iLogoWidth" })
        {
        }
    }

    /// <summary>The invoice book's parameters (of the invoice item).</summary>
    public class InvBookParams : frmParamsSettings
    {
        public InvBookParams(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iInvoiceItemId, new[] { "InvoiceBusinessName", "sHPNumber", "cVat", "cVatRooms", "iHPIndex", "iCountryCurrency", "bRecieptsOnly", "cNikuyMasBaMakor", "bDefaultNoNikuyMasBaMakor", "iInvLogoWidth", "sHashExportDir", "cPennysAddToRate" })
        {
        }
    }

    /// <summary>The item's taxes (TaxSettings: name, percent, on rooms / services, included in price).</summary>
    public class TaxSettings : frmTblSettings
    {
        public TaxSettings(CSettings Settings)
            : base(Settings.Token, Settings.mdb, Settings.Token.iItemId, "TaxSettings", "iLineId", new[] { "sDesc", "cTax", "bRoomRate", "bServicies", "bIncInPrice" })
        {
        }
    }

    /// <summary>The item's branches (ItemBranches: name, second-language name, city, phones, fax).</summary>
    public class ItemBranches : frmTblSettings
    {
        public ItemBranches(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "ItemBranches", "iItemBranchId", new[] { "sName", "sItemName_1", "sCityName", "sTel1", "sTel2", "sFax" })
        {
        }
    }

    /// <summary>The voucher types and their values (VoucherTypes) of the invoice item.</summary>
    public class VoucherTypes : frmTblSettings
    {
        public VoucherTypes(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iInvoiceItemId, "VoucherTypes", "iVoucherId", new[] { "cValue" })
        {
        }
    }

    /// <summary>The SMS parameters.</summary>
    public class SMSSettings : frmParamsSettings
    {
        public SMSSettings(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, new[] { "SMSCallBack", "bWelcomeSMS_AutoSend", "bWelcomeSMS_ArrivalLink", "bActvSMS_AoutoSend", "bActvSMS_ArrivalLink" })
        {
        }
    }

    /// <summary>The stock count: the stock of each extra (ItemExtrasPriceList.iStock) as counted.</summary>
    public class Stocktaking : frmTblSettings
    {
        public Stocktaking(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, a_Token.iItemId, "ItemExtrasPriceList", "iExtraId", new[] { "sDesc", "iStock" })
        {
        }

        protected override string[] aReadOnly { get { return new[] { "sDesc" }; } }
    }
}
