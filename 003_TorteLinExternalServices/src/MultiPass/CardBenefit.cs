/*
 * Wraps a MultiPass benefit consumption for one card. Consume copies the organization credentials,
 * card, point of sale and purchased items into an AddTransaction of type "T", posts it, and keeps
 * the request's Ok flag so callers can check success after reading the returned result.
 */
using System;

namespace TorteLin.External.Services.MultiPass
{
    public class CardBenefit
    {
        /// <summary>
        /// False until Consume has run; afterwards it holds the outcome of the latest call only.
        /// </summary>
        private Boolean _Ok;
        public int OrganizationID { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }
        public String CardCode { get; set; }
        public int PosId { get; set; }
        public decimal TotalAmount { get; set; }

        public CatItems Items { get; set; }

        public AddTransactionResult Consume()
        {
            // TotalAmount is sent in hundredths and truncated by the int cast, so 12.345 becomes
            // 1234. TranValue and TranSum carry the same figure, and PosDateTime is local time
            // without a zone.
            var Consume = new AddTransaction()
            {
                OrganizationID = this.OrganizationID,
                OrganizationUserName = this.UserName,
                OrganizationPassword = this.Password,
                CardCode = this.CardCode,
                PosId = this.PosId,
                PinNumber = 0,
                TranType = "T",
                TranValue = (int)(this.TotalAmount * 100),
                TranSum = (int)(this.TotalAmount * 100),
                CatItems = this.Items,
                PosDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
            };
            var Result = Consume.Post();
            _Ok = Consume.Ok;
            return Result;
        }

        public Boolean Ok
        {
            get { return _Ok; }
        }
    }
}
