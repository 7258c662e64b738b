/*
 * Fills report rows in a DataSet with readable text and turns report data into XML strings. Both
 * fill methods walk the first table's default view row by row and, for each report column of the
 * right kind, write a resolved value back into that row; each keeps a per-call cache so a client
 * or a lookup list is loaded once and reused for later rows. ToXml and xmlRptCheckOuts build the
 * same XML shape: a NewDataSet root with header elements, then one Table element per data row.
 * xmlRptCheckOuts first runs a query picked from a '~'-separated query list. Failures are absorbed
 * inside the methods, which report them only through a false result, a logged error or an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EZMisc;
using EZdb;
using EldeTro;
using System.Xml;


namespace MidaLia
{
    public static partial class CLocalMdb
    {
        /// <summary>
        /// Writes client fields into each row of the first table, for every report column whose
        /// sTbl is "C". The value goes into the row column of the same name. Rows must carry
        /// iClientId. iItemId is optional and falls back to the token's item. The DataSet is
        /// changed in place through its default view, so the row order and filter follow that view.
        /// </summary>
        public static void FillUp_ds_ClientDetails(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, string sRpt, MidaLia.MyClasses.CRptCols RptColls, ref DataSet ds)
        {
            // Rows are read and written through the default view, so a sort or row filter already
            // set on it decides which rows are visited.
            DataView odv = ds.Tables[0].DefaultView;

            Int16 iItemId = 0;
            CItem _oItemCommon = null;

            // Client status type list, loaded by the first row that needs ClientGroup and reused
            // for all later rows in this call.
            DataSet dsLog = null;

            // Cache of loaded clients keyed by client id, so each distinct client is read from the
            // database only once per call, however many rows refer to it.
            Dictionary<int, EZdb.CClient> _Clients = new Dictionary<int, EZdb.CClient>();

            for (int i = 0; i < odv.Count; i++)
            {
                // A missing, null or non-numeric iItemId column falls back to the token's own item
                // id.
                try
                {
                    iItemId = Convert.ToInt16(odv[i]["iItemId"]);
                }
                catch
                {
                    iItemId = _Token.iItemId;
                }
                _oItemCommon = _Token.GetItem(iItemId);



                // Unlike iItemId, iClientId has no fallback. A missing or non-numeric value throws
                // out of this method.
                int _iClientId = Convert.ToInt32(odv[i]["iClientId"]);

                EZdb.CClient _oClient;

                // A cached client was filled with the item id of the first row that referenced it.
                // Later rows with the same client id reuse it even if their iItemId differs.
                if (_Clients.ContainsKey(_iClientId))
                {
                    _oClient = _Clients[_iClientId];
                }
                else
                {
                    _oClient = new EZdb.CClient(_mdb);
                    // Fill loads the client's fields for this item and client id before the object
                    // is cached.
                    _oClient.Fill ( new EZdb.CDBInterface( _mdb), iItemId, _iClientId);
                    _Clients.Add(_iClientId, _oClient);
                }

                // One try covers all columns of the row. An exception in any column skips that
                // row's remaining columns, and the loop goes on with the next row.
                try
                {
                    foreach (KeyValuePair<string, MyClasses.CRptCol> kvp in RptColls.lstColls)
                    {
                        MyClasses.CRptCol oCol = kvp.Value;

                        // Only columns tagged "C" are client columns. Every other column of the
                        // report is left for other fill steps.
                        if (oCol.sTbl == "C")
                        {
                            string sTmp = "";

                            switch (oCol.sCol)
                            {
                                case "sFullName":
                                    odv[i]["sFullName"] = _oClient.sFullName;
                                    break;
                                case "sTel1":
                                    odv[i]["sTel1"] = _oClient.sTel1;
                                    break;
                                case "bVip":
                                    odv[i]["bVip"] = _oClient.bVIP.ToString();
                                    break;
                                case "sEmailAdd":
                                    odv[i]["sEmailAdd"] = _oClient.sEmailAdd;
                                    break;
                                case "sID":
                                    odv[i]["sID"] = _oClient.sID;
                                    break;
                                case "sTel2":
                                    odv[i]["sTel2"] = _oClient.sTel2;
                                    break;
                                case "sFax":
                                    odv[i]["sFax"] = _oClient.sFax;
                                    break;
                                case "iLang":
                                    odv[i]["iLang"] = _oClient.iLang;
                                    break;
                                case "bNoVat":
                                    odv[i]["bNoVat"] = _oClient.bNoVat;
                                    break;
                                case "sAddress":
                                    // Appends the second address line only when it is non-empty.
                                    // For example, "A" and "B" give "A, B", while "A" and "" give
                                    // "A".
                                    odv[i]["sAddress"] = _oClient.sAddress + (_oClient.sAddress2.Length > 0 ? ", " + _oClient.sAddress2 : "");
                                    break;
                                case "sAddress2":
                                    odv[i]["sAddress2"] = _oClient.sAddress2;
                                    break;
                                case "sTitle":
                                    odv[i]["sTitle"] = _oClient.sTitle;
                                    break;
                                case "sCarPlateNo":
                                    odv[i]["sCarPlateNo"] = _oClient.sCarPlateNo;
                                    break;
                                case "Age":
                                    if (_oClient.dtBirth > Convert.ToDateTime("2001-01-01"))
                                    {
                                        Int32 iAge = 0;
                                        try
                                        {
                                            // The age is the elapsed days divided by 365, rounded
                                            // to the nearest whole number by Convert.ToInt32. For
                                            // example, 4000 days gives 10.96, which becomes 11. If
                                            // the computation fails, 0 is written.
                                            TimeSpan tsAge = DateTime.Now - _oClient.dtBirth;
                                            iAge = Convert.ToInt32(tsAge.TotalDays / 365);
                                        }
                                        catch
                                        {
                                        }
                                        odv[i]["Age"] = iAge;
                                    }
                                    break;
                                case "ClientGroup":
                                    sTmp = "";
                                    // A status of 0 or less leaves ClientGroup unwritten for this
                                    // row.
                                    if (_oClient.iStatus > 0)
                                    {
                                        int iStatus = _oClient.iStatus;
                                        // The status list is queried with the parent item of the
                                        // row that first reaches this point. It is then kept for
                                        // the rest of the call.
                                        if (dsLog == null)
                                        {
                                            string sSqlLog = string.Format("select * from ClientStatusTypes where iItemId = {0}", _oItemCommon.iParentItemId);
                                            dsLog = _mdb.ds(sSqlLog);
                                        }
                                        for (int j = 0; j < dsLog.Tables[0].Rows.Count; j++)
                                        {
                                            // iStatus is a bit mask in which bit n marks
                                            // membership of the status type whose iStatusId is n.
                                            // For example, iStatus 5 (binary 101) matches ids 0
                                            // and 2. The power of two is converted to Int16, so
                                            // matching ids must stay below 15.
                                            if ((iStatus & Convert.ToInt16(Math.Pow(2, Convert.ToInt32(dsLog.Tables[0].Rows[j]["iStatusId"])))) > 0)
                                            {
                                                // Matching descriptions are joined with ", " in the
                                                // order the status rows were returned, e.g. "X, Y".
                                                if (sTmp.Length > 0)
                                                {
                                                    sTmp += ", ";
                                                }
                                                sTmp += dsLog.Tables[0].Rows[j]["sDesc"].ToString();
                                            }
                                        }
                                        odv[i]["ClientGroup"] = sTmp;
                                    }
                                    break;
                                case "Gender":
                                    // Bit 1 of iFlag means male and bit 2 means female. A flag of
                                    // 0 or less leaves Gender unwritten.
                                    if (_oClient.iFlag > 0)
                                    {
                                        bool bMale = (_oClient.iFlag & 1) > 0 ? true : false;
                                        bool bFemale = (_oClient.iFlag & 2) > 0 ? true : false;
                                        // Male is checked first, so a flag of 3 gives "M". A
                                        // positive flag with neither bit set, such as 4, gives "".
                                        odv[i]["Gender"] = bMale ? "M" : (bFemale ? "F" : "");
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Replaces coded values in each row with readable text, for every report column flagged
        /// bMetaDataCode. The text goes into the column named after the code column without its
        /// first character: iAdvertiserId writes AdvertiserId, and cPrice writes Price. Returns
        /// true when all rows were processed. Returns false when an exception escaped the
        /// per-column catches, which stops at that point and leaves later rows unfilled.
        /// </summary>
        public static bool FillUp_ds_Metadata(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, string sRpt, MidaLia.MyClasses.CRptCols RptColls, ref DataSet ds)
        {
            bool bOk = true;
            string sSql;

            DataView odv = ds.Tables[0].DefaultView;
            short iItemId;
            CItem _oItemCommon = _Token.Item;
            // Lookup cache shared by every row and column in this call. It is keyed by item id,
            // entity type and code. A miss triggers one Fill for that entity type and item.
            MyClasses.CMetaData _MetaData = new MidaLia.MyClasses.CMetaData();
            try
            {
                for (int i = 0; i < odv.Count; i++)
                {
                    foreach (KeyValuePair<string, MyClasses.CRptCol> kvp in RptColls.lstColls)
                    {
                        MyClasses.CRptCol oCol = kvp.Value;

                        // Columns without the metadata flag are skipped. The report column list
                        // decides which codes are translated.
                        if (oCol.bMetaDataCode)
                        {
                            MyClasses.CMetaDataKey _MetaDataKey = null;

                            string sCode;
                            try
                            {
                                // A column the row does not have, or any read error, gives an
                                // empty code, and the column is then skipped.
                                sCode = odv[i][oCol.sCol].ToString();
                            }
                            catch
                            {
                                sCode = "";
                            }

                            try
                            {
                                // Same fallback as in the client fill: without a usable iItemId,
                                // the token's item id is used.
                                iItemId = Convert.ToInt16(odv[i]["iItemId"]);
                            }
                            catch
                            {
                                iItemId = _Token.iItemId;
                            }

                            // An empty code, including a DBNull value whose ToString is empty,
                            // leaves the target column untouched.
                            if (sCode.Length > 0)
                            {
                                MidaLia.MyClasses.eMetaData_EntityType_t iEntityType;
                                switch (oCol.sCol)
                                {
                                    case "iAdvertiserId":

                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.Advertiser;

                                        // int.Parse throws on a non-numeric code. That exception
                                        // reaches the outer catch and ends the whole method with
                                        // false. Codes of 0 or less are not translated.
                                        if ((int.Parse(sCode)) > 0)
                                        {

                                            // The key combines the row's item, the entity type and
                                            // the numeric code, so equal codes under different
                                            // items are cached separately.
                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            // On a cache miss, Fill loads the lookup entries of
                                            // this entity type for the item. If the code is still
                                            // absent after that, the code itself is stored as its
                                            // text. Later rows with the same code then hit the
                                            // cache instead of loading again.
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                // Substring(1) drops the leading type letter to name
                                                // the target column, e.g. iAdvertiserId writes
                                                // AdvertiserId. A failure on this write is ignored
                                                // for this column only.
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iSelfCustFld_0":

                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.SelfCust_0;

                                        // Same pattern as the advertiser case, for self-custom
                                        // field 0. Codes above zero are looked up, loaded on a
                                        // miss and written to SelfCustFld_0.
                                        if ((int.Parse(sCode)) > 0)
                                        {

                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iSelfCustFld_1":

                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.SelfCust_1;

                                        // Same lookup for self-custom field 1, writing to
                                        // SelfCustFld_1.
                                        if ((int.Parse(sCode)) > 0)
                                        {

                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iSelfCustFld_2":

                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.SelfCust_2;

                                        // Same lookup for self-custom field 2, writing to
                                        // SelfCustFld_2.
                                        if ((int.Parse(sCode)) > 0)
                                        {

                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iCurrency":
                                        try
                                        {
                                            try
                                            {
                                                // The numeric currency code is turned into the
                                                // token's short currency text and written to
                                                // Currency. Any failure leaves that column
                                                // unchanged.
                                                odv[i][oCol.sCol.Substring(1)] = _Token.GetCurrencyShortDesc(Convert.ToInt16(sCode));
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case "cPrice":
                                        try
                                        {
                                            // The currency comes from the row's raw iCurrency
                                            // column, not from the translated Currency text
                                            // written by the iCurrency case.
                                            Int16 iCurrency = Convert.ToInt16(odv[i]["iCurrency"]);
                                            try
                                            {
                                                // The price is written with the N2 format in the
                                                // current culture and the currency symbol appended.
                                                // For example, 1234.5 becomes "1,234.50" followed by
                                                // the symbol under a culture that uses ',' for
                                                // thousands.
                                                odv[i][oCol.sCol.Substring(1)] = Convert.ToDecimal(sCode).ToString("N2") + _Token.GetCurrencySymbol(iCurrency);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case "cDeposit":
                                        try
                                        {

                                            // A zero deposit leaves Deposit unwritten. Any
                                            // non-zero value, negative ones included, is formatted
                                            // like the price.
                                            if (Convert.ToDecimal(sCode) != 0)
                                            {
                                                Int16 iCurrency = Convert.ToInt16(odv[i]["iCurrency"]);
                                                try
                                                {
                                                    odv[i][oCol.sCol.Substring(1)] = Convert.ToDecimal(sCode).ToString("N2") + _Token.GetCurrencySymbol(iCurrency);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case "iLineType":

                                        // Line type has no positive-code guard, so a code of 0 is
                                        // looked up and cached like any other.
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.OrderLineType;
                                        _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                        if (!_MetaData.ContainsKey(_MetaDataKey))
                                        {
                                            _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Add(_MetaDataKey, sCode);
                                            }
                                        }
                                        try
                                        {
                                            odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case "iSalesSegment":

                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.SalesSegment;

                                        // Sales segment, price level and cash register number
                                        // follow the advertiser pattern. Only codes above zero are
                                        // looked up.
                                        if (Convert.ToInt32(sCode) > 0)
                                        {
                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;

                                    case "iPriceLevel":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.PriceLevel;

                                        if (Convert.ToInt32(sCode) > 0)
                                        {
                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iCashRegistrNo":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.CashRegistrNo;
                                        if (Convert.ToInt32(sCode) > 0)
                                        {
                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iClerkId":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.Clerk;
                                        // Besides positive codes, the clerk lookup also accepts
                                        // the code -2. All other codes of 0 or less are left
                                        // untranslated.
                                        if (Convert.ToInt32(sCode) > 0 || Convert.ToInt32(sCode) == -2)
                                        {
                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iAgentId":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.Agent;
                                        // Convert.ToInt32 throws on a non-numeric code, which ends
                                        // the method through the outer catch with false.
                                        Int32 iAgentId = Convert.ToInt32(sCode);
                                        if (iAgentId > 0)
                                        {
                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                // Agents are not loaded with Fill. Each missing
                                                // agent code runs one query, under the parent item,
                                                // for the agent's client id.
                                                string sAgentSql = string.Format("select iClientId from Agents where iItemId = {0} and iAgentId = {1}", _oItemCommon.iParentItemId, iAgentId);
                                                Int32 iAgentClientId = _mdb.ExecuteIntScalar(sAgentSql);
                                                // Only an agent with a client id above zero is
                                                // cached, with that client's full name. Otherwise
                                                // nothing is stored, and the same query runs again
                                                // for the next row with this code.
                                                if (iAgentClientId > 0)
                                                {
                                                    // A light client object is created for the parent
                                                    // item, then given the client id. Its sFullName
                                                    // supplies the cached agent name.
                                                    GalvaRix.CClientLight _AgentClient = new GalvaRix.CClientLight(_oItemCommon.iParentItemId, new EZdb.CDBInterface(_mdb));
                                                    _AgentClient.iClientId = iAgentClientId;
                                                    _MetaData.Add(_MetaDataKey, _AgentClient.sFullName);
                                                }
                                            }
                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    case "iStatus":
                                        // Status codes are looked up without any range check, so 0
                                        // and negative codes are resolved through the cache as
                                        // well.
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.Status;

                                        _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                        if (!_MetaData.ContainsKey(_MetaDataKey))
                                        {
                                            _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Add(_MetaDataKey, sCode);
                                            }
                                        }

                                        try
                                        {
                                            odv[i][oCol.sCol.Substring(1)] = _MetaData.GetValue(_MetaDataKey);
                                        }
                                        catch
                                        {
                                        }

                                        break;
                                    case "iSubItemId":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.SubItem;

                                        _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                        // For sub items, rooms, board bases, room statuses, extras
                                        // and departments, a key of 0 or less skips the load. The
                                        // target column then gets a single space instead of a
                                        // lookup.
                                        if (!_MetaData.ContainsKey(_MetaDataKey) && _MetaDataKey.iKey > 0)
                                        {
                                            _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Add(_MetaDataKey, sCode);
                                            }
                                        }

                                        try
                                        {
                                            odv[i][oCol.sCol.Substring(1)] = _MetaDataKey.iKey > 0 ? _MetaData.GetValue(_MetaDataKey) : " ";
                                        }
                                        catch
                                        {
                                        }

                                        break;
                                    case "iRoomId":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.Room;

                                        _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                        if (!_MetaData.ContainsKey(_MetaDataKey) && _MetaDataKey.iKey > 0)
                                        {
                                            _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Add(_MetaDataKey, sCode);
                                            }
                                        }

                                        try
                                        {
                                            odv[i][oCol.sCol.Substring(1)] = _MetaDataKey.iKey > 0 ? _MetaData.GetValue(_MetaDataKey) : " ";
                                        }
                                        catch
                                        {
                                        }

                                        break;
                                    case "iBoardBase":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.BoardBase;
                                        // The whole board base case has its own try, so a bad code
                                        // here skips only this column and does not end the method.
                                        try
                                        {
                                            if (sCode == null || sCode == "")
                                            {
                                                sCode = "0";
                                            }
                                            _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                            if (!_MetaData.ContainsKey(_MetaDataKey) && _MetaDataKey.iKey > 0)
                                            {
                                                _MetaData.Fill(_Token, iEntityType, iItemId, _mdb);
                                                if (!_MetaData.ContainsKey(_MetaDataKey))
                                                {
                                                    _MetaData.Add(_MetaDataKey, sCode);
                                                }
                                            }

                                            try
                                            {
                                                odv[i][oCol.sCol.Substring(1)] = _MetaDataKey.iKey > 0 ? _MetaData.GetValue(_MetaDataKey) : " ";
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case "iRoomStatus":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.RoomStatus;

                                        // Room statuses are keyed and loaded by the parent of the
                                        // row's item. Sibling items therefore share one cached
                                        // list.
                                        _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(_Token.GetItem(iItemId).iParentItemId, iEntityType, Convert.ToInt32(sCode));
                                        if (!_MetaData.ContainsKey(_MetaDataKey) && _MetaDataKey.iKey > 0)
                                        {
                                            _MetaData.Fill(_Token, iEntityType, _Token.GetItem(iItemId).iParentItemId, _mdb);
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Add(_MetaDataKey, sCode);
                                            }
                                        }

                                        try
                                        {
                                            odv[i][oCol.sCol.Substring(1)] = _MetaDataKey.iKey > 0 ? _MetaData.GetValue(_MetaDataKey) : " ";
                                        }
                                        catch
                                        {
                                        }

                                        break;
                                    case "iExtraId":

                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.Extra;

                                        _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(iItemId, iEntityType, Convert.ToInt32(sCode));
                                        if (!_MetaData.ContainsKey(_MetaDataKey) && _MetaDataKey.iKey > 0)
                                        {
                                            // Extras are read one at a time from the price list
                                            // for this exact item and extra id. Whatever
                                            // ExecuteScaler returns is cached under the key.
                                            sSql = string.Format("select sDesc from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}", iItemId, _MetaDataKey.iKey);
                                            _MetaData.Add(_MetaDataKey, _mdb.ExecuteScaler(sSql));
                                        }

                                        try
                                        {
                                            odv[i][oCol.sCol.Substring(1)] = _MetaDataKey.iKey > 0 ? _MetaData.GetValue(_MetaDataKey) : " ";
                                        }
                                        catch
                                        {
                                        }

                                        break;
                                    case "iSubDeptId":
                                    // Sub departments and departments share one entity type. Both
                                    // are resolved against the parent item's department list, so a
                                    // sub department id and a department id with the same number
                                    // map to the same entry.
                                    case "iDeptId":
                                        iEntityType = MidaLia.MyClasses.eMetaData_EntityType_t.Dept;
                                        _MetaDataKey = new MidaLia.MyClasses.CMetaDataKey(_Token.GetItem(iItemId).iParentItemId, iEntityType, Convert.ToInt32(sCode));
                                        if (!_MetaData.ContainsKey(_MetaDataKey) && _MetaDataKey.iKey > 0)
                                        {
                                            _MetaData.Fill(_Token, iEntityType, _Token.GetItem(iItemId).iParentItemId, _mdb);
                                            if (!_MetaData.ContainsKey(_MetaDataKey))
                                            {
                                                _MetaData.Add(_MetaDataKey, sCode);
                                            }
                                        }

                                        try
                                        {

                                            odv[i][oCol.sCol.Substring(1)] = _MetaDataKey.iKey > 0 ? _MetaData.GetValue(_MetaDataKey) : " ";
                                        }
                                        catch
                                        {
                                        }


                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception not caught inside a case lands here. It stops processing for the
                // remaining columns and rows, and the method reports false.
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// Serializes the first table of ds into an XML string. A NewDataSet root holds three
        /// header elements, then one Table element per row with one child element per column.
        /// Column names become element names, so each must be a valid XML name. Any exception is
        /// logged under "ToXml", and the method then returns an empty string.
        /// </summary>
        public static string ToXml(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, string sRpt, string sRptName, DataSet ds)
        {
            string sValue;
            string sRet = "";
            try
            {
                System.Xml.XmlDocument oData = new System.Xml.XmlDocument();

                XmlDeclaration xmldecl;
                // The declaration states version 1.0 and utf-8 encoding, and it leaves the
                // standalone attribute out.
                xmldecl = oData.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement root1, sNode;
                XmlText text1Node;

                XmlElement ndsRoot = oData.CreateElement("NewDataSet");
                // DocumentElement is still null here, so InsertBefore with a null reference node
                // adds the declaration as the document's first child. The root element appended
                // next comes after it.
                oData.InsertBefore(xmldecl, oData.DocumentElement);

                oData.AppendChild(ndsRoot);


                sNode = oData.CreateElement("sRptName");
                text1Node = oData.CreateTextNode(sRptName);
                sNode.AppendChild(text1Node);
                ndsRoot.AppendChild(sNode);


                sNode = oData.CreateElement("iLang");
                // The language is written as the numeric value of the token's language enum, not
                // its name.
                text1Node = oData.CreateTextNode(((int)_Token.eLang).ToString());
                sNode.AppendChild(text1Node);
                ndsRoot.AppendChild(sNode);


                sNode = oData.CreateElement("sdtNow");
                // The generation time uses the current culture's short date and short time
                // formats, joined by a space.
                text1Node = oData.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                sNode.AppendChild(text1Node);
                ndsRoot.AppendChild(sNode);

                // Rows are taken from the table's Rows collection in stored order, regardless of
                // any sort or filter on its default view.
                foreach (DataRow oRow in ds.Tables[0].Rows)
                {
                    root1 = oData.CreateElement("Table");
                    ndsRoot.AppendChild(root1);

                    for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                    {
                        // A column's kind is found by its .NET type name, so System.DateTime
                        // columns take the date branch and System.Decimal columns take the decimal
                        // branch.
                        if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("DateTime") > -1)
                        {
                            try
                            {
                                // Dates keep only the date part, in the current culture's short
                                // format. A value that cannot be converted, such as DBNull, is
                                // printed as an empty date.
                                sValue = Convert.ToDateTime(oRow[i]).ToShortDateString();
                            }
                            catch
                            {
                                sValue = "";
                            }
                        }
                        else if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("Decimal") > -1)
                        {
                            try
                            {
                                // Decimals use the N2 format, with two decimals and the culture's
                                // group separator, e.g. 1234.5 gives "1,234.50" under a culture
                                // that uses ',' for thousands. A value that cannot be converted,
                                // such as DBNull, falls back to its ToString text, which is empty
                                // for DBNull.
                                sValue = Convert.ToDecimal(oRow[i]).ToString("N2");
                            }
                            catch
                            {
                                sValue = oRow[i].ToString();
                            }
                            // Decimal columns get an extra element named "f" plus the column name.
                            // Each decimal therefore appears twice, e.g. fAmount and Amount, both
                            // with the same formatted text.
                            sNode = oData.CreateElement("f" + ds.Tables[0].Columns[i].ColumnName);
                            text1Node = oData.CreateTextNode(sValue);
                            sNode.AppendChild(text1Node);
                            root1.AppendChild(sNode);
                        }
                        else
                        {
                            // All other types use ToString, so DBNull becomes an empty element and
                            // booleans become True or False.
                            sValue = oRow[i].ToString();
                        }

                        {
                            // Every column, whatever its type, ends with an element under its own
                            // name. Text nodes are escaped by XmlDocument, so characters such as
                            // '<' in values need no handling here.
                            sNode = oData.CreateElement(ds.Tables[0].Columns[i].ColumnName);
                            text1Node = oData.CreateTextNode(sValue);
                            sNode.AppendChild(text1Node);
                            root1.AppendChild(sNode);
                        }
                    }
                }

                // OuterXml returns the declaration followed by the whole element tree as one
                // string, without line breaks.
                sRet = oData.OuterXml;

            }
            catch (Exception ex)
            {
                // On failure the error is logged and the empty string set at the start is
                // returned.
                EldeTro.CLogger.LogErr("ToXml", ex);
            }
            return sRet;
        }

        public static string xmlRptRoomingList(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, bool bHeadOffice, Int16 iItemId, string sRpt, string sRptName,
                                                DateTime dtStart, DateTime dtEnd)
        {
            return "";
        }

        /// <summary>
        /// Runs a stored query for the date range and item, then serializes its result the same way
        /// as ToXml. The differences are a bCheckOut header element and four decimal places. The
        /// query text comes from the "Misc" list and is chosen by bCheckOut. Any failure, including
        /// a missing query entry, is logged and gives an empty string.
        /// </summary>
        public static string xmlRptCheckOuts(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, bool bHeadOffice, Int16 iItemId, string sRpt, string sRptName,
                                                DateTime dtStart, DateTime dtEnd, bool bCheckOut)
        {
            string sValue;
            string sRet = "";
            try
            {
                System.Xml.XmlDocument oData = new System.Xml.XmlDocument();

                XmlDeclaration xmldecl;
                xmldecl = oData.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement root1, sNode;
                XmlText text1Node;

                XmlElement ndsRoot = oData.CreateElement("NewDataSet");
                oData.InsertBefore(xmldecl, oData.DocumentElement);

                oData.AppendChild(ndsRoot);



                sNode = oData.CreateElement("sRptName");
                text1Node = oData.CreateTextNode(sRptName);
                sNode.AppendChild(text1Node);
                ndsRoot.AppendChild(sNode);


                sNode = oData.CreateElement("iLang");
                text1Node = oData.CreateTextNode(((int)_Token.eLang).ToString());
                sNode.AppendChild(text1Node);
                ndsRoot.AppendChild(sNode);


                sNode = oData.CreateElement("sdtNow");
                text1Node = oData.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                sNode.AppendChild(text1Node);
                ndsRoot.AppendChild(sNode);

                // The flag is written as "1" or "0", so the consumer of the XML can tell which
                // query produced the rows.
                sNode = oData.CreateElement("bCheckOut");
                text1Node = oData.CreateTextNode(bCheckOut ? "1" : "0");
                sNode.AppendChild(text1Node);
                ndsRoot.AppendChild(sNode);


                string sSql;
                string[] asSql;
                // The "Misc" entry holds many queries in one string, separated by '~'.
                sSql = _mdb.SQLQuery("Misc");
                asSql = sSql.Split(Convert.ToChar("~"));

                // The query is picked by its position in the split list. The list must have at
                // least 35 entries, or indexing throws and the method returns an empty string.
                if (bCheckOut)
                {
                    sSql = asSql[25];
                }
                else
                {
                    sSql = asSql[34];
                }
                // Parameters are filled in by plain text replacement, so each placeholder must
                // appear in the query text exactly as written here. The head office flag becomes 1
                // or 0.
                sSql = sSql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                sSql = sSql.Replace("@iItemId", iItemId.ToString());
                // Dates are inserted in yyyy-MM-dd form, independent of the current culture. For
                // example, 5 March of a year becomes year-03-05.
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));
                // Only the first table of the result is serialized. Further tables, if the query
                // returns any, are ignored.
                DataSet ds = _mdb.ds(sSql);

                foreach (DataRow oRow in ds.Tables[0].Rows)
                {
                    root1 = oData.CreateElement("Table");
                    ndsRoot.AppendChild(root1);

                    for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                    {
                        // Date columns keep only the short date part, and an unconvertible value
                        // such as DBNull prints as empty, as in ToXml.
                        if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("DateTime") > -1)
                        {
                            try
                            {
                                sValue = Convert.ToDateTime(oRow[i]).ToShortDateString();
                            }
                            catch
                            {
                                sValue = "";
                            }
                        }
                        else if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("Decimal") > -1)
                        {
                            try
                            {
                                // Decimals here use N4, with four decimal places, e.g. 12.5 gives
                                // "12.5000". A value that cannot be converted falls back to its
                                // ToString text.
                                sValue = Convert.ToDecimal(oRow[i]).ToString("N4");
                            }
                            catch
                            {
                                sValue = oRow[i].ToString();
                            }
                            // As in ToXml, each decimal column produces an "f"-prefixed element
                            // followed by a plain-named element with the same formatted value.
                            sNode = oData.CreateElement("f" + ds.Tables[0].Columns[i].ColumnName);
                            text1Node = oData.CreateTextNode(sValue);
                            sNode.AppendChild(text1Node);
                            root1.AppendChild(sNode);
                        }
                        else
                        {
                            sValue = oRow[i].ToString();
                        }

                        {
                            // Every column ends with an element named after it, holding the text
                            // chosen above. Column names must be valid XML names.
                            sNode = oData.CreateElement(ds.Tables[0].Columns[i].ColumnName);
                            text1Node = oData.CreateTextNode(sValue);
                            sNode.AppendChild(text1Node);
                            root1.AppendChild(sNode);
                        }
                    }
                }

                // The finished document, declaration included, is returned as a single string.
                sRet = oData.OuterXml;

            }
            catch (Exception ex)
            {
                // Errors are logged with this method's tag, and the initial empty string is
                // returned.
                EldeTro.CLogger.LogErr("xmlRptServices", ex);
            }
            return sRet;
        }
    }
}
