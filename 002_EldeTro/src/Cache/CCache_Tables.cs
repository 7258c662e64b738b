/*
 * Declares abstract cache bases for further tables, each only fixing the key and record types of a
 * generic cache. Most use the single-key BCCache_KeyValueTbl per iItemId. The
 * BCache_KeyKey2ValueTbls bases take two key types, and BCache_CleaningsLines uses
 * BCKeyValue_PlusIndex_Tbls.
 */
using System;

namespace EldeTro.Cache
{
    public abstract class BCCache_Agents : BCCache_KeyValueTbl<int, bxAgents>
    {
    }
    public abstract class BCCache_ItemExtrasPriceList : BCCache_KeyValueTbl<int, bxItemExtrasPriceList>
    {
    }
    public abstract class BCCache_tblSIRoomsNames : BCCache_KeyValueTbl<short, bxtblSIRoomsNames>
    {
    }
    public abstract class BCCache_RoomReceptionInfo : BCCache_KeyValueTbl<short, bxRoomReceptionInfo>
    {
    }
    /// <summary>
    /// The record type comes from the RalteRia.Data.Cache namespace rather than this one.
    /// </summary>
    public abstract class BCCache_SubItems : BCCache_KeyValueTbl<int, RalteRia.Data.Cache.bxSubItems>
    {
    }
    public abstract class BCCache_ItemBranches : BCCache_KeyValueTbl<short, bxItemBranchx>
    {
    }
    public abstract class BCCache_ExtrasDepartments : BCCache_KeyValueTbl<short, bxExtrasDepartments>
    {
    }
    public abstract class BCCache_PackageHeader : BCCache_KeyValueTbl<short, bxPackageHeader>
    {
    }
    public abstract class BCache_PackageLines : BCache_KeyKey2ValueTbls<int, short, bxPackageLines>
    {
    }
    public abstract class BCache_ResNightPrice : BCache_KeyKey2ValueTbls<int, short, bxResNightPrice>
    {
    }
    public abstract class BCache_MealsPlan : BCache_KeyKey2ValueTbls<int, short, bxMealsPlan>
    {
    }
    public abstract class BCache_CleanTypes : BCCache_KeyValueTbl<short, bxCleanTypes>
    {
    }
    /// <summary>
    /// Keyed by DateTime, for which BCCache_KeyValueTbl.IsZeroKey never returns true, so the
    /// zero-key shortcut in Get does not apply.
    /// </summary>
    public abstract class BCache_ItemOverBooking : BCCache_KeyValueTbl<DateTime, bxItemOverBooking>
    {
    }
    public abstract class BCache_PriceLevels : BCCache_KeyValueTbl<short, bxPriceLevels>
    {
    }
    public abstract class BCache_ItemPrice : BCCache_KeyValueTbl<int, bxItemPrice>
    {
    }
    public abstract class BCache_RoomsCleanTime : BCCache_KeyValueTbl<int, bxRoomsCleanTime>
    {
    }
    /// <summary>
    /// Here the second key type is DateTime rather than short.
    /// </summary>
    public abstract class BCache_AddsMealsTiming : BCache_KeyKey2ValueTbls<int, DateTime, bxAddsMealsTiming>
    {
    }
    public abstract class BCache_CleaningsLines : BCKeyValue_PlusIndex_Tbls<int, bxCleaningsLines>
    {
    }
    public abstract class BCache_CouponTypes : BCCache_KeyValueTbl<int, bxCouponTypes>
    {
    }
    public abstract class BCache_tblStatus : BCache_KeyKey2ValueTbls<string, short, bxtblStatus>
    {
    }
    public abstract class BCache_tblRemarks : BCache_KeyKey2ValueTbls<short, int, bxtblRemarks>
    {
    }
    /// <summary>
    /// With a string key, default(TKey) is null, so the base records false in its per-item zero-key
    /// flag and IsZeroKey never matches; Get never takes its zero-key shortcut.
    /// </summary>
    public abstract class BCache_Session : BCCache_KeyValueTbl<string, bxSession>
    {
    }
    public abstract class BCache_Currencies : BCCache_KeyValueTbl<short, bxCurrencies>
    {
    }
}
