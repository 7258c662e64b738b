namespace RalteRia.Data.Entity
{
    /// <summary>
    /// A cleared card payment: the card, the payment split and the clearer's answer
    /// (Validation, Token, Terminal).
    /// </summary>
    public class CreditTrans
    {
        public int Action { get; set; }
        public string CardName { get; set; }
        public int CardCompany { get; set; }
        public string CardNumber { get; set; }
        public string Expiry { get; set; }
        public string Owner { get; set; }
        public string Cvv { get; set; }
        public int PaymentType { get; set; }
        public int Payments { get; set; }
        public decimal FirstPayment { get; set; }
        public decimal OtherPayment { get; set; }
        public string Token { get; set; }
        public string TokenCardNumber { get; set; }
        public bool EzToken { get; set; }
        public string Validation { get; set; }
        public string Terminal { get; set; }
        public bool ClearByEmv { get; set; }
    }
}
