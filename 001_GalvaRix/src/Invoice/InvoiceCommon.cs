/*
 * Builds a barcode value as four tilde-separated numeric fields and parses it back, and defines a
 * card subclass that carries a fixed tender id. CBarcode.ToString writes the item id, the numeric
 * item type, the internal key and the room id, and FromString reads them back in the same order.
 */
using System;
using EldeTro;

namespace GalvaRix.Invoice
{
    public class CBarcode
    {
        public short iItemId;
        public eInternalItemType_t eInternalItemType;
        public int iItemInternalKey;
        public short iRoomId;

        public CBarcode()
        {

        }

        public CBarcode(short iItemId, eInternalItemType_t eInternalItemType, int iItemInternalKey, short iRoomId)
        {
            this.iItemId = iItemId;
            this.eInternalItemType = eInternalItemType;
            this.iItemInternalKey = iItemInternalKey;
            this.iRoomId = iRoomId;
        }

        public CBarcode(short iItemId, eInternalItemType_t eInternalItemType, int iItemInternalKey)
        {
            this.iItemId = iItemId;
            this.eInternalItemType = eInternalItemType;
            this.iItemInternalKey = iItemInternalKey;
            this.iRoomId = 0;
        }

        public override string ToString()
        {
            // The room id is written only for SubItem entries and every other type emits 0. For
            // example, item 5 with key 100 and room 3 gives "5~type~100~3" for SubItem but
            // "5~type~100~0" otherwise.
            return String.Format("{0}~{1}~{2}~{3}", iItemId, (int)eInternalItemType, iItemInternalKey,
                (eInternalItemType == eInternalItemType_t.SubItem ? iRoomId : (short)0));
        }

        public void FromString(string sValue)
        {
            // Needs at least four fields: fewer throws IndexOutOfRangeException, non-numeric text
            // throws FormatException, and extra fields are ignored.
            string[] Values = sValue.Split(Convert.ToChar("~"));
            int i = 0;
                iItemId = Convert.ToInt16(Values[i++]);
                eInternalItemType = (eInternalItemType_t)Convert.ToInt32(Values[i++]);
                iItemInternalKey = Convert.ToInt32(Values[i++]);
                iRoomId = Convert.ToInt16(Values[i++]);
        }
    }

    public class TenderCard : CCard
    {
        /// <summary>
        /// Set only in the constructor and read through TenderId.
        /// </summary>
        readonly short _TenderId;

        public TenderCard(short TenderId) : base()
        {
            _TenderId = TenderId;
        }

        public short TenderId
        {
            get { return _TenderId; }
        }
    }

}
