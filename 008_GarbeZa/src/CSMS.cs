using System;
using System.Collections.Generic;
using System.Linq;
using EZdb;
using EZMisc;
using TorteLin.External.Services.InforUMobile;

namespace GarbeZa
{
    /// <summary>
    /// The program's SMS: tells a mobile number from another phone number, and sends texts through
    /// the InforU SMS service (TorteLin's InforUSms), the call-back number as the sender.
    /// </summary>
    public class CSMS
    {
        /// <summary>
        /// A mobile number: after dropping everything but digits (and an international 972 for a
        /// leading 0), ten digits starting with 05, e.g. "050-1234567" or "+972 50 1234567".
        /// </summary>
        public bool CheckCellNo(string sTel)
        {
            string s = new string((sTel ?? "").Where(char.IsDigit).ToArray());
            if (s.StartsWith("972"))
                s = "0" + s.Substring(3);
            return s.Length == 10 && s.StartsWith("05");
        }

        /// <summary>Sends each package's text to its numbers; returns the number of texts accepted.</summary>
        public int SendSMS(CInfoToken Token, CMdb mdb, CSmsPackage[] aPackages, string sCallBack, short iInstallationID)
        {
            int iSent = 0;
            foreach (CSmsPackage Package in aPackages)
            {
                if (Package != null)
                    iSent += Send(Package.aList, Package.sSMSMessage, sCallBack);
            }
            return iSent;
        }

        /// <summary>Sends one text to the numbers; returns the number of texts accepted.</summary>
        public int SendSMS(CInfoToken Token, CMdb mdb, string[] aCells, string sCallBack, string sText, short iItemId)
        {
            return Send(aCells, sText, sCallBack);
        }

        private int Send(string[] aCells, string sText, string sCallBack)
        {
            if (aCells == null || aCells.Length == 0 || string.IsNullOrEmpty(sText))
                return 0;
            InforUSms Sms = new InforUSms
            {
                Sms = new SmsData
                {
                    Message = sText,
                    Recipients = aCells.Select(c => new Recipient { Phone = c }).ToList(),
                    Settings = new Settings { Sender = sCallBack }
                }
            };
            try
            {
                if (!Sms.Send())
                    return 0;
                int iSent;
                return Sms.Result != null && Sms.Result.Data != null && int.TryParse(Sms.Result.Data.Recipients, out iSent) ? iSent : 0;
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr("CSMS.SendSMS", exp);
                return 0;
            }
        }
    }

    /// <summary>One text (sSMSMessage) to send to the numbers of aList.</summary>
    public class CSmsPackage
    {
        public string[] aList;
        public string sSMSMessage;
    }
}
