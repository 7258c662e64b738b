/*
 * Enumerations that steer bookkeeping export: how client accounts are assigned, debit or credit,
 * line kinds for each target program, and which target program is used.
 */
using System.Web;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// Decides whether clients share one account, each get their own, or only marked clients get
    /// one.
    /// </summary>
    public enum eClientAcc_Mode_t
    {
        AllInOneAccount = 0,
        EachClientGetsAccount = 1,
        Mix_OnlyMarkedGetsAccount = 2 //switcing in client card between mix and client        
    }

    public enum eDeditCredit_t
    {
        Debit = 0,
        Credit = 1
    }

    public enum eBosaNovaLineType_t
    {
        none = 0,
        First = 1
    }


    public enum eMoveIn_LineType_t
    {
        Invoice = 0, //חשבון - 
        Reciept = 1,
        BantDeposit = 2 //פיקדון שאינו מס - רק בנט
    }

    /// <summary>
    /// Target bookkeeping program; the values are not contiguous, so 3 and 5 match no member.
    /// </summary>
    public enum eBookKeeperSoftware_t
    {        
        Hahsvshevet = 1,
        Hahsvshevet_Dos = 2,       
        Zoom = 4,
        BosaNova = 6,
        One = 7,
        NextERP = 8

    }


    /// <summary>
    /// Line kinds for one target program; the same numbers recur in the next enum.
    /// </summary>
    public enum eNextERPLineType_t
    {        
        Income = 0,
        Vat = 1,
        ClientInv = 2,
        Reciept = 3, //important for NextERP
        ClientReciept = 4
    }

    public enum eOneLineType_t
    {
        Income = 0,
        Vat = 1,
        ClientInv = 2,
        Reciept = 3, //important for One
        ClientReciept = 4
    }
}
