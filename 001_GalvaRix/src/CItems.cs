/*
 * Caches per-item data behind an integer indexer. The first lookup of an item id builds a
 * CItemStruct that holds a fresh CItem with that id and its extras, sub-item and room lists, all
 * sharing the database interface; later lookups return the cached object. CItemStruct reads single
 * item parameters through GetParam when they are first accessed and keeps each result in a backing
 * field, mostly guarded by a set flag or a sentinel value. Read and conversion failures are
 * swallowed and leave the field at its default.
 */
using EldeTro;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System;


namespace GalvaRix
{
    public class CItems
    {
        BCDBInterface _DBInterface;
        eLang_t _eLang;
        /// <summary>
        /// Grows only through the indexer and is never cleared, so one CItems instance hands out
        /// the same CItemStruct for an id on every lookup.
        /// </summary>
        Dictionary<int, CItemStruct> _Items = new Dictionary<int, CItemStruct>();

        public CItems(BCDBInterface a_DBInterface, eLang_t a_eLang)
        {
            _DBInterface = a_DBInterface;
            _eLang = a_eLang;
        }


        /// <summary>
        /// Builds a new list from the cached values on each call; changing the list does not touch
        /// the cache, and its order is the dictionary's enumeration order.
        /// </summary>
        public List<CItemStruct> lst
        {
            get
            {
                return this._Items.Values.ToList<CItemStruct>();
            }
        }

        /// <summary>
        /// Get-or-create: on a miss the id is stored as a short on a new CItem, the dependent lists
        /// are built from it, and the result is cached before returning; e.g. this[7] read twice
        /// builds once and returns the same object both times.
        /// </summary>
        public CItemStruct this[int iItemId]
        {
            get
            {

                if (!_Items.ContainsKey(iItemId))
                {
                    CItemStruct Item = new CItemStruct(_DBInterface);

                    Item.Item = new CItem();
                    Item.Item.iItemId = (short)iItemId;
                    // The extras list also receives the language this CItems was created with.
                    Item.Extras = new CExtrasList(_DBInterface, Item.Item.iItemId
                        , Item.Item.iParentItemId, _eLang);
                    Item.SubItems = new CSubItemList(_DBInterface, Item.Item.iItemId);

                    Item.Rooms = new CRoomsList(_DBInterface, Item.Item.iItemId);

                    this._Items.Add((int)Item.Item.iItemId, Item);
                }
                return _Items[(int)iItemId];

            }
        }


    }

    public class CItemStruct
    {
        BCDBInterface _DBInterface;
        public CItem Item;

        public CExtrasList Extras;
        public CSubItemList SubItems;
        public CDeptsRelations DeptsRelations;
        public CRoomsList Rooms;


        public CItemStruct(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Loaded through dstblBarcodes on first read and cached; a null result leaves the field
        /// null, so the next read queries again.
        /// </summary>
        public System.Data.DataSet tblBarcodes
        {
            get
            {
                if (_tblBarcodes == null)
                {
                    this._tblBarcodes = _DBInterface.dstblBarcodes(this.Item.iItemId);
                }
                return _tblBarcodes;
            }
        }

        System.Data.DataSet _tblBarcodes;
        Dictionary<int, CRoom> _Rooms;
        EldeTro.eExtraPriceListIncVat_e _eExtrasPriceListIncVat;
        bool bSet_eExtraPriceListIncVat;
        public eExtraPriceListIncVat_e eExtrasPriceListIncVat
        {
            get
            {
                // The flag, not the value, records the load, because the enum's default is also a
                // possible result; it is set even when the read or conversion throws, so a failed
                // read is not retried and the default is returned.
                if (!bSet_eExtraPriceListIncVat)
                {
                    try
                    {
                        _eExtrasPriceListIncVat = (eExtraPriceListIncVat_e)Convert.ToInt32(_DBInterface.GetParam(this.Item.iItemId, "iExtrasPriceListIncVat"));
                    }
                    catch { }

                    bSet_eExtraPriceListIncVat = true;
                }
                return _eExtrasPriceListIncVat;
            }
        }



        bool _bHotel_Gets_Turist_Vat;
        bool _bSet_Hotel_Gets_Turist_Vat;
        public bool bHotel_Gets_Turist_Vat
        {
            get
            {
                if (!_bSet_Hotel_Gets_Turist_Vat)
                {
                    try
                    {
                        // Only a parameter string exactly equal to true.ToString(), which is
                        // "True", gives true; any other text, null, or a read that throws gives
                        // false.
                        _bHotel_Gets_Turist_Vat = _DBInterface.GetParam(this.Item.iItemId, "_bHotel_Gets_Turist_Vat") == true.ToString();
                    }
                    catch { }

                }
                return _bHotel_Gets_Turist_Vat;
            }
        }

        /// <summary>
        /// -99 marks a value not yet loaded; it is replaced by 0 before the read, so a failing read
        /// caches 0 instead of being retried.
        /// </summary>
        decimal _cVat = -99;
        public decimal cVat
        {
            get
            {
                if (_cVat == -99)
                {
                    _cVat = 0;
                    try
                    {
                        // Keyed by the item's iInvoiceItemId, whereas the other parameters in this
                        // class use iItemId.
                        _cVat = Convert.ToDecimal(_DBInterface.GetParam(this.Item.iInvoiceItemId, "cVat"));
                    }
                    catch { }
                }
                return _cVat;
            }
        }

        bool _bRptIncome_SaparateRoomAndMeals;
        bool _bSet_RptIncome_SaparateRoomAndMeals;
        /// <summary>
        /// These three are filled only as a side effect of the first read of
        /// bRptIncome_SaparateRoomAndMeals, so read that property before relying on them.
        /// </summary>
        public short iDefaultInPriceMeal_1;
        public short iDefaultInPriceMeal_2;
        public short iDefaultInPriceMeal_3;

        public bool bRptIncome_SaparateRoomAndMeals
        {
            get
            {
                if (!_bSet_RptIncome_SaparateRoomAndMeals)
                {
                    try
                    {
                        _bRptIncome_SaparateRoomAndMeals = _DBInterface.GetParam(this.Item.iItemId, "bRptIncome_SaparateRoomAndMeals") == true.ToString();
                    }
                    catch { }
                    // Each parameter has its own try block, so one missing or non-numeric value
                    // leaves only that field at 0.
                    try
                    {
                        this.iDefaultInPriceMeal_1 = Convert.ToInt16(_DBInterface.GetParam(this.Item.iItemId, "iDefaultInPriceMeal_1"));
                    }
                    catch { }

                    try
                    {
                        this.iDefaultInPriceMeal_2 = Convert.ToInt16(_DBInterface.GetParam(this.Item.iItemId, "iDefaultInPriceMeal_2"));
                    }
                    catch { }

                    try
                    {
                        this.iDefaultInPriceMeal_3 = Convert.ToInt16(_DBInterface.GetParam(this.Item.iItemId, "iDefaultInPriceMeal_3"));
                    }
                    catch { }

                    _bSet_RptIncome_SaparateRoomAndMeals = true;


                }
                return _bRptIncome_SaparateRoomAndMeals;
            }
        }
    }
}
