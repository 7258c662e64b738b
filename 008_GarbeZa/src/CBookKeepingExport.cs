/*
 * Keeps how far the bookkeeping export has gone for the current invoice item and produces the next
 * export. The state lives in public fields that ToString packs into one semicolon string, saved
 * under the long parameter "HashLastExportValues"; FromString reads the same fields back in the
 * same order. LoadFromDB must run before the fields are relied on: it reads that string, or first
 * builds it from the older separate parameters and saves it. MakeFiles calls LoadFromDB, exports
 * the range after the stored end, then advances the range and the file counter and saves through
 * UpsertDB.
 */
using System;

using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa
{
  /// <summary>
  /// מצב הייצוא האחרון של נתוני הנהלת חשבונות
  /// </summary>
  public class CBookKeepingExport
  {
    /// <summary>
    /// Supplies the invoice item id that keys every stored parameter, and the app mode that decides
    /// whether UpsertDB also writes through the web service.
    /// </summary>
    private CInfoToken _Token;
    private CMdb _mdb;

    /// <summary>
    /// Chooses whether MakeFiles selects invoices by internal key or by date; only the matching
    /// pair of Start/End fields is advanced after an export.
    /// </summary>
    public eBookKeepingExport_t
      eBookKeepingExport = eBookKeepingExport_t.byLineId;
    public System.DateTime
      dtLastExport_Start = System.Convert.ToDateTime("2001-01-01");
    public System.DateTime
      dtLastExport_End = System.Convert.ToDateTime("2001-01-01");
    /// <summary>
    /// Inclusive ranges already exported; the next key-based export starts at iLastExport_End + 1,
    /// and iLastDepositExport_End is handed to the exporter with the invoice range.
    /// </summary>
    public int
      iLastExport_Start,
      iLastExport_End,
      iLastDepositExport_Start,
      iLastDepositExport_End;
    /// <summary>
    /// Incremented once for each export that was written.
    /// </summary>
    public int iHashFileNumerator;

    public CBookKeepingExport(CInfoToken a_Token, CMdb a_mdb)
    {
      _Token = a_Token;
      _mdb = a_mdb;
    }

    /// <summary>
    /// The field order here is the contract with FromString: mode as its integer value, key range,
    /// date range as yyyy-MM-dd with the time of day dropped, deposit range, counter.
    /// </summary>
    public override string ToString()
    {
      return
          ((int)eBookKeepingExport).ToString() + ";" +
          iLastExport_Start.ToString() + ";" +
          iLastExport_End.ToString() + ";" +
          dtLastExport_Start.ToString("yyyy-MM-dd") + ";" +
          dtLastExport_End.ToString("yyyy-MM-dd") + ";" +

          iLastDepositExport_Start.ToString() + ";" +
          iLastDepositExport_End.ToString() + ";" +

          iHashFileNumerator.ToString();
    }

    /// <summary>
    /// Reads fields by position. A missing field or failed conversion stops parsing silently, so
    /// the fields before it take the new values and the rest keep their old ones.
    /// </summary>
    private void FromString(string sValue)
    {
      string[] a;
      try
      {
        a = sValue.Split(System.Convert.ToChar(";"));    
        eBookKeepingExport = (eBookKeepingExport_t)System.Convert.ToInt32(a[0]);
        iLastExport_Start = System.Convert.ToInt32(a[1]);
        iLastExport_End = System.Convert.ToInt32(a[2]);
        dtLastExport_Start = System.Convert.ToDateTime(a[3]);
        dtLastExport_End = System.Convert.ToDateTime(a[4]);


        iLastDepositExport_Start = System.Convert.ToInt32(a[5]);
        iLastDepositExport_End = System.Convert.ToInt32(a[6]);
        
        iHashFileNumerator = System.Convert.ToInt32(a[7]);
        
      }
      catch { }
    }

    /// <summary>
    /// In online mode the string goes to the web service first, and it is always written to the
    /// local database as well.
    /// </summary>
    public void UpsertDB()
    {
      string s = ToString();
			if (_Token.eAppMode == AppMode.OnLine)
			{
				CWebService _WebService = new CWebService(_Token);
				_WebService.InsUpdItemParamLong(_Token.iInvoiceItemId, 0, "HashLastExportValues", s);
			}
      _mdb.SetParamLong(_Token.iInvoiceItemId, "HashLastExportValues", s);
    }

    public void LoadFromDB()
    {
      string sHashValues = _mdb.GetParamLong(_Token.iInvoiceItemId, "HashLastExportValues");
      // With no combined string yet, the state is rebuilt from the separate parameters and saved,
      // so later loads take the combined path.
      if (sHashValues == null || sHashValues == "")
      {
        string sValue = _mdb.GetParam(_Token.iInvoiceItemId, "iExportType_ByLineId");
        if (sValue == null || sValue == "") sValue = "1";
        // An empty or "1" value maps to enum value 2; any other value maps to 1.
        eBookKeepingExport = (eBookKeepingExport_t)((sValue == "1") ? 2 : 1);

        sValue = _mdb.GetParam(_Token.iInvoiceItemId, "iLastExport_Start");
        if (sValue == null || sValue == "") sValue = "0";
        iLastExport_Start = System.Convert.ToInt32(sValue);

        sValue = _mdb.GetParam(_Token.iInvoiceItemId, "iLastExport_End");
        if (sValue == null || sValue == "") sValue = "0";
        iLastExport_End = System.Convert.ToInt32(sValue);

        dtLastExport_Start = _mdb.GetdtParam(_Token.iInvoiceItemId, "dtLastExport_Start");
        dtLastExport_End = _mdb.GetdtParam(_Token.iInvoiceItemId, "dtLastExport_End");
        // ייצוא הפקדות - הנהלת חשבונות
        try
        {
          // Only null falls back to zero here; a value that fails conversion is caught and leaves
          // the deposit fields unchanged.
          sValue = _mdb.GetParam(_Token.iInvoiceItemId, "iLastDepositExport_Start");
          if (sValue == null) sValue = "0";
          iLastDepositExport_Start = System.Convert.ToInt32(sValue);

          sValue = _mdb.GetParam(_Token.iInvoiceItemId, "iLastDepositExport_End");
          if (sValue == null) sValue = "0";
          iLastDepositExport_End = System.Convert.ToInt32(sValue);
        }
        catch { }


        // Both paths end in FromString on the same format, so a rebuilt state is also normalized,
        // for example dates lose their time of day.
        sHashValues = ToString();
        UpsertDB();
      }
      FromString(sHashValues);    

    }

    /// <summary>
    /// Writes the bookkeeping (Hashavshevet) export into sDir: the invoices after the last export
    /// (by their internal key, or by date when the export goes by dates) and the deposits after the
    /// last one, then keeps how far it went. False when nothing could be written.
    /// </summary>
    public bool MakeFiles(string sDir)
    {
      // Reloading makes the ranges reflect the last saved export, not what this instance happened
      // to hold.
      LoadFromDB();
      BCDBInterface dbi = new CDBInterface(_mdb, _Token.eAppMode == AppMode.OnLine ? new CWebService(_Token) : null, _Token.Cache);
      GalvaRix.HashExport.CHashavshevet Export = new GalvaRix.HashExport.CHashavshevet();
      GalvaRix.HashExport.CBookKeepingExportParams Params = new GalvaRix.HashExport.CBookKeepingExportParams(dbi, _Token.iInvoiceItemId);
      Params.InitParams();
      // This is the highest internal key for the item, or 0 when it has no invoices; it becomes
      // the upper bound of a key-based export.
      int iMax = _mdb.ExecuteIntScalar("select ifnull(max(iInvoiceInternalKey), 0) from InvoiceHeader where iItemId = " + _Token.iInvoiceItemId.ToString());
      System.DateTime dtEnd = dt.Now().Date;
      // For example, a stored end of 120 with iMax 150 exports keys 121 to 150. Date mode exports
      // from the day after the stored end date through dtEnd.
      if (eBookKeepingExport == eBookKeepingExport_t.byLineId)
        Export.StartParams(_Token.iInvoiceItemId, iLastExport_End + 1, iMax, iLastDepositExport_End, dbi, Params);
      else
        Export.StartParams(_Token.iInvoiceItemId, dtLastExport_End.AddDays(1), dtEnd, iLastDepositExport_End, dbi, Params);
      string sErrMsg = "";
      System.Data.DataView dvClients = Export.dvClients; // loads the invoice headers (and their clients), which the lines and tenders are formatted from
      // A failed fill returns before any directory, file or stored state is touched.
      if (!Export.Fill(ref sErrMsg))
      {
        CLogger.LogErr("CBookKeepingExport.MakeFiles " + sErrMsg);
        return false;
      }
      if (!System.IO.Directory.Exists(sDir)) System.IO.Directory.CreateDirectory(sDir);
      // The ranges advance only after the files are written, so a failed write leaves the same
      // range for the next run.
      if (!Export.WriteToFile(sDir)) return false;
      if (eBookKeepingExport == eBookKeepingExport_t.byLineId)
      {
        // With the example above, the saved key range becomes 121 to 150.
        iLastExport_Start = iLastExport_End + 1;
        iLastExport_End = iMax;
      }
      else
      {
        dtLastExport_Start = dtLastExport_End.AddDays(1);
        dtLastExport_End = dtEnd;
      }
      iHashFileNumerator++;
      UpsertDB();
      return true;
    }
  }
}
