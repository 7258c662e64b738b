using System;
using System.Collections;
using System.Data;
using EldeTro;
using GalvaRix;
using CClient = EZdb.CClient;

namespace GarbeZa
{
    /// <summary>
    /// The state of the order form (frmOrder), handed by reference to CfrmOrderExt and the form's
    /// helpers: the reservation as loaded (PrevRes) and as read back from the form (NewRes), the
    /// form's mode, the pricing choices, the activity-timing grid and the running totals.
    /// </summary>
    public class CfrmOrderParams
    {
        // The reservation before and after the user's changes
        public CReservation PrevRes;
        public CReservation NewRes;

        // Form mode and change tracking
        public FormResMode_t frmResMode = FormResMode_t.Regular;
        public FormMode_t frmMode = FormMode_t.InsertMode;
        public CItem ResItem;
        public eLastUserChanged_t eLastUserChanged = eLastUserChanged_t.None;
        public CFalseAlarm FalseAlarm_UserChanged = new CFalseAlarm();
        public CFalseAlarm FalseAlarm = new CFalseAlarm();
        public bool bFalseAlarm_LoadRes = false;
        public string sLastValue = "";
        public bool bSubItemsChanged = false;
        public bool bEditedOnRoomingList = false;

        // Pricing
        public eTariffType_t eTariffType = eTariffType_t.Reg;
        public short iNights = 1;
        public CDateTime cdtOrder = new CDateTime();
        public short iRooms = 1;
        public int iActiveDays = 0;
        public CClient Client;
        public eUserDecision_t eByPriceList = eUserDecision_t.None;
        public eBoardBase_t eBoardBase = eBoardBase_t.NotSet_ByPriceLevel;
        public CExtrasList AddsPriceList;
        public short iPriceLevel = 0;
        public short iAgentId = 0;
        public eAgentType_t eAgentType;
        // Whether the order's extras are recounted when the guests change: asked once (NeedAsk), then kept
        public System.Runtime.CompilerServices.StrongBox<eUserDecision_t> eReCalc_ResAdds = new System.Runtime.CompilerServices.StrongBox<eUserDecision_t>(eUserDecision_t.None);
        public short iCurrency = 0;
        public bool bPriceWithNoVat = false;
        public eLineDiscountType_t eLineDiscountType = eLineDiscountType_t.Amount;
        public bool bClerkNotChngSellPrice = false;
        public eOthHu_t eOTH_HU = eOthHu_t.None;
        public decimal cVat = 0;
        public CRateConfig cRateConfig;
        public int LastCalcSIFullPrice_iSubItemId = 0;
        public decimal LastCalcSIFullPrice_cPrice = 0;
        public eExtraPriceListIncVat_e eExtrasPriceListIncVat;
        public bool bLet_Hotel_Make_profit_from_Turist_Vat = false;
        public bool bBBase_RO = false;
        public bool bBBase_BB = false;
        public bool bBBase_HB = false;
        public bool bBBase_FB = false;

        // Activities / spa timing: a grid of cells of iActivityInterval minutes from the start of the working hours
        public int iActivityInterval = 15;
        public int iDuration = 0;
        public long iTreatId = 0;
        public int iX_Break_After_X_Treats = 0;
        public DateTime dtWorkingHoursStart;
        public DateTime dtWorkingHoursEnd;
        public DateTime dtTimeStart;

        public int CellIndex(DateTime dt)
        {
            return Convert.ToInt32(Math.Floor((dt - dtWorkingHoursStart).TotalMinutes / iActivityInterval));
        }

        public DateTime CellDate(int iCell)
        {
            return dtWorkingHoursStart.AddMinutes(iCell * iActivityInterval);
        }

        // Dates and check-in
        public ArrayList lstActiveDaysDtStart = new ArrayList();
        public ArrayList lstActiveDaysDtEnd = new ArrayList();
        public string sDefault_CheckInTime = "14:00";
        public string sDefault_CheckOutTime = "11:00";

        // Totals and lines
        public DataSet dsReservationFormLines;
        public CSubItems_and_Rooms_Vacancy SIs_Rooms;
        public int iTotal_Rooms = 0;
        public int iTotal_Adults = 0;
        public int iTotal_Childs = 0;
        public int iTotal_Infants = 0;
        public ArrayList aResLines_Cleanings = new ArrayList();
        public ArrayList aResLines_Bills = new ArrayList();

        // Others
        public bool bMnthlyPay_CoordinatePayments = false;
        public int iOrderId = 0;
        public int iAddsLineId = 0;
    }
}
