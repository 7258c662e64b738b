/*
 * Cancels a card transaction by building a DeleteTransaction and posting it. Only the Transaction
 * number comes from this object; the organization id, user name, password and POS id are fixed in
 * the call.
 */
namespace TorteLin.External.Services.MultiPass
{
    public class CardTransaction
    {
        private bool _Ok;

        public int OrganizationID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int PosId { get; set; }
        public int Transaction { get; set; }

        public DeleteTransactionResult Cancel()
        {
            var del = new DeleteTransaction
            {
                OrganizationID = 44,
                OrganizationUserName = "<multipass-user>",
                OrganizationPassword = "<multipass-password>",
                PosId = 11281,
                TransactionId = Transaction
            };

            var result = del.Post();
            // Ok mirrors the delete call's flag. It is false before Cancel has run.
            _Ok = del.Ok;

            return result;
        }

        public bool Ok
        {
            get
            {
                return _Ok;
            }
        }
    }
}
