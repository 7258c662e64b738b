/*
 * Links an invoice to a base invoice with an amount, and declares the abstract members that
 * invoice classes implement. BCInvoiceJoin fixes the join operations. The OnLine variant hands
 * each one straight to BCDBInterface. The OffLine variant reads the join table itself to choose
 * the next line id, and when an invoice is canceled it checks each linked invoice header before
 * updating that join line. Both variants keep the BCDBInterface they are built with and report
 * success as a bool. BCInvoiceBase exposes base-class fields as properties and declares the
 * insert, print and XML members a concrete invoice must supply.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Invoice
{
    /// <summary>
    /// Holds one join row: a base invoice key, the linked invoice key and an amount; subclasses
    /// decide how Insert stores it.
    /// </summary>
    public abstract class BCInvJoinLine
    {
        protected short _iItemId;
        public int iBaseInvInternalKey;
        public int iInvInternalKey;
        public decimal cAmount;

        public abstract bool Insert();
    }

    public abstract class BCInvoiceJoin
    {
        protected short _iItemId;
        /// <summary>
        /// Overload that records the link with an amount of 0 and returns whatever the
        /// four-argument version returns.
        /// </summary>
        public bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey)
        {
            return InsLine(iItemId, iBaseInvInternalKey, iInvInternalKey, 0);
        }

        public abstract bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount);
        public abstract bool UpdAfterInvoiceCanceled(short iItemId, int iBaseInvInternalKey);
        public abstract bool UpdAfterRecieptCanceled(short iItemId, int iInvInternalKey);
    }

    public class CInvoiceJoin_OnLine : BCInvoiceJoin
    {
        protected BCDBInterface _Data;

        public CInvoiceJoin_OnLine(BCDBInterface Data, short a_iItemId)
        {
            _Data = Data;
            _iItemId = a_iItemId;
        }

        /// <summary>
        /// Passes 0 as the line id, so no id is computed here as in the offline variant; exceptions
        /// from the data layer are not caught.
        /// </summary>
        public override bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount)
        {
            return _Data.InvoiceJoin_InsUpdLine(iItemId, 0, iBaseInvInternalKey, iInvInternalKey, cAmount);
        }
        public override bool UpdAfterInvoiceCanceled(short iItemId, int iBaseInvInternalKey)
        {
            return _Data.UpdAfterInvoiceCanceled(iItemId, iBaseInvInternalKey);
        }
        public override bool UpdAfterRecieptCanceled(short iItemId, int iInvInternalKey)
        {
            return _Data.UpdAfterRecieptCanceled(iItemId, iInvInternalKey);
        }
    }

    public class CInvoiceJoin_OffLine : BCInvoiceJoin
    {
        protected BCDBInterface _Data;

        public CInvoiceJoin_OffLine(BCDBInterface Data, short a_iItemId)
        {
            _Data = Data;
            _iItemId = a_iItemId;
        }

        public override bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount)
        {
            int iLineId;
            bool ok;
            try
            {
                // The next line id is the table's highest iLineId plus one: with ids 1 to 7
                // present, the new line gets 8.
                DataSet ds = _Data.dsInvoiceJoin(iItemId);
                try
                {
                    iLineId = Convert.ToInt32(ds.Tables[0].Compute("max([iLineId])", string.Empty));
                }
                catch
                {
                    // On an empty table Compute yields DBNull, Convert.ToInt32 throws, and this
                    // catch sets 0, so the first line gets id 1.
                    iLineId = 0;
                }
                iLineId++;
                ok = _Data.InvoiceJoin_InsUpdLine(iItemId, iLineId, iBaseInvInternalKey, iInvInternalKey, cAmount);
            }
            catch (Exception ex)
            {
                // Any failure reading the table or writing the line is logged and reported as
                // false rather than thrown.
                ok = false;
                CLogger.LogErr("InvoiceJoin.InsLine", ex);
            }
            return ok;
        }
        public override bool UpdAfterInvoiceCanceled(short iItemId, int iBaseInvInternalKey)
        {
            bool ok = true;
            try
            {
                // Loads the join rows recorded against the canceled base invoice key, then reads
                // each linked invoice's header.
                DataSet ds = _Data.dsInvoiceJoin(iItemId, iBaseInvInternalKey, -1);
                foreach (DataRow R in ds.Tables[0].Rows)
                {
                    int iInvoiceInternalKey = int.Parse(R["iInvoiceInternalKey"].ToString());
                    foreach (DataRow RR in _Data.dsInvoiceHeader(iItemId, iInvoiceInternalKey).Tables[0].Rows)
                    {
                        // Only a linked invoice whose header iInvoiceType is not 3 has its join
                        // line updated. ok keeps the result of the most recent update, and it
                        // stays true when there are no rows or no line qualifies.
                        if (int.Parse(RR["iInvoiceType"].ToString()) != 3)
                            ok = _Data.InvoiceJoin_UpdLine(iItemId, int.Parse(R["iLineId"].ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                ok = false;
                CLogger.LogErr("InvoiceJoin.UpdAfterInvoiceCanceled", ex);
            }

            return ok;
        }
        public override bool UpdAfterRecieptCanceled(short iItemId, int iInvInternalKey)
        {
            bool ok;
            try
            {
                // Delegates the key update to the data layer and turns any exception into a logged
                // false.
                ok = _Data.InvoiceJoin_UpdKey(iItemId, iInvInternalKey);
            }
            catch (Exception ex)
            {
                ok = false;
                CLogger.LogErr("InvoiceJoin.UpdAfterRecieptCanceled", ex);
            }

            return ok;
        }
    }

    public class CPrevReciept
    {
        public int iInvoiceInternalKey;
        public decimal cAmount;
    }

    public abstract class BCInvoiceBase : BBCInvoice
    {
        /// <summary>
        /// InvoiceType and OrderId read and write the base-class fields eInvoiceType and iOrderId
        /// directly.
        /// </summary>
        public eInvoiceType_t InvoiceType
        {
            get
            {
                return eInvoiceType;
            }

            set
            {
                eInvoiceType = value;
            }
        }

        public int OrderId
        {
            get
            {
                return iOrderId;
            }

            set
            {
                iOrderId = value;
            }
        }

        /// <summary>
        /// Resets the id, lines, client, amount, VAT and tender lines so the object can be reused.
        /// InvoiceType and OrderId keep their values.
        /// </summary>
        public void Clear()
        {
            this.iInvoiceId = 0;
            this.lstInvoiceLines.Clear();
            this.iClientId = 0;
            this.cAmount = 0M;
            this.cVat = 0M;
            this.lstTenderLines.Clear();
        }

        public abstract int iInvoiceInternalKey
        {
            get;
            set;
        }

        public abstract int DBInsert(CItem Item, List<CInvoiceLine> lstLines, int iClerkId);
        public abstract int DBInsert(CItem Item, List<CInvoiceLine> lstLines);
        public abstract DataSet DBInsert(CItem Item, int iClerkId, int iReturnDS_0ForDisplay_1ForInsert);
        public abstract DataSet DBInsert(CItem Item);
        public abstract bool DBInsert_ToExistsInvoice(CItem Item);
        public abstract bool DBInsert_UpdIHRemark(CItem Item);
        #region print
        public abstract bool PosPrinterPrint(CDictionary Dictionary, CItem Item, int iInvoiceInternalKey, eLang_t eLang);
        public abstract bool PosPrinterPrint(CDictionary Dictionary, CItem Item, DataSet a_ds, eLang_t eLang);
        public abstract bool PosPrinterPrint(CDictionary Dictionary, CItem Item, DataSet a_ds, eLang_t eLang, bool bOnDifferentThread);
        public abstract bool PosPrinterPrint(CDictionary Dictionary, CItem Item, int iInvoiceInternalKey, eLang_t eLang, DataSet a_ds);
        public abstract bool PosPrinterPrint(CDictionary Dictionary, CItem Item, int iInvoiceInternalKey, eLang_t eLang, DataSet a_ds, bool bOnDifferentThread);
        public abstract string xmlInvoice(short iItemId, int iInvoiceInternalKey, eLang_t eLang);
        public abstract string xmlInvoice(short iItemId, DataSet a_ds, eLang_t eLang);
        public abstract string xmlInvoice(short iItemId, int iInvoiceInternalKey, eLang_t eLang, DataSet a_ds);
        #endregion
    }
}
