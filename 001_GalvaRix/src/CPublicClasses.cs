/*
 * Shared declarations with no logic: a currency value type, host callback interfaces and numbered
 * enumerations used elsewhere in the program.
 */
using System;
using System.Web;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix
{
    /// <summary>
    /// Currency code with its exchange rate and display strings.
    /// </summary>
    public struct CCurrencyInfo
    {
        public short iCurrency;
        public decimal cExchangeRate;
        public string sCurrencySymbol;
        public string sShortDesc;
    }

    /// <summary>
    /// Callbacks a host supplies: translation by text or number, info messages, a choice between
    /// two options, a date, and replication and set notifications.
    /// </summary>
    public interface IOverBookingOnOff
    {
        string Translate(string Trans);
        string Translate(int Trans);
        void ShowInfo(string Msg);
        int SelectOption(string Option1, string Option2);
        DateTime Date();
        void Replicate();
        void OnSet();
    }

    /// <summary>
    /// Turns a phone number into the cell string used for SMS.
    /// </summary>
    public interface ISmsSender
    {
        string GetSmsCell(string Tel);
    }




    /// <summary>
    /// Status category numbers from 1 to 16, with 0 for none; explicit values keep each number
    /// fixed if members are reordered.
    /// </summary>
    public enum eStatusTypes_t
    {
        None = 0,

        INVOICE_TYPE = 1,
        INVOICE_STATUS = 2,
        ACTIVITY_TYPE_TYPE = 3,
        WORKERTYPE = 4,
        RES_TYPE = 5,
        ROOM_STATUS = 6,
        BOARD_BASE = 7,
        SALES_SEGMENT = 8,
        PERMISSIONS = 9,
        PRINTERS = 10,
        COUNTRIES = 11,
        CURRENCIES = 12,
        ITEM_CURRENCIES = 13,
        PRICE_LEVELS = 14,
        CASH_REG = 15,
        Business_Type = 16
    }


    /// <summary>
    /// Kinds of cash register history actions, numbered from 1, with 0 for none.
    /// </summary>
    public enum eCashRegHistory_ActionType_t
    {
        None = 0,
        Closure = 1,
        PaidOut = 2,
        Openning = 3,
        eSalesKabala = 4

    }


    /// <summary>
    /// Which change triggered a paid-mark update, covering invoices, reservation and extras
    /// changes, debits, POS changes and cancellation.
    /// </summary>
    public enum eResPaidMark_WhatChanged_t
    {
        General = 0, //0 means nothing is active
        InvoiceCreated = 1,
        ResChanged = 2,
        ResExtrasAdded = 3,
        RoomExtrasAdded = 4,
        DebitRes = 5,
        DebitRoom = 6,
        Before_Create_Invoice_Credit = 7,
        Before_Res_Changed = 8,
        PosChg = 9,
        CancelInvoice = 10

    }

    /// <summary>
    /// Classifies a day relative to a stay.
    /// </summary>
    public enum eDayType_t
    {
        Other = 0,
        CheckIn = 1,
        CheckOutYesturday = 2,
        OutOfRange = 3
    }

    /// <summary>
    /// Report kinds selected by number.
    /// </summary>
    public enum eRpt_t
    {
        Kitchen = 0,
        DininigRoom = 1,
        TodayTommorow = 2,
        DayChange = 3
    }



    public enum eCleanRoomType_t
    {
        Reg = 0,
        Actv = 1
    }

    public enum eExtrasSection_t
    {
        ResExtras = 0,
        RoomExtras = 1
    }

    /// <summary>
    /// Where a fill request came from.
    /// </summary>
    public enum eFillSource_t
    {
        UserRequest = 0,
        Charts = 1,
        UseCashRegister = 2,
        StatDirect = 3,
        Db = 4,
        Adds = 5
    }

    /// <summary>
    /// Grouping choices for the dining room view.
    /// </summary>
    public enum eDinningRoomGroupBy_t
    {
        ByDate = 0,
        ByRoom = 1,
        ByRes = 2,
        ByRoomSingleMeal = 3,
        BySalesSegment = 4
    }

    /// <summary>
    /// Board description style; numbering starts at 1.
    /// </summary>
    public enum eBoardDesc_t
    {
        LongDesc = 1,
        ShortDesc = 2,
        Concatenated = 3
    }

}
