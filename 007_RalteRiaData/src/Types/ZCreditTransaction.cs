namespace RalteRia.Data.Types
{
    /// <summary>
    /// One transaction row from a search. Unlike the commit request, J, IsCustomerPresent and the
    /// type codes are typed as byte or bool, so they must be converted when copied across.
    /// </summary>
    public class ZCreditTransaction
    {
        public bool HasError { get; set; } // bool – True or False
        public int ReturnCode { get; set; } // int - For “Transactions” succeed result value 0. In case of error we use the list of error codes described on the developer center.
        public string ReturnMessage { get; set; } // string - In case of error we use the list of error codes described on the developer center.
        public bool IsTelAuthAbilty { get; set; } // bool – True if this transaction can allow for authorization by telephone
        /// <summary>
        /// Cancel, clearing and other later operations on this transaction refer to it by this
        /// value.
        /// </summary>
        public string ReferenceNumber { get; set; } // string – The code of the transaction in ZCredit system.Use this code to make operations on this transaction(Cancel, Clearing, etc).
        public string ClientReciept { get; set; } // HTML(client invoice)
        public string SellerReciept { get; set; } // HTML(store invoice)
        public string ApprovalNumber { get; set; } // string – The authorization code.Relevant only for transactions that went through authorization with credit card provider.
        public string CardBrandCode { get; set; } // string - Credit card brand code. For list of brands code please turn to the CardBrandCode table below.
        public string CardFinancerCode { get; set; } // string - Credit card financer code. For list of financers please turn to the CardFinancerCode table below.
        public string CardIssuerCode { get; set; } // string - Credit card issuer code. For list of issuers please turn to the CardIssuerCode table below.
        public string CardName { get; set; } // string - Credit card name.
        public string CardNumber { get; set; } // string - Credit card number, truncated.
        public string ExpDate_MMYY { get; set; } // string - Credit card expiration date.
        /// <summary>
        /// This is sensitive data; the CVV must never be stored alongside it.
        /// </summary>
        public string Token { get; set; } // string – Senstive information, used in following transactions so the customer does not have to introduce the credit card number.NOTE! Do not store KK4 (CVV number).
        public string VoucherNumber { get; set; } // string – Compete operation voucher identifier number.Mainly used to update accounting software.
        public string SaveDate { get; set; } // string (popup) - The date the transaction was authorized.
        public string TransactionSum { get; set; } // string - Total sum charged in the credit card.
        public string NumberOfPayments { get; set; } // string - The transaction credit type.Relevant only for credit transaction.
        public string FirstPaymentSum { get; set; } // string - For credit transactions. The initial payment sum.
        public string OtherPaymentsSum { get; set; } // string - For credit transactions. Each installment excluding initial payment sum amount.
        public byte J { get; set; }
        public string HolderID { get; set; } // string - Card’s holder ID.
        public bool IsCustomerPresent { get; set; }
        public string CustomerName { get; set; } // string - Customer’s full name.
        public string CustomerAddress { get; set; } // string - Customer’s address.
        public string CustomerEmail { get; set; } // string - Customer’s email.
        /// <summary>
        /// A value of 40 marks a cancellation and 00 a regular transaction.
        /// </summary>
        public string DealTypeCode { get; set; } // string - Transaction type code – cancellations have code of 40, when 00 is a regular transaction.
        public byte CreditTypeCode { get; set; } // byte – For transaction with payments 1 for regular and 5 for credit.
        public byte CurrencyTypeCode { get; set; } // byte – 1 for NIS.
        public string CustomerPhone { get; set; } // string - Customer’s phone.
        public string ExtraInfo { get; set; } // string - Save extra information. Optional
        public string ItemDescription { get; set; } // string - Transaction description.
        public string DepositID { get; set; } // string - Z system's deposit ID for this transaction.
        /// <summary>
        /// A value of 2 marks a cancellation.
        /// </summary>
        public byte StatusCode { get; set; } // byte – For cancellations – 2. To see the full complete list of transactions statuses, please turn to the TransactionStatus table.
    }
}
