namespace EZdb.ezgocoil
{
    /// <summary>
    /// The mail server the central server hands out (CWebService.Mail_Get_Smtp): host, sender and
    /// account of one of its connection codes.
    /// </summary>
    public class EzSmtp
    {
        public enum eConnectionCodeTypes { midaliaSystemSmtp = 1, midaliaDefaultSmtp = 2 }

        public string SmtpHost;
        public string SmtpUser;
        public string SmtpFrom;
        public string SmtpPassword;
        public bool SmtpTrustedUser;
        public bool EnableSsl;
    }
}
