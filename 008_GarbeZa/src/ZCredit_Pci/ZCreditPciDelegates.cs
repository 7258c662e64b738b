namespace GarbeZa.ZCredit_Pci
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void CommitFullTransactionCompletedEventHandler(object sender, CommitFullTransactionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void CommitFullTransactionWIntOtCompletedEventHandler(object sender, CommitFullTransactionWIntOtCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void CommitFullTransaction_EncryptedCompletedEventHandler(object sender, CommitFullTransaction_EncryptedCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void CommitFullTransaction_TKCompletedEventHandler(object sender, CommitFullTransaction_TKCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void CommitSimplePaymentsTransactionCompletedEventHandler(object sender, CommitSimplePaymentsTransactionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void CommitSimpleTransactionCompletedEventHandler(object sender, CommitSimpleTransactionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void EchoTestCompletedEventHandler(object sender, EchoTestCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetCustomReportDataCompletedEventHandler(object sender, GetCustomReportDataCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetReportDataCompletedEventHandler(object sender, GetReportDataCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetReportDataEncryptedCompletedEventHandler(object sender, GetReportDataEncryptedCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetTerminalSettingsCompletedEventHandler(object sender, GetTerminalSettingsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetTerminalSettingsEncryptedCompletedEventHandler(object sender, GetTerminalSettingsEncryptedCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void RegisterLoginTokenCompletedEventHandler(object sender, RegisterLoginTokenCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendEmailPostTransactionCompletedEventHandler(object sender, SendEmailPostTransactionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void ValidateCardCompletedEventHandler(object sender, ValidateCardCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void ValidateEncryptedTrackCompletedEventHandler(object sender, ValidateEncryptedTrackCompletedEventArgs e);
}
