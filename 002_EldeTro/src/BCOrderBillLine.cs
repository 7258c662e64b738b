/*
 * Plain data holder for one bill line on an order and room, recording who pays, the amount, the
 * line status and the change level.
 */
namespace EldeTro
{
    public class BCOrderBillLine
    {
        public short iItemId;
        public int iLineId;
        public int iOrderId;
        public short iRoomId;
        public short iBillId;
        public short iWhoPays;
        public decimal cAmount;
        public short iLineStatus;
        public short iChangeLevel;
    }
}
