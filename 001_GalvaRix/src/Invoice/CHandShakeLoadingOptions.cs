/*
 * Packs a set of invoice-loading options into one string and reads them back. ToString pushes
 * eleven values in a fixed order through CStringFactory, with each enum cast to Int32. FromString
 * pops them in the same order through CStringReader and casts each integer back to its enum. The
 * two methods must keep identical field order: moving, adding or removing a field on one side
 * shifts every later value on the other. The string constructor fills the fields directly from
 * such a string.
 */
using RalteRia.Data.Types;
using System;

namespace GalvaRix.Invoice
{
    public class CHandShakeLoadingOptions
    {
        public EldeTro.eBill_Type_t eBillType;
        public bool bBillType_Set;
        public eBoolean_t eDownPaymentOnly;
        public eBoolean_t ePay100VatOnly;
        public ePropMng_Inv_action_t ePropMng_Inv_action;
        public eBoolean_t eServiceInvoiceBasedOn;
        public Int32 iServiceInvoiceBasedOn;
        public eMonthlyPayOption_t eMonthlyPayOption;
        public eFrmInvoice_SecondaryLoadingType_t SecondaryLoadingType;
        public eBoolean_t eThisRoomOnly;
        public eBoolean_t eTakeFutureReses;

        public CHandShakeLoadingOptions() { }
        /// <summary>
        /// Ignores FromString's result, so a string that fails partway still yields an object,
        /// holding whatever fields were popped before the failure.
        /// </summary>
        public CHandShakeLoadingOptions(string sValue)
        {
            FromString(sValue);
        }
        public override string ToString()
        {
            CStringFactory cf = new CStringFactory();
            cf.Push((Int32)eBillType);
            cf.Push(bBillType_Set);
            cf.Push((Int32)eDownPaymentOnly);
            cf.Push((Int32)ePay100VatOnly);
            cf.Push((Int32)ePropMng_Inv_action);
            cf.Push((Int32)eServiceInvoiceBasedOn);
            cf.Push(iServiceInvoiceBasedOn);
            cf.Push((Int32)eMonthlyPayOption);
            cf.Push((Int32)SecondaryLoadingType);
            cf.Push((Int32)eThisRoomOnly);
            cf.Push((Int32)eTakeFutureReses);
            return cf.ToString();
        }
        public bool FromString(string sValue)
        {
            try
            {
                // A null or empty string leaves every field at its current value and still returns
                // true.
                if (!string.IsNullOrEmpty(sValue))
                {
                    CStringReader cf = new CStringReader(sValue);
                    eBillType = (EldeTro.eBill_Type_t)cf.Pop_Int();
                    bBillType_Set = cf.Pop_Bool();
                    eDownPaymentOnly = (eBoolean_t)cf.Pop_Int();
                    ePay100VatOnly = (eBoolean_t)cf.Pop_Int();
                    ePropMng_Inv_action = (ePropMng_Inv_action_t)cf.Pop_Int();
                    eServiceInvoiceBasedOn = (eBoolean_t)cf.Pop_Int();
                    iServiceInvoiceBasedOn = cf.Pop_Int();
                    eMonthlyPayOption = (eMonthlyPayOption_t)cf.Pop_Int();
                    SecondaryLoadingType = (eFrmInvoice_SecondaryLoadingType_t)cf.Pop_Int();
                    eThisRoomOnly = (eBoolean_t)cf.Pop_Int();
                    eTakeFutureReses = (eBoolean_t)cf.Pop_Int();
                }
                return true;
            }
            catch
            {
                // If any pop throws, the method returns false, but fields already assigned keep
                // their new values; the object is not rolled back.
                return false;
            }
        }
    }
}
