/*
 * Loads one extra's settings from the database interface into inherited fields and writes them
 * back through InsUpdExtra. Delete does not remove anything: it clears bActive and saves, and
 * counts a positive return value as success. Fill copies each row of the query result in turn, so
 * if several rows come back the last one wins. For package extras it also fetches the summed
 * package-line price.
 */
using System;
using System.Data;
using EldeTro;

namespace GalvaRix
{
    public class CExtra : BCExtra
    {
        private BCDBInterface _DBInterface;

        public CExtra(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public bool Delete()
        {
            this.bActive = false;
            return (_DBInterface.InsUpdExtra(this) > 0);
        }

        /// <summary>
        /// Returns InsUpdExtra's short result unchanged. Delete treats any value above zero as
        /// success.
        /// </summary>
        public short InsUpd()
        {
            return _DBInterface.InsUpdExtra(this);
        }

        /// <summary>
        /// Fields are assigned only inside the row loop. If the query returns no rows or a null
        /// DataSet, the object keeps its earlier values, and even iItemId is not updated.
        /// </summary>
        public void Fill(short iItemId, short iExtraId)
        {
            DataSet ds = _DBInterface.dsExtraInfo(iItemId, iExtraId);
            for (int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                iExtraId = System.Convert.ToInt16(dr["iExtraId"]);

                // Each conversion throws on a DBNull cell or a missing column, and nothing here
                // catches it. Such a row stops Fill with only the fields before it set.
                this.iItemId = iItemId;
                this.iExtraId = System.Convert.ToInt16(dr["iExtraId"]);
                // Casting the short to the enum does not check it. A number with no matching
                // member is stored as an undefined enum value instead of failing.
                this.eExtraType = (RalteRia.Data.Types.eExtraType_t)System.Convert.ToInt16(dr["iExtraType"]);
                this.iDeptId = System.Convert.ToInt16(dr["iExtraType"]);
                this.sDesc = dr["sDesc"].ToString();
                this.eDebitType = (EldeTro.eDebitType_t)System.Convert.ToInt16(dr["iDebitType"]);
                this.cPrice = System.Convert.ToDecimal(dr["cPrice"]);
                this.cChildPrice = System.Convert.ToDecimal(dr["cChildPrice"]);
                this.bActive = System.Convert.ToBoolean(dr["bActive"]);
                this.bIsActivity = System.Convert.ToBoolean(dr["bIsActivity"]);
                this.cCost = System.Convert.ToDecimal(dr["cCost"]);
                this.bCostOnly = System.Convert.ToBoolean(dr["bCostOnly"]);
                this.cPropertyOwnerPercent = System.Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                this.iPackageId = System.Convert.ToInt16(dr["iPackageId"]);
                this.bPackageWithRoom = System.Convert.ToBoolean(dr["bPackageWithRoom"]);
                this.bPackageVirtual = System.Convert.ToBoolean(dr["bPackageVirtual"]);
                this.bPackageDynamic = System.Convert.ToBoolean(dr["bPackageDynamic"]);
                this.bPackageTicket = System.Convert.ToBoolean(dr["bPackageTicket"]);
                this.iActivityDefaultDuiration = System.Convert.ToInt16(dr["iActivityDefaultDuiration"]);
                this.bCPI = System.Convert.ToBoolean(dr["bCPI"]);
                this.bTuristNoVat = System.Convert.ToBoolean(dr["bTuristNoVat"]);
                // A package is marked by iPackageId above zero. Zero or negative skips the extra
                // query, and cPrice_PackageLines keeps whatever value it had.
                if (this.iPackageId > 0)
                {
                    try
                    {
                        // The sum is read from the first cell of the first table of the
                        // Sum_PackageLines query, keyed by iPackageId. Any failure, such as no
                        // rows or a DBNull sum, is ignored and the field is left unchanged.
                        DataSet amountDs = _DBInterface.dsSwitch(iItemId, "Sum_PackageLines", new string[] { "iPackageId", this.iPackageId.ToString() });
                        this.cPrice_PackageLines = System.Convert.ToDecimal(amountDs.Tables[0].Rows[0][0]);
                    }
                    catch { }
                }

                this.iSubDeptId = System.Convert.ToInt16(dr["iSubDeptId"]);
                this.sSubDeptDesc = dr["sSubDeptDesc"].ToString();
                this.sBarcode = dr["sBarcode"].ToString();
                this.iSort = System.Convert.ToInt16(dr["iSort"]);
                this.cWeekendDiff = System.Convert.ToDecimal(dr["cWeekendDiff"]);
                string option = dr["sCookOptions"].ToString();
                this.sBonCookOptions = option;
                this.iBonType = System.Convert.ToInt16(dr["iBonType"]);
                this.bFixedMenu = System.Convert.ToBoolean(dr["bFixedMenu"]);
                this.bNoCommissionToClerk = System.Convert.ToBoolean(dr["bNoCommissionToClerk"]);
                this.bByCouponOnly = System.Convert.ToBoolean(dr["bByCouponOnly"]);
                this.bTiming = System.Convert.ToBoolean(dr["bTiming"]);
                // bProfitCenters and bPriceCategory are each read from their own column.
                this.bProfitCenters = System.Convert.ToBoolean(dr["bProfitCenters"]);
                this.bPriceCategory = System.Convert.ToBoolean(dr["bPriceCategory"]);
                this.iFlag = System.Convert.ToInt16(dr["iFlag"]);
                this.iStock = System.Convert.ToInt16(dr["iStock"]);
                this.iDefaultQty = System.Convert.ToInt16(dr["iDefaultQty"]);
                this.iPack_ExtraId = System.Convert.ToInt16(dr["iPack_ExtraId"]);
                this.iPack_Qty = System.Convert.ToInt16(dr["iPack_Qty"]);
            }
        }
    }
}
