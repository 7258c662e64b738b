/*
 * Asks MultiPass for a card's budget: Get copies the credentials, point of sale and card into a
 * GetBudget request, posts it, and stores that request's Ok flag for the caller to read.
 */
using System;

namespace TorteLin.External.Services.MultiPass
{
    public class CardBudget
    {
        private Boolean _Ok;
        public int OrganizationID { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }
        public String CardCode { get; set; }
        public int PosId { get; set; }

        public GetBudgetResult Get()
        {
            var GetBudget = new GetBudget()
            {
                OrganizationID = this.OrganizationID,
                OrganizationUserName = this.UserName,
                OrganizationPassword = this.Password,
                PosId = this.PosId,
                CardCode = this.CardCode,
                PinNumber = 0
            };
            var Result = GetBudget.Post();
            // Ok stays false until Get has run and then reflects only the most recent call.
            _Ok = GetBudget.Ok;
            return Result;
        }

        public Boolean Ok
        {
            get { return _Ok; }
        }
    }
}
