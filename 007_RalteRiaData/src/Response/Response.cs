/*
 * Defines the response shapes the data layer and its web services return. Most are thin classes
 * deriving from BaseResponse that add one typed payload, such as a list, a dictionary, an entity
 * or a few scalars. A few stand alone and carry their own success or error fields. LoginResponse
 * holds the only real behaviour: factory members that each build a fresh instance with Login and
 * About preset, which callers then fill in. The ws-prefixed types nest into graphs for hotel
 * search, listing and inventory, where hotels hold room types, room types hold dated lines and
 * lines hold rates. Serialization goes through Newtonsoft.Json, whose attributes here drop null
 * members or hide one entirely.
 */
using RalteRia.Data.Entity;
using RalteRia.Data.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace RalteRia.Data.Response
{
    /// <summary>
    /// Carries a hotel's identity, info text and visual assets for an engine page, with asset
    /// fields holding file names rather than file contents.
    /// </summary>
    public class EngineInfo_Response : BaseResponse
    {
        public int iHotelId { get; set; }

        public string Hotel_Name { get; set; }

        public string sInfoSentence { get; set; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so entries keep their insertion order and the
        /// same key may appear more than once.
        /// </summary>
        public List<KeyValuePair<string, string>> Colors { get; set; }

        public string sLogoFileName { get; set; }

        public string sHeaderFileName { get; set; }

        public string sBannerFileName { get; set; }
    }

    /// <summary>
    /// Upper limits for the room and occupant counts, each a plain int with no range enforced here.
    /// </summary>
    public class RoomsInfo_Response : BaseResponse
    {
        public int iMaxRooms { get; set; }

        public int iMaxAdults { get; set; }

        public int iMaxChilds { get; set; }

        public int iMaxInfants { get; set; }

        public string sEngnRoomType { get; set; }
    }

    public class EngineExtra_Info_Response : BaseResponse
    {
        public EngineExtra Result { get; set; }
    }

    public class SearchExtras_Response : BaseResponse
    {
        public List<EngineDept> Results { get; set; }
    }

    /// <summary>
    /// Minimum adult and child counts, the counterpart to the maxima in RoomsInfo_Response.
    /// </summary>
    public class MinQty_Response : BaseResponse
    {
        public int iMin_Adults { get; set; }

        public int iMin_Childs { get; set; }
    }

    public class ExtraCalendar_Response : BaseResponse
    {
        /// <summary>
        /// Newtonsoft writes a dictionary as a JSON object, so each string key becomes a property
        /// name with a true or false value.
        /// </summary>
        public Dictionary<string, bool> Results { get; set; }
    }

    public class VacancyPerHour_Response : BaseResponse
    {
        public List<CVacancyPerHour_Node> Results { get; set; }
    }

    public class TreatTypes_Response : BaseResponse
    {
        /// <summary>
        /// Newtonsoft writes long dictionary keys as their decimal string form, because JSON object
        /// keys must be strings.
        /// </summary>
        public Dictionary<long, string> Results { get; set; }
    }

    public class ExtraDuration_Response : BaseResponse
    {
        /// <summary>
        /// A list of pairs rather than a dictionary, so order is preserved and each entry
        /// serializes as an object with Key and Value members.
        /// </summary>
        public List<KeyValuePair<long, string>> Results { get; set; }
    }

    /// <summary>
    /// Two decimal amounts, a price and a full price, kept apart so callers can compare them.
    /// </summary>
    public class ExtraDurationPrice_Response : BaseResponse
    {
        public decimal cPrice { get; set; }

        public decimal cFullPrice { get; set; }
    }

    public class GendersVacancy_Response : BaseResponse
    {
        public ST_Genders Result { get; set; }
    }

    public class lstGendersVacancy_Response : BaseResponse
    {
        public List<ST_Genders> Results { get; set; }
    }

    public class MealSeats_Response : BaseResponse
    {
        public List<ST_SeatListValue> Result { get; set; }
    }

    public class DynamicInventory_Response : BaseResponse
    {
        public List<KeyValuePair<string, int>> Results { get; set; }
    }

    public class ItemHolidaysResponse : BaseResponse
    {
        public List<Holiday> Holidays { get; set; }
    }

    /// <summary>
    /// Declares no members of its own, so it serializes exactly as BaseResponse does while still
    /// giving the operation its own type; the other empty subclasses below follow the same pattern.
    /// </summary>
    public class MailInvoiceResponse : BaseResponse
    {

    }

    public class ReceptionDayResponse : BaseResponse
    {
        public CalList CalList { get; set; }
    }

    public class ReceptionStatResponse : BaseResponse
    {
        public int CheckIns { get; set; }

        public int CheckedIn { get; set; }

        public int Stays { get; set; }

        public int Checkouts { get; set; }

        public int Checkedout { get; set; }
    }

    public class SmsInvoiceResponse : BaseResponse
    {

    }

    public class SmsOrderResponse : BaseResponse
    {

    }

    /// <summary>
    /// Does not derive from BaseResponse, so its only outcome data are the two members below.
    /// </summary>
    public class UploadFileResponse
    {
        /// <summary>
        /// Success?
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// Resulting error or success message.
        /// </summary>
        public string Message { get; set; }
    }

    public class InsUpdCleanTypeResoonse : BaseResponse
    {
        public short CleanId { get; set; }
    }

    public class InvoiceLinkResponse : BaseResponse
    {
        public string Html { get; set; }

        public string Pdf { get; set; }
    }

    public class GenericSmallUpdateResponse : BaseResponse
    {
        public int iValue { get; set; }
    }

    public class CompleteClientResponse : BaseResponse
    {
        /// <summary>
        /// With Ignore, a null Clients list is left out of the JSON output instead of being written
        /// as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<CompleteClient> Clients { get; set; }
    }

    public class CountriesResponse : BaseResponse
    {
        public List<Country> Countries { get; set; }
    }

    public class CreditCardResponse : BaseResponse
    {

    }

    /// <summary>
    /// Derives from CreditCardResponse, so it can be returned wherever that type is expected while
    /// adding the check details.
    /// </summary>
    public class CreditCardCheckResponse : CreditCardResponse
    {
        public string Error { get; set; }

        public string Desc { get; set; }

        public string CardName { get; set; }

        public string CardNumber { get; set; }

        /// <summary>
        /// A byte code, so values are limited to 0 through 255; Brand below has the same range.
        /// </summary>
        public byte Company { get; set; }

        public string PciToken { get; set; }

        public string ExpiryMMYY { get; set; }

        public byte Brand { get; set; }
    }

    public class CreditCardClearResponse : BaseResponse
    {
        public CreditTrans Trans { get; set; }
    }

    public class CreditCardSecureResponse : BaseResponse
    {
        public string Error { get; set; }

        public string Reference { get; set; }

        public string PciToken { get; set; }
    }

    public class CustomFieldsResponse : BaseResponse
    {
        public List<CustomField> Fields { get; set; }
    }

    public class DeleteTimingResponse : BaseResponse
    {

    }

    public class ExtraSeatingsResponse : BaseResponse
    {
        public List<ExtraSeat> Seats { get; set; }
    }

    /// <summary>
    /// Stands alone without BaseResponse, pairing a numeric error code with a raw response string
    /// and an error text.
    /// </summary>
    public class EzBooking
    {
        public int ErrorCode { get; set; }

        public string Response { get; set; }

        public string Error { get; set; }
    }

    public class EzFrmInvoice_Response : BaseResponse
    {
        public CFrmInvoiceResponse Result { get; set; }
    }

    public class Rpt_Response : BaseResponse
    {
        public CRpt Result { get; set; }
    }

    public class InsertInvoiceResponse : BaseResponse
    {
        public UserEcho Echo { get; set; }

        public string Link { get; set; }
    }

    public class ItemCleanTypesResponse : BaseResponse
    {
        public List<CleanType> Types { get; set; }
    }

    public class ItemVendorsResponse : BaseResponse
    {
        public List<Supplier> Vendors { get; set; }
    }

    public class ItemWorkerScheduleResponse : BaseResponse
    {
        public WorkerScheduleBoard Board { get; set; }
    }

    public class SettingsActivityTypesResonse : BaseResponse
    {
        public List<ActivityType> Activities { get; set; }
    }

    public class ItemAdvertisersResponse : BaseResponse
    {
        public List<Advertiser> Advertisers { get; set; }
    }

    public class ItemClerksResponse : BaseResponse
    {
        public List<User> Users { get; set; }
    }

    public class ItemCouponsResponse : BaseResponse
    {
        public List<ItemCouponCompany> Companies { get; set; }
    }

    public class ItemCurrenciesResponse : BaseResponse
    {
        public List<ItemCurrency> Currencies { get; set; }
    }

    public class ItemDateOrdersResponse : BaseResponse
    {

    }

    public class ItemExtrasResponse : BaseResponse
    {
        public List<ItemExtra> Extras { get; set; }
    }

    public class ItemGroupsResponse : BaseResponse
    {
        public List<Group> Groups { get; set; }
    }

    public class ItemOrderResponse : BaseResponse
    {
        public Order Order { get; set; }
    }

    public class ItemPackagesResponse : BaseResponse
    {
        public List<Package> Packages { get; set; }
    }

    public class ItemPriceLevelsResponse : BaseResponse
    {
        public List<PriceLevel> Levels { get; set; }
    }

    public class ItemRoomsResponse : BaseResponse
    {
        public RoomItem Item { get; set; }
    }

    public class ItemRoomStatusResponse : BaseResponse
    {
        public List<RoomStatus> Statuses { get; set; }
    }

    public class ItemSettingsResponse : BaseResponse
    {
        public List<ItemParam> Params { get; set; }
    }

    public class SettingsPage_Response : BaseResponse
    {
        /// <summary>
        /// A public field rather than a property; Newtonsoft serializes public fields by default,
        /// so it still appears in the JSON.
        /// </summary>
        public CSettingsPage Result;
    }

    public class ItemSubItemsResponse : BaseResponse
    {
        public List<SubItem> SubItems { get; set; }
    }

    public class ItemTableStatusResponse : BaseResponse
    {
        public List<TableStatus> Statuses { get; set; }
    }

    public class ItemTerminalResponse : BaseResponse
    {
        public string Name { get; set; }

        public string TrminalId { get; set; }
    }

    public class ItemVacancyResponse : BaseResponse
    {
        public List<RoomVacancy> RoomVacancies { get; set; }
    }

    /// <summary>
    /// Login result sent to the client; the static members below build preset failure or success
    /// instances that callers complete with user, items and token.
    /// </summary>
    public class LoginResponse
    {
        public bool Login { get; set; }

        public string Error { get; set; }

        public LoginAbout About { get; set; }

        public LoginUser User { get; set; }

        public List<Item> Items { get; set; }

        public Item CurrentItem { get; set; }

        public string Token { get; set; }

        public string LogoFile { get; set; }

        /// <summary>
        /// JsonIgnore keeps Permission out of Newtonsoft output and input, so it is available only
        /// to server-side code holding the object.
        /// </summary>
        [JsonIgnore]
        public short Permission { get; set; }

        /// <summary>
        /// Each read constructs a new object, so callers may set fields on the result without
        /// affecting later reads.
        /// </summary>
        public static LoginResponse Failure
        {
            get
            {
                return new LoginResponse() { Login = false };
            }
        }

        /// <summary>
        /// Inside the initializer, the left-hand Error is the property and the right-hand Error is
        /// the parameter, so the caller's text is copied in and About is fixed to AboutInternal.
        /// </summary>
        public static LoginResponse DetailedFailure(string Error)
        {
            return new LoginResponse() { Login = false, Error = Error, About = LoginAbout.AboutInternal };
        }

        /// <summary>
        /// Builds on Failure, so Login is false, and then only About is replaced.
        /// </summary>
        public static LoginResponse FailureNotAuthorized
        {
            get
            {
                // Reading Failure yields a fresh instance, so the assignment below touches only
                // this returned object.
                LoginResponse ret = Failure;
                ret.About = LoginAbout.AboutIpNotAuthorized;
                return ret;
            }
        }

        /// <summary>
        /// Failure variant whose About is AboutNeedItemId.
        /// </summary>
        public static LoginResponse FailureNeedItemId
        {
            get
            {
                LoginResponse ret = Failure;
                ret.About = LoginAbout.AboutNeedItemId;
                return ret;
            }
        }

        /// <summary>
        /// Failure variant whose About is AboutLoginAsClerk.
        /// </summary>
        public static LoginResponse FailureLoginAsClerk
        {
            get
            {
                LoginResponse ret = Failure;
                ret.About = LoginAbout.AboutLoginAsClerk;
                return ret;
            }
        }

        /// <summary>
        /// Failure variant whose About is AboutClerkLoginDisabled.
        /// </summary>
        public static LoginResponse FailureClerkLoginDisabled
        {
            get
            {
                LoginResponse ret = Failure;
                ret.About = LoginAbout.AboutClerkLoginDisabled;
                return ret;
            }
        }

        /// <summary>
        /// Failure variant whose About is AboutIpNotAuthorized.
        /// </summary>
        public static LoginResponse FailureIpNotAuthorized
        {
            get
            {
                LoginResponse ret = Failure;
                ret.About = LoginAbout.AboutIpNotAuthorized;
                return ret;
            }
        }

        /// <summary>
        /// Failure variant whose About is AboutInternal, like DetailedFailure but without an Error
        /// text.
        /// </summary>
        public static LoginResponse FailureInternal
        {
            get
            {
                LoginResponse ret = Failure;
                ret.About = LoginAbout.AboutInternal;
                return ret;
            }
        }

        /// <summary>
        /// Base for the success variants; only Login is set, so About, User, Items and Token stay
        /// null until assigned.
        /// </summary>
        public static LoginResponse Success
        {
            get
            {
                return new LoginResponse() { Login = true };
            }
        }

        /// <summary>
        /// Starts from a fresh Success, so Login is true, then sets About to AboutAsHelpDesk.
        /// </summary>
        public static LoginResponse SuccessAsHelpDesk
        {
            get
            {
                LoginResponse ret = Success;
                ret.About = LoginAbout.AboutAsHelpDesk;
                return ret;
            }
        }

        /// <summary>
        /// Success variant whose About is AboutAsThirdParty.
        /// </summary>
        public static LoginResponse SuccessAsThirdParty
        {
            get
            {
                LoginResponse ret = Success;
                ret.About = LoginAbout.AboutAsThirdParty;
                return ret;
            }
        }

        /// <summary>
        /// Success variant whose About is AboutAsUser.
        /// </summary>
        public static LoginResponse SuccessAsUser
        {
            get
            {
                LoginResponse ret = Success;
                ret.About = LoginAbout.AboutAsUser;
                return ret;
            }
        }

        /// <summary>
        /// Failure variant whose About is AboutNoLicense.
        /// </summary>
        public static LoginResponse FailureNoLicense
        {
            get
            {
                LoginResponse ret = Failure;
                ret.About = LoginAbout.AboutNoLicense;
                return ret;
            }
        }
    }

    /// <summary>
    /// Code is a double and Timestamp a DateTime, which Newtonsoft writes in ISO 8601 form by
    /// default.
    /// </summary>
    public class EzResponse
    {
        public double Code { get; set; }

        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Uses public fields; sErrMessage starts as an empty string, so readers see "" rather than
    /// null when no message was set.
    /// </summary>
    public class wsInsUpd_Response
    {
        public short iItemId;
        public int iValue;
        public eUpdResError_t eResult;
        public String sErrMessage = "";
        /// <summary>
        /// An array of DataSets that stays null unless a caller assigns it.
        /// </summary>
        public DataSet[] dsResults;
    }

    /// <summary>
    /// Mixes public fields with one auto-property, Adds; Newtonsoft serializes both kinds, so all
    /// of them reach the output.
    /// </summary>
    public class wsInsUpdRes_response
    {
        public short iItemId;
        public int iOrderId;
        public short iLineType;
        public eUpdResError_t eUpdResError;
        public String sErrMessage = "";
        public DataSet[] dsResults;
        /// <summary>
        /// Per-room results, each an InsUpdRoom pairing a line id with its own Adds list.
        /// </summary>
        public List<InsUpdRoom> Rooms;

        public List<int> Adds { get; set; }
    }

    public class InsUpdRoom
    {
        public int LineId { get; set; }

        public List<int> Adds { get; set; }
    }

    /// <summary>
    /// Adds an Error string on top of BaseResponse; EzSubItems, EzRoomsBoards,
    /// EzClientDetailsResponse and EzReservationResponse inherit it.
    /// </summary>
    public class RalriDexResponse : BaseResponse
    {
        public string Error { get; set; }
    }

    public class EzSubItems : RalriDexResponse
    {
        /// <summary>
        /// A public field, not a property, which Newtonsoft still serializes by default.
        /// </summary>
        public List<EzSubItem> Results;
    }

    /// <summary>
    /// Wraps a raw DataTable; Newtonsoft's built-in DataTable converter writes it as an array of
    /// row objects keyed by column name.
    /// </summary>
    public class EzDataTableResponse
    {
        public DataTable Value { get; set; }
    }

    public class EzRoomsBoards : RalriDexResponse
    {
        /// <summary>
        /// Header holds one entry per board column and Results one entry per room row, and each
        /// room's DayCells line up with those columns.
        /// </summary>
        public List<RoomsBoard_Header> Header { get; set; }

        public List<RoomsBoard_Room> Results { get; set; }
    }

    public class EzClientDetailsResponse : RalriDexResponse
    {
        public EzClientDetails Results;
    }

    public class EzReservationResponse : RalriDexResponse
    {
        public wsCalrarexClientReservation Results;
    }

    /// <summary>
    /// Flat record of a sub-item's settings; the short fields range from -32768 to 32767 and the
    /// bool flags default to false when not set.
    /// </summary>
    public class EzSubItem
    {
        public short iItemId { get; set; }

        public int iSubItemId { get; set; }

        public short iQty { get; set; }

        public string sName { get; set; }

        public int iSearchCriteria { get; set; }

        public short iMaxAdults { get; set; }

        public short iMaxChilds { get; set; }

        public short iMaxInfants { get; set; }

        public short iMaxPersons { get; set; }

        public string sPics { get; set; }

        public int iMin2DaysType { get; set; }

        public bool bActive { get; set; }

        public int iPriceCriteria { get; set; }

        public string sSiteName { get; set; }

        public short iRoomsCount { get; set; }

        public bool bGallery { get; set; }

        public short iDoubleBeds { get; set; }

        public short iSingleBeds { get; set; }

        public short iDoubleSofaBeds { get; set; }

        public short iSingleSofaBeds { get; set; }

        public short iMatresses { get; set; }

        public short iStandardPersons { get; set; }

        public short iResFormDefaultAdults { get; set; }

        public bool bDorm { get; set; }

        /// <summary>
        /// Allow double or more reservation to the same room at any given date?
        /// </summary>
        public bool bAllowOverBooking { get; set; }

        public short iSort { get; set; }

        /// <summary>
        /// A string, unlike the int iMin2DaysType above, so any date format it holds is whatever
        /// the producer wrote.
        /// </summary>
        public string dtMin2DaysType { get; set; }

        public int iWuBookRoomId { get; set; }

        public short iWuBookQty { get; set; }

        public string sName_1 { get; set; }

        public string sResFormName { get; set; }

        /// <summary>
        /// A decimal, so percentage values keep exact decimal digits rather than binary
        /// floating-point approximations.
        /// </summary>
        public decimal cPropertyOwnerPercent { get; set; }

        public int iSIPriceMirror { get; set; }

        public bool bHide { get; set; }

        public int iTixAttractionId { get; set; }

        public short iTixBoardBase { get; set; }

        public string sColor { get; set; }

        public bool bMngByBed { get; set; }

        public bool bExcStat { get; set; }

        public short iItemBranchId { get; set; }
    }

    public class MarkDirtyResponse : BaseResponse
    {

    }

    /// <summary>
    /// Price result with per-day amounts in acDayPrice alongside the totals; iError and sErrDesc
    /// carry any failure as a code and a text.
    /// </summary>
    public class wsSIPrice_Response
    {
        public decimal[] acDayPrice;

        public decimal cPrice;

        public decimal cFullPrice;

        public int iError;
        public string sErrDesc;
    }

    /// <summary>
    /// Result of moving a room line: the affected line id and whether timings changed as a
    /// consequence.
    /// </summary>
    public class MoveRoomResults
    {
        public int LineId { get; set; }

        public bool TimingsChanged { get; set; }
    }

    /// <summary>
    /// Holds a single string value with no parsing applied.
    /// </summary>
    public class Now
    {
        public string Value { get; set; }
    }

    public class OrderConfirmationResponse : BaseResponse
    {
        public string Link { get; set; }
    }

    public class OrderCreditCardResponse : BaseResponse
    {
        public List<CreditCard> Cards { get; set; }
    }

    /// <summary>
    /// Content for an order timings view: titles and descriptions, a SpaList, a TimingBoard and a
    /// session string.
    /// </summary>
    public class OrderTimingsResponse : BaseResponse
    {
        public string Title { get; set; }

        public string Desc { get; set; }

        public SpaList List { get; set; }

        public string SwitchTitle { get; set; }

        /// <summary>
        /// Spas, board per day
        /// </summary>
        public TimingBoard Board { get; set; }

        public string Session { get; set; }

        /// <summary>
        /// 1 = Rooms, 2 = Workers
        /// </summary>
        public byte RoomsOrWorkersView { get; set; }
    }

    /// <summary>
    /// A Timings list plus a byte ShowTherapist value, which allows up to 256 distinct settings
    /// instead of a plain on or off.
    /// </summary>
    public class SpaList
    {
        public byte ShowTherapist { get; set; }

        public List<Timing> Timings { get; set; }
    }

    public class QueryClientResponse : BaseResponse
    {
        public short Error { get; set; }

        public Client Client { get; set; }

        /// <summary>
        /// Messages is left out of the JSON when null, so clients see it only when a list was
        /// assigned.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Messages { get; set; }
    }

    public class GateGetClientResponse : BaseResponse
    {
        public Client Client { get; set; }
    }

    /// <summary>
    /// One board row per room, identified by item, sub-item and room ids, with DayCells in column
    /// order.
    /// </summary>
    public class RoomsBoard_Room
    {
        public short iItemId;
        public int iSubItemId;
        public short iRoomId;
        public string sSubItemName;
        public string sRoomName;
        public List<RoomdBoard_Cell> DayCells;
    }

    /// <summary>
    /// One cell in a room's row; dates appear both as a DateTime and as start and end strings, and
    /// money is split into price, invoices and receipts.
    /// </summary>
    public class RoomdBoard_Cell
    {
        public DateTime dtDate;
        public string dtStart;
        public string dtEnd;
        public short iItemId;
        public int iOrderId;
        public int iLineId;
        public int iClientId;
        public string sClientName;
        public string sTel1;
        public short iClientLang;
        public string RoomStatus;
        public int iRoomStatus;
        /// <summary>
        /// Starts at 1, so a cell built without an explicit span takes one column; a cell covering
        /// several nights must have this raised to match.
        /// </summary>
        public short iColSpan = 1;
        public short iRoomId;
        /// <summary>
        /// Null unless assigned, so renderers must allow for a missing flags list.
        /// </summary>
        public List<string> OrderFlags;
        public short iBoardBase;
        public string BoardBase;
        public short iAgentId;
        public bool bCoupon;
        public bool bBaby;
        public bool bPaid;
        public bool bBlock;
        public bool bInternet;
        public bool bEarlyOrLate;
        public bool bFirstNight;
        public bool bLastNight;
        public decimal cPrice;
        public decimal cInvoices;
        public decimal cReceipts;
    }

    /// <summary>
    /// Column header for one date; sDate, sDesc and wd are display strings derived for that date.
    /// </summary>
    public class RoomsBoard_Header
    {
        public DateTime dtDate;

        /// <summary>
        /// Eg. 3/3
        /// </summary>
        public string sDate;

        /// <summary>
        /// week day 3 char eg. Sun.
        /// </summary>
        public string sDesc;

        /// <summary>
        /// Week day number.
        /// </summary>
        public string wd;

        /// <summary>
        /// Mark green if overbooked.
        /// </summary>
        public bool bOverBooking;

        /// <summary>
        /// Mark different if date is a holiday.
        /// </summary>
        public bool bHoliday;
    }

    /// <summary>
    /// Pairs the selectable meal days with the already chosen meal plans.
    /// </summary>
    public class RoomMealsResponse : BaseResponse
    {
        public Select Select { get; set; }

        public Selected Selected { get; set; }
    }

    public class Select
    {
        public List<MealDay> Days { get; set; }
    }

    public class Selected
    {
        public List<MealPlan> Plans { get; set; }
    }

    /// <summary>
    /// Total room price plus a per-day breakdown in Daily.
    /// </summary>
    public class RoomPriceResponse : BaseResponse
    {
        public decimal Price { get; set; }

        public List<decimal> Daily { get; set; }
    }

    public class RoomsBoardDropResponse : BaseResponse
    {
        public UserEcho Echo { get; set; }
    }

    public class RoomsBoardToolTipResponse : BaseResponse
    {
        public CellToolTip ToolTip { get; set; }
    }

    /// <summary>
    /// Report row for an order's debit position; cRes, cInv and cExchangeRate are declared together
    /// in one decimal field declaration.
    /// </summary>
    public class CRptOrdersDebits
    {
        public short iItemId;
        public int iOrderId;
        public int iOrderFlag;
        public bool bPaid;
        public int iClientId;
        public string sClientName;
        public DateTime dtStart;
        public DateTime dtEnd;
        public short iCurrency;
        /// <summary>
        /// Two bool fields declared on one line, both defaulting to false.
        /// </summary>
        public bool bCoupon, bCouponRecieved;
        public decimal cRes, cInv, cExchangeRate;
        public bool bPriceWithNoVat_O;
        public bool bMonthlyReservations;
        /// <summary>
        /// Room price per day
        /// </summary>
        public decimal cUnitPrice;

        /// <summary>
        /// Room price per day without offers etc
        /// </summary>
        public decimal cUnitPrice_1;
    }

    /// <summary>
    /// Error is explicitly null, so a response built without one reports no error until a
    /// wsBookResult is assigned.
    /// </summary>
    public class wsSearchHorels_Response
    {
        public wsBookResult Error = null;
        public wsSearchHotel[] aHotels;
    }

    /// <summary>
    /// Same shape as the search response, with hotel info entries in place of search results.
    /// </summary>
    public class wsHotelsList_Response
    {
        public wsBookResult Error = null;
        public wsHotelInfo[] aHotels;
    }

    /// <summary>
    /// Same shape again, with per-hotel inventory in place of search results.
    /// </summary>
    public class wsHotelsInventory_Response
    {
        public wsBookResult Error = null;
        public wsHotelInventory[] aHotels;
    }

    /// <summary>
    /// Adds nothing to BCwsBookResult and exists only as the type named by the ws responses.
    /// </summary>
    public class wsBookResult : BCwsBookResult
    {

    }

    /// <summary>
    /// iHotelCode starts at 0 and Rooms at null, so both stay at those values unless set.
    /// </summary>
    public class wsSearchHotel
    {
        public int iHotelCode = 0;
        public wsSearchHotelRoom[] Rooms = null;
        public wsPromotion[] Promotions;
    }

    /// <summary>
    /// The fields start as 0, an empty string and 0, so a new result reports error id 0 with an
    /// empty description.
    /// </summary>
    public class BCwsBookResult
    {
        public int iErrorId = 0;
        public string sErrorDescription = "";
        public int iOrderId = 0;
    }

    /// <summary>
    /// A promotion groups its own list of search rooms, separate from the hotel-level Rooms list.
    /// </summary>
    public class wsPromotion
    {
        public ePromotionType_t ePromotionType;
        public string sDesc;
        public wsSearchHotelRoom[] Rooms = null;
    }

    /// <summary>
    /// One offered room: prices in a currency, per-day prices, availability count, remarks for
    /// agent and end user, and a cancellation policy.
    /// </summary>
    public class wsSearchHotelRoom
    {
        public int iRoomSessionId;
        public int iRoomTypeCode;
        public eBoardBase_t eBoardBase;
        public eCurrency_t eCurrency;
        public decimal cPrice, cFullPrice;
        public wsDailyPrice[] aDailyPrices;
        public int iAvailable;
        public String Remarks2Agent;
        public String Remarks2EndUser;
        public wsCancellationPolicy CancellationPolicy;
        public int iSaleId;
    }

    public class wsDailyPrice
    {
        /// <summary>
        /// Qualified with Request so that it resolves to the wsDate type under the Request
        /// namespace reached through the enclosing namespaces.
        /// </summary>
        public Request.wsDate Date;
        public decimal cPrice;
    }

    public class wsCancellationPolicy
    {
        public int iDays;
        public string sPolicy;
    }

    /// <summary>
    /// Uses public fields with an int key, unlike KeyValuePair, and is used for the multilingual
    /// Name, Desc and Address lists.
    /// </summary>
    public class wsKeyValuePair
    {
        public int Key;
        public string Value;
    }

    public class wsCityInfo
    {
        public int iCityId;
        public int iDistrictId;
        public string sName;
        public string sName_1;
    }

    /// <summary>
    /// Static hotel description with localized text lists, image names, facility ids, room types,
    /// coordinates and contact strings.
    /// </summary>
    public class wsHotelInfo
    {
        public int iHotelCode;

        public List<wsKeyValuePair> Name;

        public List<wsKeyValuePair> Desc;

        public short iCityId;

        public List<string> Images;

        public List<int> Facilities;

        public List<wsHotelRoomInfo> RoomTypes;

        public List<wsKeyValuePair> Address;

        /// <summary>
        /// Coordinates are doubles, so their precision is that of IEEE double values.
        /// </summary>
        public double fLatitude;
        public double fLongitude;
        public string Tel;
        public string WebSite;
    }

    public class wsHotelRoomInfo
    {
        public int iRoomTypeCode;

        public List<wsKeyValuePair> Name;

        public List<wsKeyValuePair> Desc;

        public short iQty;

        public bool bDorm;

        /// <summary>
        /// Four short limits declared together, each defaulting to 0.
        /// </summary>
        public short iMaxPersons, iMaxAdults, iMaxChilds, iMaxInfants;

        public List<string> Images;

        public List<int> Facilities;
    }

    /// <summary>
    /// Inventory nests from hotel to room types, to one line per date, to one or more rates per
    /// board base.
    /// </summary>
    public class wsHotelInventory
    {
        public int iHotelCode;
        public List<wsRoomTypeInventory> RoomTypes;
    }

    public class wsRoomTypeInventory
    {
        public int iRoomTypeCode;
        public List<InventoryLine> Lines;
    }

    public class InventoryLine
    {
        public Request.wsDate dtDate;
        public int iVacancy;
        public List<wsInventoryLineRate> Rates;
    }

    /// <summary>
    /// One rate row: a board base, the number of adults included, base and extra-person prices,
    /// stay-length limits and closure flags.
    /// </summary>
    public class wsInventoryLineRate
    {
        public eBoardBase_t eBoardBase;
        public int iAdultsIncInPrice;
        public decimal cSingle;
        public decimal cPrice;
        public decimal cAddAdult;
        public decimal cAddChild;
        public Int16 iMinNights;
        public Int16 iMinNightsArrival;
        public Int16 iMaxNights;
        public Int16 iMaxNightsArrival;
        public bool bClose;
        public bool bCloseCheckIn;
        public bool bCloseCheckOut;
        public bool bCloseCheckOutTomorrow;

        /// <summary>
        /// Write-only: setting it unpacks a bit mask into the four bool fields, and with no getter
        /// the mask cannot be read back, so the bools hold the state.
        /// </summary>
        public int iRestrictions
        {
            set
            {
                // Bit 1 closes the date; for example value 5 is 1|4, giving bClose and
                // bCloseCheckOut true and the other two false.
                bClose = (value & 1) > 0;
                // Bit 2 closes check-in; bits above 8 are ignored, so a value of 18 sets only this
                // flag.
                bCloseCheckIn = (value & 2) > 0;
                bCloseCheckOut = (value & 4) > 0;
                // Bit 8 sets bCloseCheckOutTomorrow; a negative value such as -1 has all four low
                // bits set, so every flag becomes true.
                bCloseCheckOutTomorrow = (value & 8) > 0;
            }
        }
    }

    /// <summary>
    /// Response object used when performing a select action.
    /// </summary>
    public class SelectResponse
    {
        /// <summary>
        /// Operation completed successfully
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// Fetched data
        /// </summary>
        public List<object> Rows { get; set; }

        /// <summary>
        /// Error message, if any.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }
    }

    /// <summary>
    /// Standalone result carrying one string Value with an Ok flag; Error is omitted from the JSON
    /// when it is null.
    /// </summary>
    public class KeyResponse
    {
        public bool Ok { get; set; }

        public string Value { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        /// <summary>
        /// Expression-bodied, so each access builds a new instance with Ok false and Value and
        /// Error null.
        /// </summary>
        public static KeyResponse Failure => new KeyResponse() { Ok = false };
    }

    /// <summary>
    /// Lists the Treat types for the activity settings screen.
    /// </summary>
    public class SettingsActivityTreatTypesResponse : BaseResponse
    {
        public List<Treat> Types { get; set; }
    }

    /// <summary>
    /// Lists the extra departments for the settings screen.
    /// </summary>
    public class SettingsExtraDepartmentsResponse : BaseResponse
    {
        public List<ExtraDepartment> Departments { get; set; }
    }
}
