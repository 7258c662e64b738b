/*
 * Holds fixed invoice header details and converts them to and from one tilde-separated string.
 * ToString writes fourteen fields in the exact order FromString reads them, so the two must change
 * together.
 */
using System;


namespace EldeTro
{
  public class CInvFixedDetails
  {
		public string sHPNumber = "";
    public String sInvoiceBusinessName = "";
    public string sFullName = "";
    public string sTel1 = "";
    public string sAddress = "";
    public string sAddress2 = "";
    public string sZipCode = "";
    public string sID = "";
    public int iClientId;
    public int iCashRibbonTrackId;
    public string sWaiterName;
    public short iWaiterId;
    public short iDiners;
    public short iHPItemId;

		/// <summary>
		/// Reads nine leading fields, then four optional ones, then one final id. If any of the
		/// nine is missing or fails conversion, parsing stops silently: fields already read keep
		/// their new values and the rest keep their old ones.
		/// </summary>
		public void FromString(string sInvFixedDetails)
		{
			// A value that itself contains "~" shifts every later field by one position.
			string[] v = sInvFixedDetails.Split(Convert.ToChar("~"));
			int i = 0;
			try
			{
				sHPNumber = v[i++];
                sInvoiceBusinessName = v[i++];
				iClientId = Convert.ToInt32(v[i++]);
				sFullName = v[i++];
				sTel1 = v[i++];
				sAddress = v[i++];
				sAddress2 = v[i++];
				sZipCode = v[i++];
				sID = v[i++];

                // Strings with exactly nine parts stop here. The inner try lets a bad optional
                // value end that group without discarding the leading fields.
                if (i < v.Length)
                {
                    try
                    {
                        iCashRibbonTrackId = Convert.ToInt32(v[i++]);
                        sWaiterName = v[i++];
                        iWaiterId = Convert.ToInt16(v[i++]);
                        iDiners = Convert.ToInt16(v[i++]);
                    }
                    catch { }
                    if (i < v.Length)
                    {
                        try
                        {
                            iHPItemId = Convert.ToInt16(v[i++]);
                        }
                        catch { }
                    }
                }
                
			}
			catch { }
		}

		public override string ToString()
		{
			// Both address fields are cut to 30 characters. An unset sWaiterName (null) is written
			// as an empty segment.
			return sHPNumber +
				"~" + sInvoiceBusinessName +
				"~" + iClientId.ToString() +
				"~" + sFullName +
				"~" + sTel1 +
				"~" + (sAddress.Length > 30 ? sAddress.Substring(0, 30) : sAddress) +
				"~" + (sAddress2.Length > 30 ? sAddress2.Substring(0, 30) : sAddress2) +
				"~" + sZipCode +
				"~" + sID +
				"~" + iCashRibbonTrackId.ToString() +
				"~" + sWaiterName +
				"~" + iWaiterId.ToString() +
				"~" + iDiners.ToString() +
				"~" + iHPItemId.ToString();
		}
	
  }
}
