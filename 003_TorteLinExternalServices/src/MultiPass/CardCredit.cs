/*
 * Builds and posts a MultiPass AddTransaction of type "S" for one card. Unlike the benefit flow,
 * it sends the full purchase total and the charged amount separately, and an empty item list. The
 * request's Ok flag is copied so the caller can check it after Debit returns.
 */
using System;

namespace TorteLin.External.Services.MultiPass
{
    public class CardCredit
    {
        private Boolean _Ok;
        public int OrganizationID { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }
        public int PosId { get; set; }
        public String CardCode { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal DebitAmount { get; set; }

        /// <summary>
        /// Both amounts are multiplied by 100 and truncated. For TotalAmount 150.00 and DebitAmount
        /// 99.999, TranSum is 15000 and TranValue is 9999.
        /// </summary>
        public AddTransactionResult Debit()
        {
            var Debit = new AddTransaction()
            {
                OrganizationID = this.OrganizationID,
                OrganizationUserName = this.UserName,
                OrganizationPassword = this.Password,
                CardCode = this.CardCode,
                PosId = this.PosId,
                PinNumber = 0,
                TranType = "S",
                TranSum = (int)(this.TotalAmount * 100),
                TranValue = (int)(this.DebitAmount * 100),
                CatItems = new CatItems(),
                PosDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
            };
            var Result = Debit.Post();
            // Ok reflects only the latest Debit; before any call it is false.
            _Ok = Debit.Ok;
            return Result;
        }

        public Boolean Ok
        {
            get { return _Ok; }
        }
    }
}
