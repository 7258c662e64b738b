namespace RalteRia.Data.Types
{
    /// <summary>
    /// Request to look up card details behind a stored token.
    /// </summary>
    public class ZCreditTokenDataRequest
    {
        public string TerminalNumber { get; set; } // string (13) – Terminal number
        public string Password { get; set; } // string (12) – Terminal password
        public string Token { get; set; } // string – Transaction token
    }
}
