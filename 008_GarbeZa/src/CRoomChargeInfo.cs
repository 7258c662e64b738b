/*
 * Plain holder of item, line type, order, reservation line and client values plus two flags; Clear
 * resets all of them except iLineType, which keeps its value.
 */
using System;

namespace GarbeZa {
    public class CRoomChargeInfo {
        public short iItemId = 0;
        public short iLineType = 0;
        public int iOrderId = 0;
        public int iReservationsLineId = 0;
        public int iClientId = 0;
        public bool bOrderPriceWithNoVat = false;
        public bool bByTag = false;
        public String sClientName = "";

        public void Clear() {
            iItemId = 0;
            iOrderId = iReservationsLineId = iClientId = 0;
            sClientName = "";
            bOrderPriceWithNoVat = false;
            bByTag = false;
        }

    }
}
