/*
 * Holds a card number as trimmed text and shows a masked form with only its last four characters;
 * each access writes a line through CLogger.LogErr. A value containing "XXXX" is ignored, so a
 * masked string written back never replaces the stored number.
 */
using System;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa.MyClasses;

namespace GarbeZa.Forms
{
  public class CreditCardNo
  {
    #region properties
    /// <summary>
    /// creditcardnumber
    /// </summary>
    string _sCCNumber = "";

    /// <summary>
    /// Value as is:  get/set
    /// </summary>
    public string Value
    {
      get
      {
        string sRet = _sCCNumber.Trim();

        CLogger.LogErr("CreditCardNo:Value:get");

        return sRet;
      }
      set
      {
        if (value.Contains("XXXX"))
          return;
        _sCCNumber = value.Trim();

        CLogger.LogErr("CreditCardNo:Value:set");
      }
    }

    public string DisplayFormat
    {
      get
      {
        try
        {
          // A number shorter than four characters makes Substring throw; the catch then leads to
          // an empty result.
          string sRet = "XXXX-XXXX-" + _sCCNumber.Substring(_sCCNumber.Length - 4);
          CLogger.LogErr(string.Format("CreditCardNo:DisplayFormat {0}", sRet));

          return sRet;
        }
        catch
        {
        }

        CLogger.LogErr("CreditCardNo:DisplayFormat failure");

        return "";
      }
    }
    #endregion
  }
}
