namespace GarbeZa.ZCredit_Pci {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="clsZCreditWSSoap", Namespace="http://z-credit.com/")]
    public class clsZCreditWS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CommitFullTransactionOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitFullTransactionWIntOtOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitSimpleTransactionOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitSimplePaymentsTransactionOperationCompleted;
        
        private System.Threading.SendOrPostCallback ValidateCardOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendEmailPostTransactionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetReportDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetReportDataEncryptedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCustomReportDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTerminalSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback EchoTestOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitFullTransaction_TKOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitFullTransaction_EncryptedOperationCompleted;
        
        private System.Threading.SendOrPostCallback ValidateEncryptedTrackOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTerminalSettingsEncryptedOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterLoginTokenOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public clsZCreditWS() {
            this.Url = global::GarbeZa.Properties.Settings.Default.GarbeZa_CCredit_PCI_clsZCreditWS;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event CommitFullTransactionCompletedEventHandler CommitFullTransactionCompleted;
        
        public event CommitFullTransactionWIntOtCompletedEventHandler CommitFullTransactionWIntOtCompleted;
        
        public event CommitSimpleTransactionCompletedEventHandler CommitSimpleTransactionCompleted;
        
        public event CommitSimplePaymentsTransactionCompletedEventHandler CommitSimplePaymentsTransactionCompleted;
        
        public event ValidateCardCompletedEventHandler ValidateCardCompleted;
        
        public event SendEmailPostTransactionCompletedEventHandler SendEmailPostTransactionCompleted;
        
        public event GetReportDataCompletedEventHandler GetReportDataCompleted;
        
        public event GetReportDataEncryptedCompletedEventHandler GetReportDataEncryptedCompleted;
        
        public event GetCustomReportDataCompletedEventHandler GetCustomReportDataCompleted;
        
        public event GetTerminalSettingsCompletedEventHandler GetTerminalSettingsCompleted;
        
        public event EchoTestCompletedEventHandler EchoTestCompleted;
        
        public event CommitFullTransaction_TKCompletedEventHandler CommitFullTransaction_TKCompleted;
        
        public event CommitFullTransaction_EncryptedCompletedEventHandler CommitFullTransaction_EncryptedCompleted;
        
        public event ValidateEncryptedTrackCompletedEventHandler ValidateEncryptedTrackCompleted;
        
        public event GetTerminalSettingsEncryptedCompletedEventHandler GetTerminalSettingsEncryptedCompleted;
        
        public event RegisterLoginTokenCompletedEventHandler RegisterLoginTokenCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/CommitFullTransaction", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CommitFullTransaction(string TerminalNumber, string Password, string Track2, ref string CardNumber, ref string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, ref string AuthNum, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName, out string CardIssuerCode, out string CardFinancerCode, out string CardBrandCode, out int ReferenceNumber, out string VoucherNumber, out string ApprovalType) {
            object[] results = this.Invoke("CommitFullTransaction", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        AuthNum});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            AuthNum = ((string)(results[3]));
            Validation_Result_Code = ((int)(results[4]));
            Validation_Result_Message = ((string)(results[5]));
            CardName = ((string)(results[6]));
            CardIssuerCode = ((string)(results[7]));
            CardFinancerCode = ((string)(results[8]));
            CardBrandCode = ((string)(results[9]));
            ReferenceNumber = ((int)(results[10]));
            VoucherNumber = ((string)(results[11]));
            ApprovalType = ((string)(results[12]));
            return ((bool)(results[0]));
        }

        public void CommitFullTransactionAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string AuthNum) {
            this.CommitFullTransactionAsync(TerminalNumber, Password, Track2, CardNumber, ExpDate_MMYY, TransactionSum, NumOfPayments, FirstPaymentSum, OtherPaymentsSum, IsRefund, CurrencyType, CreditType, J, IsPointsTransaction, PointsSum, PhoneNumber, HolderID, CVV, IsCustomerPresent, ExtraData, CustomerName, CustomerAddress, CreditClubID, AuthNum, null);
        }
        
        public void CommitFullTransactionAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string AuthNum, object userState) {
            if ((this.CommitFullTransactionOperationCompleted == null)) {
                this.CommitFullTransactionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitFullTransactionOperationCompleted);
            }
            this.InvokeAsync("CommitFullTransaction", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        AuthNum}, this.CommitFullTransactionOperationCompleted, userState);
        }
        
        private void OnCommitFullTransactionOperationCompleted(object arg) {
            if ((this.CommitFullTransactionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitFullTransactionCompleted(this, new CommitFullTransactionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/CommitFullTransactionWIntOt", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CommitFullTransactionWIntOt(string TerminalNumber, string Password, string Track2, ref string CardNumber, ref string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, ref string AuthNum, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName, out string CardIssuerCode, out string CardFinancerCode, out string CardBrandCode, out int ReferenceNumber, out string VoucherNumber, out string ApprovalType, out string Int_Ot) {
            object[] results = this.Invoke("CommitFullTransactionWIntOt", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        AuthNum});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            AuthNum = ((string)(results[3]));
            Validation_Result_Code = ((int)(results[4]));
            Validation_Result_Message = ((string)(results[5]));
            CardName = ((string)(results[6]));
            CardIssuerCode = ((string)(results[7]));
            CardFinancerCode = ((string)(results[8]));
            CardBrandCode = ((string)(results[9]));
            ReferenceNumber = ((int)(results[10]));
            VoucherNumber = ((string)(results[11]));
            ApprovalType = ((string)(results[12]));
            Int_Ot = ((string)(results[13]));
            return ((bool)(results[0]));
        }
        
        public void CommitFullTransactionWIntOtAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string AuthNum) {
            this.CommitFullTransactionWIntOtAsync(TerminalNumber, Password, Track2, CardNumber, ExpDate_MMYY, TransactionSum, NumOfPayments, FirstPaymentSum, OtherPaymentsSum, IsRefund, CurrencyType, CreditType, J, IsPointsTransaction, PointsSum, PhoneNumber, HolderID, CVV, IsCustomerPresent, ExtraData, CustomerName, CustomerAddress, CreditClubID, AuthNum, null);
        }
        
        public void CommitFullTransactionWIntOtAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string AuthNum, object userState) {
            if ((this.CommitFullTransactionWIntOtOperationCompleted == null)) {
                this.CommitFullTransactionWIntOtOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitFullTransactionWIntOtOperationCompleted);
            }
            this.InvokeAsync("CommitFullTransactionWIntOt", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        AuthNum}, this.CommitFullTransactionWIntOtOperationCompleted, userState);
        }
        
        private void OnCommitFullTransactionWIntOtOperationCompleted(object arg) {
            if ((this.CommitFullTransactionWIntOtCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitFullTransactionWIntOtCompleted(this, new CommitFullTransactionWIntOtCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/CommitSimpleTransaction", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CommitSimpleTransaction(string TerminalNumber, string Password, string Track2, ref string CardNumber, ref string ExpDate_MMYY, float TransactionSum, string HolderID, string CVV, bool IsCustomerPresent, ref string AuthNum, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName, out string CardIssuerCode, out string CardFinancerCode, out string CardBrandCode, out int ReferenceNumber, out string VoucherNumber, out string ApprovalType) {
            object[] results = this.Invoke("CommitSimpleTransaction", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        AuthNum});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            AuthNum = ((string)(results[3]));
            Validation_Result_Code = ((int)(results[4]));
            Validation_Result_Message = ((string)(results[5]));
            CardName = ((string)(results[6]));
            CardIssuerCode = ((string)(results[7]));
            CardFinancerCode = ((string)(results[8]));
            CardBrandCode = ((string)(results[9]));
            ReferenceNumber = ((int)(results[10]));
            VoucherNumber = ((string)(results[11]));
            ApprovalType = ((string)(results[12]));
            return ((bool)(results[0]));
        }
        
        public void CommitSimpleTransactionAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, string HolderID, string CVV, bool IsCustomerPresent, string AuthNum) {
            this.CommitSimpleTransactionAsync(TerminalNumber, Password, Track2, CardNumber, ExpDate_MMYY, TransactionSum, HolderID, CVV, IsCustomerPresent, AuthNum, null);
        }
        
        public void CommitSimpleTransactionAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, string HolderID, string CVV, bool IsCustomerPresent, string AuthNum, object userState) {
            if ((this.CommitSimpleTransactionOperationCompleted == null)) {
                this.CommitSimpleTransactionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitSimpleTransactionOperationCompleted);
            }
            this.InvokeAsync("CommitSimpleTransaction", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        AuthNum}, this.CommitSimpleTransactionOperationCompleted, userState);
        }
        
        private void OnCommitSimpleTransactionOperationCompleted(object arg) {
            if ((this.CommitSimpleTransactionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitSimpleTransactionCompleted(this, new CommitSimpleTransactionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/CommitSimplePaymentsTransaction", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CommitSimplePaymentsTransaction(string TerminalNumber, string Password, string Track2, ref string CardNumber, ref string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, string HolderID, string CVV, bool IsCustomerPresent, ref string AuthNum, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName, out string CardIssuerCode, out string CardFinancerCode, out string CardBrandCode, out int ReferenceNumber, out string VoucherNumber, out string ApprovalType) {
            object[] results = this.Invoke("CommitSimplePaymentsTransaction", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        AuthNum});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            AuthNum = ((string)(results[3]));
            Validation_Result_Code = ((int)(results[4]));
            Validation_Result_Message = ((string)(results[5]));
            CardName = ((string)(results[6]));
            CardIssuerCode = ((string)(results[7]));
            CardFinancerCode = ((string)(results[8]));
            CardBrandCode = ((string)(results[9]));
            ReferenceNumber = ((int)(results[10]));
            VoucherNumber = ((string)(results[11]));
            ApprovalType = ((string)(results[12]));
            return ((bool)(results[0]));
        }
        
        public void CommitSimplePaymentsTransactionAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, string HolderID, string CVV, bool IsCustomerPresent, string AuthNum) {
            this.CommitSimplePaymentsTransactionAsync(TerminalNumber, Password, Track2, CardNumber, ExpDate_MMYY, TransactionSum, NumOfPayments, FirstPaymentSum, OtherPaymentsSum, HolderID, CVV, IsCustomerPresent, AuthNum, null);
        }
        
        public void CommitSimplePaymentsTransactionAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, string HolderID, string CVV, bool IsCustomerPresent, string AuthNum, object userState) {
            if ((this.CommitSimplePaymentsTransactionOperationCompleted == null)) {
                this.CommitSimplePaymentsTransactionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitSimplePaymentsTransactionOperationCompleted);
            }
            this.InvokeAsync("CommitSimplePaymentsTransaction", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        AuthNum}, this.CommitSimplePaymentsTransactionOperationCompleted, userState);
        }
        
        private void OnCommitSimplePaymentsTransactionOperationCompleted(object arg) {
            if ((this.CommitSimplePaymentsTransactionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitSimplePaymentsTransactionCompleted(this, new CommitSimplePaymentsTransactionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/ValidateCard", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ValidateCard(string TerminalNumber, string Password, string Track2, ref string CardNumber, ref string ExpDate_MMYY, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName) {
            object[] results = this.Invoke("ValidateCard", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            Validation_Result_Code = ((int)(results[3]));
            Validation_Result_Message = ((string)(results[4]));
            CardName = ((string)(results[5]));
            return ((bool)(results[0]));
        }
        
        public void ValidateCardAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY) {
            this.ValidateCardAsync(TerminalNumber, Password, Track2, CardNumber, ExpDate_MMYY, null);
        }
        
        public void ValidateCardAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, object userState) {
            if ((this.ValidateCardOperationCompleted == null)) {
                this.ValidateCardOperationCompleted = new System.Threading.SendOrPostCallback(this.OnValidateCardOperationCompleted);
            }
            this.InvokeAsync("ValidateCard", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY}, this.ValidateCardOperationCompleted, userState);
        }
        
        private void OnValidateCardOperationCompleted(object arg) {
            if ((this.ValidateCardCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ValidateCardCompleted(this, new ValidateCardCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/SendEmailPostTransaction", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendEmailPostTransaction(string LoginToken, string UUID, int ReferenceNumber, string MerchantEmail, string CustomerEmail, out int Validation_Result_Code, out string Validation_Result_Message) {
            object[] results = this.Invoke("SendEmailPostTransaction", new object[] {
                        LoginToken,
                        UUID,
                        ReferenceNumber,
                        MerchantEmail,
                        CustomerEmail});
            Validation_Result_Code = ((int)(results[1]));
            Validation_Result_Message = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        public void SendEmailPostTransactionAsync(string LoginToken, string UUID, int ReferenceNumber, string MerchantEmail, string CustomerEmail) {
            this.SendEmailPostTransactionAsync(LoginToken, UUID, ReferenceNumber, MerchantEmail, CustomerEmail, null);
        }
        
        public void SendEmailPostTransactionAsync(string LoginToken, string UUID, int ReferenceNumber, string MerchantEmail, string CustomerEmail, object userState) {
            if ((this.SendEmailPostTransactionOperationCompleted == null)) {
                this.SendEmailPostTransactionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendEmailPostTransactionOperationCompleted);
            }
            this.InvokeAsync("SendEmailPostTransaction", new object[] {
                        LoginToken,
                        UUID,
                        ReferenceNumber,
                        MerchantEmail,
                        CustomerEmail}, this.SendEmailPostTransactionOperationCompleted, userState);
        }
        
        private void OnSendEmailPostTransactionOperationCompleted(object arg) {
            if ((this.SendEmailPostTransactionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendEmailPostTransactionCompleted(this, new SendEmailPostTransactionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/GetReportData", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetReportData(int TransactionsSource, string TerminalNumber, string Password, string CardNumber_Last4Digits, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, string From_TransactionSum, string To_TransactionSum, string HolderID, string ShvaAuthNumber, string InternalReferenceNumber, string CardIssuerCode, string CardFinancerCode, string TransactionType, string NumberOfPayments, bool RefundsOnly, out int Validation_Result_Code, out string Validation_Result_Message, out string XmlDataResponse) {
            object[] results = this.Invoke("GetReportData", new object[] {
                        TransactionsSource,
                        TerminalNumber,
                        Password,
                        CardNumber_Last4Digits,
                        From_TransactionDate_DDmmYYHHMMSS,
                        To_TransactionDate_DDmmYYHHMMSS,
                        From_TransactionSum,
                        To_TransactionSum,
                        HolderID,
                        ShvaAuthNumber,
                        InternalReferenceNumber,
                        CardIssuerCode,
                        CardFinancerCode,
                        TransactionType,
                        NumberOfPayments,
                        RefundsOnly});
            Validation_Result_Code = ((int)(results[1]));
            Validation_Result_Message = ((string)(results[2]));
            XmlDataResponse = ((string)(results[3]));
            return ((bool)(results[0]));
        }
        
        public void GetReportDataAsync(int TransactionsSource, string TerminalNumber, string Password, string CardNumber_Last4Digits, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, string From_TransactionSum, string To_TransactionSum, string HolderID, string ShvaAuthNumber, string InternalReferenceNumber, string CardIssuerCode, string CardFinancerCode, string TransactionType, string NumberOfPayments, bool RefundsOnly) {
            this.GetReportDataAsync(TransactionsSource, TerminalNumber, Password, CardNumber_Last4Digits, From_TransactionDate_DDmmYYHHMMSS, To_TransactionDate_DDmmYYHHMMSS, From_TransactionSum, To_TransactionSum, HolderID, ShvaAuthNumber, InternalReferenceNumber, CardIssuerCode, CardFinancerCode, TransactionType, NumberOfPayments, RefundsOnly, null);
        }
        
        public void GetReportDataAsync(int TransactionsSource, string TerminalNumber, string Password, string CardNumber_Last4Digits, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, string From_TransactionSum, string To_TransactionSum, string HolderID, string ShvaAuthNumber, string InternalReferenceNumber, string CardIssuerCode, string CardFinancerCode, string TransactionType, string NumberOfPayments, bool RefundsOnly, object userState) {
            if ((this.GetReportDataOperationCompleted == null)) {
                this.GetReportDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetReportDataOperationCompleted);
            }
            this.InvokeAsync("GetReportData", new object[] {
                        TransactionsSource,
                        TerminalNumber,
                        Password,
                        CardNumber_Last4Digits,
                        From_TransactionDate_DDmmYYHHMMSS,
                        To_TransactionDate_DDmmYYHHMMSS,
                        From_TransactionSum,
                        To_TransactionSum,
                        HolderID,
                        ShvaAuthNumber,
                        InternalReferenceNumber,
                        CardIssuerCode,
                        CardFinancerCode,
                        TransactionType,
                        NumberOfPayments,
                        RefundsOnly}, this.GetReportDataOperationCompleted, userState);
        }
        
        private void OnGetReportDataOperationCompleted(object arg) {
            if ((this.GetReportDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetReportDataCompleted(this, new GetReportDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/GetReportDataEncrypted", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetReportDataEncrypted(int TransactionsSource, string LoginToken, string UUID, string CardNumber_Last4Digits, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, string From_TransactionSum, string To_TransactionSum, string HolderID, string ShvaAuthNumber, string InternalReferenceNumber, string CardIssuerCode, string CardFinancerCode, string TransactionType, string NumberOfPayments, bool RefundsOnly, out int Validation_Result_Code, out string Validation_Result_Message, out string XmlDataResponse) {
            object[] results = this.Invoke("GetReportDataEncrypted", new object[] {
                        TransactionsSource,
                        LoginToken,
                        UUID,
                        CardNumber_Last4Digits,
                        From_TransactionDate_DDmmYYHHMMSS,
                        To_TransactionDate_DDmmYYHHMMSS,
                        From_TransactionSum,
                        To_TransactionSum,
                        HolderID,
                        ShvaAuthNumber,
                        InternalReferenceNumber,
                        CardIssuerCode,
                        CardFinancerCode,
                        TransactionType,
                        NumberOfPayments,
                        RefundsOnly});
            Validation_Result_Code = ((int)(results[1]));
            Validation_Result_Message = ((string)(results[2]));
            XmlDataResponse = ((string)(results[3]));
            return ((bool)(results[0]));
        }
        
        public void GetReportDataEncryptedAsync(int TransactionsSource, string LoginToken, string UUID, string CardNumber_Last4Digits, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, string From_TransactionSum, string To_TransactionSum, string HolderID, string ShvaAuthNumber, string InternalReferenceNumber, string CardIssuerCode, string CardFinancerCode, string TransactionType, string NumberOfPayments, bool RefundsOnly) {
            this.GetReportDataEncryptedAsync(TransactionsSource, LoginToken, UUID, CardNumber_Last4Digits, From_TransactionDate_DDmmYYHHMMSS, To_TransactionDate_DDmmYYHHMMSS, From_TransactionSum, To_TransactionSum, HolderID, ShvaAuthNumber, InternalReferenceNumber, CardIssuerCode, CardFinancerCode, TransactionType, NumberOfPayments, RefundsOnly, null);
        }
        
        public void GetReportDataEncryptedAsync(int TransactionsSource, string LoginToken, string UUID, string CardNumber_Last4Digits, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, string From_TransactionSum, string To_TransactionSum, string HolderID, string ShvaAuthNumber, string InternalReferenceNumber, string CardIssuerCode, string CardFinancerCode, string TransactionType, string NumberOfPayments, bool RefundsOnly, object userState) {
            if ((this.GetReportDataEncryptedOperationCompleted == null)) {
                this.GetReportDataEncryptedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetReportDataEncryptedOperationCompleted);
            }
            this.InvokeAsync("GetReportDataEncrypted", new object[] {
                        TransactionsSource,
                        LoginToken,
                        UUID,
                        CardNumber_Last4Digits,
                        From_TransactionDate_DDmmYYHHMMSS,
                        To_TransactionDate_DDmmYYHHMMSS,
                        From_TransactionSum,
                        To_TransactionSum,
                        HolderID,
                        ShvaAuthNumber,
                        InternalReferenceNumber,
                        CardIssuerCode,
                        CardFinancerCode,
                        TransactionType,
                        NumberOfPayments,
                        RefundsOnly}, this.GetReportDataEncryptedOperationCompleted, userState);
        }
        
        private void OnGetReportDataEncryptedOperationCompleted(object arg) {
            if ((this.GetReportDataEncryptedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetReportDataEncryptedCompleted(this, new GetReportDataEncryptedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/GetCustomReportData", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetCustomReportData(int ReportNumber, string TerminalNumber, string Password, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, out int Validation_Result_Code, out string Validation_Result_Message, out string XmlDataResponse) {
            object[] results = this.Invoke("GetCustomReportData", new object[] {
                        ReportNumber,
                        TerminalNumber,
                        Password,
                        From_TransactionDate_DDmmYYHHMMSS,
                        To_TransactionDate_DDmmYYHHMMSS});
            Validation_Result_Code = ((int)(results[1]));
            Validation_Result_Message = ((string)(results[2]));
            XmlDataResponse = ((string)(results[3]));
            return ((bool)(results[0]));
        }
        
        public void GetCustomReportDataAsync(int ReportNumber, string TerminalNumber, string Password, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS) {
            this.GetCustomReportDataAsync(ReportNumber, TerminalNumber, Password, From_TransactionDate_DDmmYYHHMMSS, To_TransactionDate_DDmmYYHHMMSS, null);
        }
        
        public void GetCustomReportDataAsync(int ReportNumber, string TerminalNumber, string Password, string From_TransactionDate_DDmmYYHHMMSS, string To_TransactionDate_DDmmYYHHMMSS, object userState) {
            if ((this.GetCustomReportDataOperationCompleted == null)) {
                this.GetCustomReportDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCustomReportDataOperationCompleted);
            }
            this.InvokeAsync("GetCustomReportData", new object[] {
                        ReportNumber,
                        TerminalNumber,
                        Password,
                        From_TransactionDate_DDmmYYHHMMSS,
                        To_TransactionDate_DDmmYYHHMMSS}, this.GetCustomReportDataOperationCompleted, userState);
        }
        
        private void OnGetCustomReportDataOperationCompleted(object arg) {
            if ((this.GetCustomReportDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCustomReportDataCompleted(this, new GetCustomReportDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/GetTerminalSettings", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetTerminalSettings(string TerminalNumber, string Password, out string TerminalName, out string TerminalVersion, out string TerminalBusinessNumbers, out int Validation_Result_Code, out string Validation_Result_Message) {
            object[] results = this.Invoke("GetTerminalSettings", new object[] {
                        TerminalNumber,
                        Password});
            TerminalName = ((string)(results[1]));
            TerminalVersion = ((string)(results[2]));
            TerminalBusinessNumbers = ((string)(results[3]));
            Validation_Result_Code = ((int)(results[4]));
            Validation_Result_Message = ((string)(results[5]));
            return ((bool)(results[0]));
        }
        
        public void GetTerminalSettingsAsync(string TerminalNumber, string Password) {
            this.GetTerminalSettingsAsync(TerminalNumber, Password, null);
        }
        
        public void GetTerminalSettingsAsync(string TerminalNumber, string Password, object userState) {
            if ((this.GetTerminalSettingsOperationCompleted == null)) {
                this.GetTerminalSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTerminalSettingsOperationCompleted);
            }
            this.InvokeAsync("GetTerminalSettings", new object[] {
                        TerminalNumber,
                        Password}, this.GetTerminalSettingsOperationCompleted, userState);
        }
        
        private void OnGetTerminalSettingsOperationCompleted(object arg) {
            if ((this.GetTerminalSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTerminalSettingsCompleted(this, new GetTerminalSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/EchoTest", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool EchoTest(string TerminalNumber, string Password, out int Validation_Result_Code, out string Validation_Result_Message) {
            object[] results = this.Invoke("EchoTest", new object[] {
                        TerminalNumber,
                        Password});
            Validation_Result_Code = ((int)(results[1]));
            Validation_Result_Message = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        public void EchoTestAsync(string TerminalNumber, string Password) {
            this.EchoTestAsync(TerminalNumber, Password, null);
        }
        
        public void EchoTestAsync(string TerminalNumber, string Password, object userState) {
            if ((this.EchoTestOperationCompleted == null)) {
                this.EchoTestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEchoTestOperationCompleted);
            }
            this.InvokeAsync("EchoTest", new object[] {
                        TerminalNumber,
                        Password}, this.EchoTestOperationCompleted, userState);
        }
        
        private void OnEchoTestOperationCompleted(object arg) {
            if ((this.EchoTestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EchoTestCompleted(this, new EchoTestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/CommitFullTransaction_TK", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CommitFullTransaction_TK(string TerminalNumber, string Password, string Track2, ref string CardNumber, ref string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, ref string AuthNum, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName, out string CardIssuerCode, out string CardFinancerCode, out string CardBrandCode, out int ReferenceNumber, out string VoucherNumber, out string ApprovalType, out string Token) {
            object[] results = this.Invoke("CommitFullTransaction_TK", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        AuthNum});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            AuthNum = ((string)(results[3]));
            Validation_Result_Code = ((int)(results[4]));
            Validation_Result_Message = ((string)(results[5]));
            CardName = ((string)(results[6]));
            CardIssuerCode = ((string)(results[7]));
            CardFinancerCode = ((string)(results[8]));
            CardBrandCode = ((string)(results[9]));
            ReferenceNumber = ((int)(results[10]));
            VoucherNumber = ((string)(results[11]));
            ApprovalType = ((string)(results[12]));
            Token = ((string)(results[13]));
            return ((bool)(results[0]));
        }
        
        public void CommitFullTransaction_TKAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string AuthNum) {
            this.CommitFullTransaction_TKAsync(TerminalNumber, Password, Track2, CardNumber, ExpDate_MMYY, TransactionSum, NumOfPayments, FirstPaymentSum, OtherPaymentsSum, IsRefund, CurrencyType, CreditType, J, IsPointsTransaction, PointsSum, PhoneNumber, HolderID, CVV, IsCustomerPresent, ExtraData, CustomerName, CustomerAddress, CreditClubID, AuthNum, null);
        }
        
        public void CommitFullTransaction_TKAsync(string TerminalNumber, string Password, string Track2, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string AuthNum, object userState) {
            if ((this.CommitFullTransaction_TKOperationCompleted == null)) {
                this.CommitFullTransaction_TKOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitFullTransaction_TKOperationCompleted);
            }
            this.InvokeAsync("CommitFullTransaction_TK", new object[] {
                        TerminalNumber,
                        Password,
                        Track2,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        AuthNum}, this.CommitFullTransaction_TKOperationCompleted, userState);
        }
        
        private void OnCommitFullTransaction_TKOperationCompleted(object arg) {
            if ((this.CommitFullTransaction_TKCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitFullTransaction_TKCompleted(this, new CommitFullTransaction_TKCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/CommitFullTransaction_Encrypted", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CommitFullTransaction_Encrypted(string LoginToken, string UUID, string EncryptedTracks, string KSN, string FormatID, int Track1Length, int Track2Length, int Track3Length, string RandomNumber, ref string CardNumber, ref string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, ref string SignatureData, string LocationData, string ImageData, ref string AuthNum, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName, out string CardIssuerCode, out string CardFinancerCode, out string CardBrandCode, out int ReferenceNumber, out string VoucherNumber, out string ApprovalType, out string Token) {
            object[] results = this.Invoke("CommitFullTransaction_Encrypted", new object[] {
                        LoginToken,
                        UUID,
                        EncryptedTracks,
                        KSN,
                        FormatID,
                        Track1Length,
                        Track2Length,
                        Track3Length,
                        RandomNumber,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        SignatureData,
                        LocationData,
                        ImageData,
                        AuthNum});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            SignatureData = ((string)(results[3]));
            AuthNum = ((string)(results[4]));
            Validation_Result_Code = ((int)(results[5]));
            Validation_Result_Message = ((string)(results[6]));
            CardName = ((string)(results[7]));
            CardIssuerCode = ((string)(results[8]));
            CardFinancerCode = ((string)(results[9]));
            CardBrandCode = ((string)(results[10]));
            ReferenceNumber = ((int)(results[11]));
            VoucherNumber = ((string)(results[12]));
            ApprovalType = ((string)(results[13]));
            Token = ((string)(results[14]));
            return ((bool)(results[0]));
        }
        
        public void CommitFullTransaction_EncryptedAsync(string LoginToken, string UUID, string EncryptedTracks, string KSN, string FormatID, int Track1Length, int Track2Length, int Track3Length, string RandomNumber, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string SignatureData, string LocationData, string ImageData, string AuthNum) {
            this.CommitFullTransaction_EncryptedAsync(LoginToken, UUID, EncryptedTracks, KSN, FormatID, Track1Length, Track2Length, Track3Length, RandomNumber, CardNumber, ExpDate_MMYY, TransactionSum, NumOfPayments, FirstPaymentSum, OtherPaymentsSum, IsRefund, CurrencyType, CreditType, J, IsPointsTransaction, PointsSum, PhoneNumber, HolderID, CVV, IsCustomerPresent, ExtraData, CustomerName, CustomerAddress, CreditClubID, SignatureData, LocationData, ImageData, AuthNum, null);
        }
        
        public void CommitFullTransaction_EncryptedAsync(string LoginToken, string UUID, string EncryptedTracks, string KSN, string FormatID, int Track1Length, int Track2Length, int Track3Length, string RandomNumber, string CardNumber, string ExpDate_MMYY, float TransactionSum, int NumOfPayments, float FirstPaymentSum, float OtherPaymentsSum, bool IsRefund, int CurrencyType, int CreditType, int J, bool IsPointsTransaction, float PointsSum, string PhoneNumber, string HolderID, string CVV, bool IsCustomerPresent, string ExtraData, string CustomerName, string CustomerAddress, string CreditClubID, string SignatureData, string LocationData, string ImageData, string AuthNum, object userState) {
            if ((this.CommitFullTransaction_EncryptedOperationCompleted == null)) {
                this.CommitFullTransaction_EncryptedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitFullTransaction_EncryptedOperationCompleted);
            }
            this.InvokeAsync("CommitFullTransaction_Encrypted", new object[] {
                        LoginToken,
                        UUID,
                        EncryptedTracks,
                        KSN,
                        FormatID,
                        Track1Length,
                        Track2Length,
                        Track3Length,
                        RandomNumber,
                        CardNumber,
                        ExpDate_MMYY,
                        TransactionSum,
                        NumOfPayments,
                        FirstPaymentSum,
                        OtherPaymentsSum,
                        IsRefund,
                        CurrencyType,
                        CreditType,
                        J,
                        IsPointsTransaction,
                        PointsSum,
                        PhoneNumber,
                        HolderID,
                        CVV,
                        IsCustomerPresent,
                        ExtraData,
                        CustomerName,
                        CustomerAddress,
                        CreditClubID,
                        SignatureData,
                        LocationData,
                        ImageData,
                        AuthNum}, this.CommitFullTransaction_EncryptedOperationCompleted, userState);
        }
        
        private void OnCommitFullTransaction_EncryptedOperationCompleted(object arg) {
            if ((this.CommitFullTransaction_EncryptedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitFullTransaction_EncryptedCompleted(this, new CommitFullTransaction_EncryptedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/ValidateEncryptedTrack", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ValidateEncryptedTrack(string LoginToken, string UUID, string EncryptedTracks, string KSN, string FormatID, int Track1Length, int Track2Length, int Track3Length, string RandomNumber, ref string CardNumber, ref string ExpDate_MMYY, out int Validation_Result_Code, out string Validation_Result_Message, out string CardName) {
            object[] results = this.Invoke("ValidateEncryptedTrack", new object[] {
                        LoginToken,
                        UUID,
                        EncryptedTracks,
                        KSN,
                        FormatID,
                        Track1Length,
                        Track2Length,
                        Track3Length,
                        RandomNumber,
                        CardNumber,
                        ExpDate_MMYY});
            CardNumber = ((string)(results[1]));
            ExpDate_MMYY = ((string)(results[2]));
            Validation_Result_Code = ((int)(results[3]));
            Validation_Result_Message = ((string)(results[4]));
            CardName = ((string)(results[5]));
            return ((bool)(results[0]));
        }
        
        public void ValidateEncryptedTrackAsync(string LoginToken, string UUID, string EncryptedTracks, string KSN, string FormatID, int Track1Length, int Track2Length, int Track3Length, string RandomNumber, string CardNumber, string ExpDate_MMYY) {
            this.ValidateEncryptedTrackAsync(LoginToken, UUID, EncryptedTracks, KSN, FormatID, Track1Length, Track2Length, Track3Length, RandomNumber, CardNumber, ExpDate_MMYY, null);
        }
        
        public void ValidateEncryptedTrackAsync(string LoginToken, string UUID, string EncryptedTracks, string KSN, string FormatID, int Track1Length, int Track2Length, int Track3Length, string RandomNumber, string CardNumber, string ExpDate_MMYY, object userState) {
            if ((this.ValidateEncryptedTrackOperationCompleted == null)) {
                this.ValidateEncryptedTrackOperationCompleted = new System.Threading.SendOrPostCallback(this.OnValidateEncryptedTrackOperationCompleted);
            }
            this.InvokeAsync("ValidateEncryptedTrack", new object[] {
                        LoginToken,
                        UUID,
                        EncryptedTracks,
                        KSN,
                        FormatID,
                        Track1Length,
                        Track2Length,
                        Track3Length,
                        RandomNumber,
                        CardNumber,
                        ExpDate_MMYY}, this.ValidateEncryptedTrackOperationCompleted, userState);
        }
        
        private void OnValidateEncryptedTrackOperationCompleted(object arg) {
            if ((this.ValidateEncryptedTrackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ValidateEncryptedTrackCompleted(this, new ValidateEncryptedTrackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/GetTerminalSettingsEncrypted", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetTerminalSettingsEncrypted(string LoginToken, string UUID, out string TerminalNumber, out string TerminalName, out string TerminalVersion, out string TerminalBusinessNumbers, out int InvoiceType, out System.DateTime InvoiceStartDate, out int Validation_Result_Code, out string Validation_Result_Message) {
            object[] results = this.Invoke("GetTerminalSettingsEncrypted", new object[] {
                        LoginToken,
                        UUID});
            TerminalNumber = ((string)(results[1]));
            TerminalName = ((string)(results[2]));
            TerminalVersion = ((string)(results[3]));
            TerminalBusinessNumbers = ((string)(results[4]));
            InvoiceType = ((int)(results[5]));
            InvoiceStartDate = ((System.DateTime)(results[6]));
            Validation_Result_Code = ((int)(results[7]));
            Validation_Result_Message = ((string)(results[8]));
            return ((bool)(results[0]));
        }
        
        public void GetTerminalSettingsEncryptedAsync(string LoginToken, string UUID) {
            this.GetTerminalSettingsEncryptedAsync(LoginToken, UUID, null);
        }
        
        public void GetTerminalSettingsEncryptedAsync(string LoginToken, string UUID, object userState) {
            if ((this.GetTerminalSettingsEncryptedOperationCompleted == null)) {
                this.GetTerminalSettingsEncryptedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTerminalSettingsEncryptedOperationCompleted);
            }
            this.InvokeAsync("GetTerminalSettingsEncrypted", new object[] {
                        LoginToken,
                        UUID}, this.GetTerminalSettingsEncryptedOperationCompleted, userState);
        }
        
        private void OnGetTerminalSettingsEncryptedOperationCompleted(object arg) {
            if ((this.GetTerminalSettingsEncryptedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTerminalSettingsEncryptedCompleted(this, new GetTerminalSettingsEncryptedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://z-credit.com/RegisterLoginToken", RequestNamespace="http://z-credit.com/", ResponseNamespace="http://z-credit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RegisterLoginToken(string TerminalNumber, string Password, string UUID, out string LoginToken, out string TerminalName, out System.DateTime InvoiceStartDate, out int Validation_Result_Code, out string Validation_Result_Message) {
            object[] results = this.Invoke("RegisterLoginToken", new object[] {
                        TerminalNumber,
                        Password,
                        UUID});
            LoginToken = ((string)(results[1]));
            TerminalName = ((string)(results[2]));
            InvoiceStartDate = ((System.DateTime)(results[3]));
            Validation_Result_Code = ((int)(results[4]));
            Validation_Result_Message = ((string)(results[5]));
            return ((bool)(results[0]));
        }
        
        public void RegisterLoginTokenAsync(string TerminalNumber, string Password, string UUID) {
            this.RegisterLoginTokenAsync(TerminalNumber, Password, UUID, null);
        }
        
        public void RegisterLoginTokenAsync(string TerminalNumber, string Password, string UUID, object userState) {
            if ((this.RegisterLoginTokenOperationCompleted == null)) {
                this.RegisterLoginTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterLoginTokenOperationCompleted);
            }
            this.InvokeAsync("RegisterLoginToken", new object[] {
                        TerminalNumber,
                        Password,
                        UUID}, this.RegisterLoginTokenOperationCompleted, userState);
        }
        
        private void OnRegisterLoginTokenOperationCompleted(object arg) {
            if ((this.RegisterLoginTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterLoginTokenCompleted(this, new RegisterLoginTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
