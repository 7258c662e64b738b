namespace GarbeZa.ZCredit_Pci
{
    // The completed-event arguments of the clsZCreditWS proxy's asynchronous calls (the form wsdl.exe writes): the call's results in order.
    public class CommitFullTransactionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// By the proxy's convention, results[0] is the call's return value, followed by its out
        /// parameters in order.
        /// </summary>
        private readonly object[] results;
        /// <summary>
        /// Only the proxy in this assembly creates these; it passes the call's error or cancel
        /// state to the base.
        /// </summary>
        internal CommitFullTransactionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Results throws when the call failed (a TargetInvocationException wrapping Error) or was
        /// cancelled (InvalidOperationException). Check Error and Cancelled before reading it.
        /// </summary>
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    /// <summary>
    /// Same contract as above, for the call with the same name: read Error and Cancelled first,
    /// then Results[0].
    /// </summary>
    public class CommitFullTransactionWIntOtCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal CommitFullTransactionWIntOtCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    /// <summary>
    /// The encrypted variant's results come back in the same order as its call's return value and
    /// out parameters.
    /// </summary>
    public class CommitFullTransaction_EncryptedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal CommitFullTransaction_EncryptedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class CommitFullTransaction_TKCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal CommitFullTransaction_TKCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class CommitSimplePaymentsTransactionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal CommitSimplePaymentsTransactionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class CommitSimpleTransactionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal CommitSimpleTransactionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    /// <summary>
    /// EchoTest takes no card data. Its result is the first item of Results, like the others.
    /// </summary>
    public class EchoTestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal EchoTestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class GetCustomReportDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetCustomReportDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class GetReportDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetReportDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    /// <summary>
    /// As above: Results rethrows the call's error, so a handler that reads it without checking
    /// Error must expect the exception.
    /// </summary>
    public class GetReportDataEncryptedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetReportDataEncryptedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class GetTerminalSettingsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetTerminalSettingsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    /// <summary>
    /// Terminal settings come back as the first item of Results once the call succeeds.
    /// </summary>
    public class GetTerminalSettingsEncryptedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal GetTerminalSettingsEncryptedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class RegisterLoginTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal RegisterLoginTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class SendEmailPostTransactionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal SendEmailPostTransactionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class ValidateCardCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ValidateCardCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
    public class ValidateEncryptedTrackCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal ValidateEncryptedTrackCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public object[] Results { get { RaiseExceptionIfNecessary(); return results; } }
    }
}
