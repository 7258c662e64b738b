/*
 * Flat record of one invoice line to load: the item, reference type and two reference ids, the
 * value, order, room, internal item key and a description that starts empty.
 */
namespace RalteRia.Data.Entity
{
    public class FrmInvoice_LineToLoad_PropertyOwner
    {
        public short iItemId;
        public short iRefType;
        public int iRefId;
        public int iRefId2;
        public decimal cValue;
        public int iOrderId;
        public short iRoomId;
        public int iItemInternalKey;
        public string sDesc = "";
    }
}
