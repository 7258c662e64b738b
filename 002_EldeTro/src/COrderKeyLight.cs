// Summarize : Used only for static indication and obviously not in real time such as MeIn_Web - so ItemId is not needed
namespace EldeTro{
    /// <summary>
    /// Order key without the item id: equality, hashing and sKey use only the order id and line
    /// type.
    /// </summary>
    public class COrderKeyLight{
        private int _iOrderId;
        private eOrderLineType_t _eOrderLineType;
        public COrderKeyLight(){
        }

        public COrderKeyLight(int a_iOrderId){
            _iOrderId = a_iOrderId;
        }

        public COrderKeyLight(int a_iOrderId, eOrderLineType_t a_eOrderLineType){
            _iOrderId = a_iOrderId;
            _eOrderLineType = a_eOrderLineType;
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
        /// Builds "orderId~lineType", e.g. order 1200 with line type 2 gives "1200~2".
        /// </summary>
        public string sKey{
            get{
                return _iOrderId.ToString() + "~" + ((int)eOrderLineType).ToString();
            }
        }

        /// <summary>
        /// Requires a COrderKeyLight argument; the cast throws for any other type.
        /// </summary>
        public override bool Equals(object Obj){
            COrderKeyLight Obj2 = (COrderKeyLight)Obj;
            if (Obj2.iOrderId != iOrderId){
                return false;
            }
            if (Obj2.eOrderLineType != eOrderLineType){
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a constant offset to the plain sum, e.g. order 1200 and type 2 hash to 713 + 1200 +
        /// 2 = 1915, the same as order 1201 with type 1.
        /// </summary>
        public override int GetHashCode() {
            return (23 * 31) + iOrderId + (int)eOrderLineType;
        }

    }
}
