/*
 * Parses a raw magnetic card swipe string into card number, expiry and a track-2 string. The
 * constructor picks the field separator, splits the input once and sets a flag for old-expiry
 * Israeli cards. The getters read the stored fields again on each call. sCardNo and sCardExpr
 * switch to a fixed-offset layout taken from sTrach2 when that flag is set, and sTrach2 simply
 * returns sZCreditFormat. Parsing failures are caught, so getters yield empty or fallback values
 * instead of throwing.
 */
using System;
using System.Text.RegularExpressions;

namespace GarbeZa.MyClasses
{
    public class CCMagneticReader
    {
        // ==================================================================================
        // Check + parse track 2
        // 
        // http://www.pcisecuritystandards.org/pdfs/pci_dss_v1-2.pdf
        //
        // http://he.wikipedia.org/wiki/%D7%A1%D7%A8%D7%98%D7%95%D7%9F_%D7%9E%D7%A6%D7%91
        // ==================================================================================
        private bool _bIsraeliLocalIsracard = false;
	    private string _sCardReader = "";
	    /// <summary>
	    /// Fields of the swipe split on the chosen separator; stays null when neither separator is
	    /// found.
	    /// </summary>
	    private string[] _aCardData;
        private eTrackSaparator_e _eTrackSaparator = eTrackSaparator_e.Other;
        private eStatus_e _eStatus = eStatus_e.NOT_OK;
	  
        public eStatus_e eStatus { get { return _eStatus; } }
        public eTrackSaparator_e eTrackSaparator { get { return _eTrackSaparator; } }
        public bool bIsraeliLocalIsracard { get { return _bIsraeliLocalIsracard; } }

        public CCMagneticReader(string sCardReader)
        {
            _sCardReader = sCardReader;
            // Caret is tested first, so input holding both '^' and '=' is treated as
            // caret-separated. A null input throws here.
            if (_sCardReader.Contains("^"))
            {
                _eTrackSaparator = eTrackSaparator_e.Caret;
                _eStatus = eStatus_e.OK;
            }
            else if( _sCardReader.Contains("="))
            {
                _eTrackSaparator = eTrackSaparator_e.Equal;
                _eStatus = eStatus_e.OK;
            }
            else
            {
			    _eTrackSaparator = eTrackSaparator_e.Other;
                _eStatus = eStatus_e.NOT_OK;
            }
	  
		    if( _eTrackSaparator == eTrackSaparator_e.Caret)
		    {
                // With caret, field 0 holds the number, field 1 the name and field 2 starts with
                // expiry YYMM.
                _aCardData = _sCardReader.Split(System.Convert.ToChar("^"));
            }else if ( _eTrackSaparator == eTrackSaparator_e.Equal )
            {
                _aCardData = _sCardReader.Split(System.Convert.ToChar("="));
            }


            // This is a specific "Isracard" check (if israeli bank card & valid till 01/2000)
            string sExp = "";
            try
            {
                if (_eTrackSaparator == eTrackSaparator_e.Caret)
                {
                    // The first four chars of the expiry field, "2512" for example, become
                    // "25-12".
                    sExp = _aCardData[2].Substring(0, 2) + "-" + _aCardData[2].Substring(2, 2);
                }
                else
                {
                    sExp = _aCardData == null ? "" : _aCardData[1].Substring(0, 2) + "-" + _aCardData[1].Substring(2, 2);
                }

                // "25-12" becomes "2025-12-01", which is compared with January 1 of the current
                // year. An expiry of "0001" gives "2000-01-01", earlier, so the flag is set.
                sExp = "20" + sExp + "-01";
                try
                {
                    if (System.Convert.ToDateTime(sExp) < System.Convert.ToDateTime(System.DateTime.Now.Year.ToString() + "-01-01"))
                        _bIsraeliLocalIsracard = true;
                }
                catch
                {
                    // An expiry that does not parse as a date, such as month 13, also marks the
                    // card as Isracard.
                    _bIsraeliLocalIsracard = true;
                }
            }
            catch
            {
            }

        }
	  /// <summary>
	  /// Get card number from track 2. If card is an israaeli isracard then card number is 9 digits long.
	  /// </summary>
	  /// <returns>string: card number</returns>
	  public string sCardNo
	  {  
		  get
		  {         
          
            string sCardNo = "";
            
            try
		    {   
			    // Caret and equal layouts both take field 0 and keep only its digits.
			    if( !_bIsraeliLocalIsracard )
			    {
				  if(_aCardData != null)
				  {
                      if(_eTrackSaparator == eTrackSaparator_e.Caret)
                          sCardNo = FormatCardNumber(_aCardData[0]);
                      else
                          sCardNo = FormatCardNumber(_aCardData[0]);
				  }
			    }
			    else // Isracard, Israeli bank card (ony if valid on expiry)
			    {
				    // Takes the last char plus the 8 chars starting 18 from the end of the track,
				    // giving 9 digits. Any failure leaves "".
				    string sTrach2 = this.sTrach2;
				    string sHead = sTrach2.Substring( sTrach2.Length - 1 , 1);
				    string sMiddle = sTrach2.Substring( sTrach2.Length - 5 , 4);
				    string sTail = sTrach2.Substring( sTrach2.Length - 18 , 8);
                    sCardNo = sHead + sTail;
			    }
		    }
		    catch
		    {
		    }
		    return sCardNo;
       }
	  }  
	  /// <summary>
	  /// Get card expiry date
	  /// </summary>
      // "MM/YYY";
	  public string sCardExpr
	  {
          get
          {
              string sCardExpr = "";

              try
              {
                  if (!_bIsraeliLocalIsracard)
                  {
                      if (_eTrackSaparator == eTrackSaparator_e.Caret)
                      {
                          // Stored as YYMM, returned as MM/YY: "2512" gives "12/25".
                          sCardExpr = _aCardData[2].Substring(2, 2) + "/" + _aCardData[2].Substring(0, 2);
                      }
                      else
                      {
                          sCardExpr = _aCardData[1].Substring(2, 2) + "/" + _aCardData[1].Substring(0, 2);
                      }
                  }
                  else // Isracard, Israeli bank card (ony if valid on expiry)
                  {
                      string sTrach2 = this.sTrach2;
                      string sMiddle = sTrach2.Substring(sTrach2.Length - 5, 4);
                      // Reads the 4 chars ending one before the last char as YYMM.
                      sCardExpr = sMiddle.Substring(2, 2) + "/" + sMiddle.Substring(0, 2);
                  }
              }
              catch
              {                
                  // On any failure, including no separator, returns the current month and year,
                  // e.g. March 2025 gives "03/25".
                  string sCurrMonth = System.DateTime.Now.Month.ToString();
                  string sCurrYear = System.DateTime.Now.Year.ToString();
                  if (sCurrMonth.Length == 1)
                  {
                      sCurrMonth = "0" + sCurrMonth;
                  }
                  sCardExpr = sCurrMonth + "/" + sCurrYear.Substring(2, 2);
              }
              return sCardExpr;
          }

	  }
      public Int16 iMonth
      {
          get
          {
              // Depends on sCardExpr always being "MM/YY": chars 0-1 are the month and chars 3-4
              // the year.
              return System.Convert.ToInt16(sCardExpr.Substring(0, 2));
          }
      }
      public Int16 iYear
      {
          get
          {
              return System.Convert.ToInt16(sCardExpr.Substring(3, 2));
          }
      }


      // Internal use only
      // needed format for Zcredit
      public string sTrach2 {
          get
          {
              return sZCreditFormat;
          }
      }

      public string sZCreditFormat
      {
          get
          {
              string sTrach2 = "";


              if (_eTrackSaparator == eTrackSaparator_e.Caret)
              {
                  string sPart4 = "";
                  string[] sPart = null;
                  try
                  {
                      // For field 2 "2512?;777=2512?", splitting on the '?' gives ";777=2512",
                      // then ';' is removed and a split on '=' leaves sPart4 "2512".
                      sPart4 = _aCardData[2].Replace("?", "~");
                      sPart = sPart4.Split(System.Convert.ToChar("~"));
                      sPart4 = sPart[1];
                      sPart4 = sPart4.Replace(";", "");
                      sPart = sPart4.Split(System.Convert.ToChar("="));
                      sPart4 = sPart[1];
                  }
                  catch
                  {
                  }

                  // When the digits of field 0 begin with "00000", the number and expiry read
                  // after the '?' are used instead.
                  if (sPart != null && sPart.Length > 1 && System.Text.RegularExpressions.Regex.Replace(_aCardData[0], "[^0-9]", string.Empty).Substring(0, 5) == "00000")
                  {
                      sTrach2 = sPart[0] + "=" + sPart[1];
                  }
                  else
                  {
                      // Otherwise the digits of field 0 are joined to sPart4. If the split above
                      // failed, sPart4 keeps whatever it last held.
                      sTrach2 = FormatCardNumber(_aCardData[0]) + "=" + sPart4;
                  }
              }
              else
              {
                  // Equal-separated and unseparated input is returned unchanged.
                  sTrach2 = _sCardReader;
              }
              return sTrach2;
          }
      }

      private string FormatCardNumber(string Value)
      {
          string result = string.Empty;
          // Removes every non-digit, so "%B45-80" becomes "4580".
          result = System.Text.RegularExpressions.Regex.Replace(Value, "[^0-9]", string.Empty);
          return result;
      }
    }
}
