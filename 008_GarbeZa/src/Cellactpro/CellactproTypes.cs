namespace GarbeZa.Cellactpro
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.3752.0")]
    [System.Xml.Serialization.XmlType(Namespace = "http://cellact.com/")]
    public enum CampaignActionType
    {
        Stop = 0,
        Resume = 1,
        Pause = 2,
    }

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetMailCreditCompletedEventHandler(object sender, GetMailCreditCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetMeMailCreditCompletedEventHandler(object sender, GetMeMailCreditCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetMeSMSCreditCompletedEventHandler(object sender, GetMeSMSCreditCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void GetSMSCreditCompletedEventHandler(object sender, GetSMSCreditCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void ManageCampaignMailCompletedEventHandler(object sender, ManageCampaignMailCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void ManageCampaignSMSCompletedEventHandler(object sender, ManageCampaignSMSCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SaveCampaignMailCompletedEventHandler(object sender, SaveCampaignMailCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SaveCampaignSMSCompletedEventHandler(object sender, SaveCampaignSMSCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendCampaignMailCompletedEventHandler(object sender, SendCampaignMailCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendCampaignSMSCompletedEventHandler(object sender, SendCampaignSMSCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendMailCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendMailWithGroupNameCompletedEventHandler(object sender, SendMailWithGroupNameCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendSMS2CompletedEventHandler(object sender, SendSMS2CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendSMSCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.3752.0")]
    public delegate void SendSMSWithGroupNameCompletedEventHandler(object sender, SendSMSWithGroupNameCompletedEventArgs e);

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.3752.0")]
    [System.Xml.Serialization.XmlType(Namespace = "http://cellact.com/")]
    public enum TypeOfUser
    {
        None = 0,
        Admin = 1,
        Manager = 2,
        HelpDesk = 3,
        Desktop = 4,
        SuperAdmin = 5,
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.3752.0")]
    [System.Xml.Serialization.XmlType(Namespace = "http://cellact.com/")]
    public enum meWSRateType
    {
        Default = 0,
        System = 1,
        Specific = 2,
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.3752.0")]
    [System.Xml.Serialization.XmlType(Namespace = "http://cellact.com/")]
    public enum meWSSystemRate
    {
        Low = 0,
        System = 1,
        High = 2,
        Regular = 3,
    }
}
