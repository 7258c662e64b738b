/*
 * Identifies an order line by item id, order id and line type, and supplies value equality and a
 * hash so instances can serve as dictionary or set keys. The three-argument constructor sets all
 * parts; the others leave the line type at its enum default.
 */
namespace EldeTro{
    public class COrderKey{
        private short _iItemId;
        private int _iOrderId;
        private eOrderLineType_t _eOrderLineType;
        public COrderKey(){
        }

        public COrderKey(short a_iItemId, int a_iOrderId){
            _iItemId = a_iItemId;
            _iOrderId = a_iOrderId;
        }

        public COrderKey(short a_iItemId, int a_iOrderId, eOrderLineType_t a_eOrderLineType){
            _iItemId = a_iItemId;
            _iOrderId = a_iOrderId;
            _eOrderLineType = a_eOrderLineType;
        }

        public short iItemId{
            get{
                return _iItemId;
            }
            set{
                _iItemId = value;
            }
        }

        public int iOrderId{
            get{
                return _iOrderId;
            }
            set{
                _iOrderId = value;
            }
        }

        public eOrderLineType_t eOrderLineType{
            get{
                return _eOrderLineType;
            }
            set{
                _eOrderLineType = value;
            }
        }

        /// <summary>
        /// Joins the three parts with "~", e.g. item 5, order 1200, line type 2 gives "5~1200~2".
        /// </summary>
        public string sKey{
            get{
                return _iItemId.ToString() + "~" + _iOrderId.ToString() + "~" + ((int)eOrderLineType).ToString();
            }
        }

        /// <summary>
        /// Expects another COrderKey: the cast throws for other types, and a null argument fails on
        /// the first field read.
        /// </summary>
        public override bool Equals(object Obj){
            COrderKey Obj2 = (COrderKey)Obj;
            if (Obj2.iItemId != iItemId){
                return false;
            }
            if (Obj2.iOrderId != iOrderId){
                return false;
            }
            if (Obj2.eOrderLineType != eOrderLineType){
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mixes the fields, e.g. item 5, order 1200, type 2 gives (713 + 5) * 31 + 1200 + 2 =
        /// 23460; keys equal under Equals always hash equally.
        /// </summary>
        public override int GetHashCode(){
            return ((23 * 31) + iItemId) * 31 + iOrderId + (int)eOrderLineType;
        }
    }
}
