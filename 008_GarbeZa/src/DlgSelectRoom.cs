/*
 * Lets the user pick a room and resolves it to the reservation allocation to charge. SelectRoom
 * shows a searchable list built from one section of the stored query "ClientList_Like", reads the
 * sub-item and room ids from the chosen row, and passes them to RoomChargeInfo. With a room id,
 * RoomChargeInfo looks up the reservation for that room, checking a stay that ended yesterday
 * before the stay covering today. Without a room id, it lists the sub-item's allocations that have
 * not reached checkout and lets the user choose one. It returns a CRoomChargeInfo or null.
 */
using System.Collections;
using System.Data;

using EldeTro;
using EZdb;
using EZMisc;

using CalvoNix;
using CalvoNix.Forms;

namespace GarbeZa
{
  public class DlgSelectRoom
  {
    /// <summary>
    /// מחזיר את פרטי הקצאה של החדר שנבחר
    /// </summary>
    public CRoomChargeInfo SelectRoom(CInfoToken _Token, System.Windows.Forms.Form _Frm, CMdb _mdb, ref string sRoomName)
    {
      int iSubItemId = 0;
      int iRoomId = 0;
      string sSQL;
      frmList _frmList = new frmList(_Token, _mdb);
      _frmList.Title = _mdb.Translate("Find", _Token.eLang) + " " + _mdb.Translate("Room", _Token.eLang);

      _frmList.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
      sSQL = _mdb.SQLQuery("ClientList_Like");
      sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
      // The stored query holds several '~'-separated statements, and element 11 is the one used
      // for this list.
      sSQL = sSQL.Split('~')[11];
      string sFind = "";
      string sTemp = "";

      _frmList.sSQL = sSQL;
      _frmList.iMinFindStringLengthAllow = 1;
      // sFind is empty, so the list opens with no search word.
      _frmList.sFindWord = sFind.Replace("'", "''");

      _frmList.ShowDialog(_Frm);
      if (_frmList.DialogResult == System.Windows.Forms.DialogResult.OK)
      {
        try
        {
          // The returned row separates fields with '^'; after conversion to ';', field 1 is the
          // sub-item id and field 2 the room id. A failure here gives "0", which has no field 1,
          // so both ids stay 0.
          sTemp = _frmList.sRetVal.Replace("^", ";");
        }
        catch
        {
          sTemp = "0";
        }

        if (sTemp.Length > 0)
        {
          string[] s = sTemp.Split(';');
          try
          {
            iSubItemId = System.Convert.ToInt32(s[1]);
          }
          catch { }
          try
          {
            iRoomId = System.Convert.ToInt32(s[2]);
          }
          catch { }
        }
      }
      // A cancelled dialog leaves iSubItemId at 0, which makes RoomChargeInfo return null.
      return RoomChargeInfo(iSubItemId, iRoomId, _mdb, _Token, _Frm, ref sRoomName);
    }

    /// <summary>
    /// מחזיר את פרטי חיוב ההקצאה הפעילה עבור החדר שנבחר
    /// </summary>
    public static CRoomChargeInfo RoomChargeInfo(int iSubItemId, int iRoomId, CMdb mdb, CInfoToken Token, System.Windows.Forms.Form Frm, ref string sRoomName)
    {
      // Without a sub-item id nothing is looked up, even when a room id is given.
      if (iSubItemId == 0) return null;

      if (iRoomId > 0)
      {
        DataSet ds;
        string sSQL = string.Format("select sRoomName from tblSIRoomsNames where iItemId = {0} and iRoomId = '{1}'", Token.iItemId, iRoomId);
        // sRoomName is set whenever a room id is given, even if no allocation is then found and
        // null is returned.
        sRoomName = mdb.ExecuteScaler(sSQL);

        // Up to hour 18 (until 18:59), a stay whose end date is yesterday can still be charged
        // unless its room status is checked out; this is tried before the stay that covers today.
        if (System.DateTime.Now.Hour <= 18)
        {
          sSQL = string.Format("select iItemId, iOrderId, iLineId, iClientId, iRoomStatus, iLineType from Reservations where iItemId = {0} and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iRoomId = {1} and dateadd(d, -1, '{2}') = dtEnd and dtStart <= dtEnd",
                                          Token.iItemId, iRoomId, System.DateTime.Now.ToString("yyyy-MM-dd"));
          ds = mdb.ds(sSQL);
          if (ds.Tables[0].Rows.Count > 0)
          {
            short iRoomStatus = 0;
            try
            {
              iRoomStatus = System.Convert.ToInt16(ds.Tables[0].Rows[0]["iRoomStatus"]);
            }
            catch { }

            if (iRoomStatus != (int)EldeTro.eRoomStatus_t.Checkedout)
            {
              CRoomChargeInfo retVal = new CRoomChargeInfo();
              retVal.iItemId = System.Convert.ToInt16(ds.Tables[0].Rows[0]["iItemId"]);
              retVal.iOrderId = System.Convert.ToInt32(ds.Tables[0].Rows[0]["iOrderId"]);
              retVal.iReservationsLineId = System.Convert.ToInt32(ds.Tables[0].Rows[0]["iLineId"]);
              retVal.iClientId = System.Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
              retVal.iLineType = System.Convert.ToInt16(ds.Tables[0].Rows[0]["iLineType"]);

              // A reservation line with client 0 takes the client of its order.
              if (retVal.iClientId == 0)
              {
                sSQL = string.Format("select iClientId from Orders where iItemId = {0} and iLineType = 0 and iOrderId = {1}",
                                      retVal.iItemId, retVal.iOrderId);
                retVal.iClientId = mdb.ExecuteIntScalar(sSQL);
              }
              sSQL = string.Format("select bPriceWithNoVat from Orders where iItemId = {0} and iLineType = 0 and iOrderId = {1}",
                                              retVal.iItemId, retVal.iOrderId);
              // The flag is true only when the scalar text equals "True", which is the text of
              // true.ToString().
              retVal.bOrderPriceWithNoVat = mdb.ExecuteScaler(sSQL) == true.ToString();
              return retVal;
            }
          }
        }

        // Second lookup: the reservation whose date range contains today. If neither lookup finds
        // a row, execution falls through to return null.
        sSQL = string.Format("select iItemId, iOrderId, iLineId, iClientId, iLineType from Reservations where iItemId = {0} and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iRoomId = {1} and '{2}' between dtStart and dtEnd",
                             Token.iItemId, iRoomId, System.DateTime.Now.ToString("yyyy-MM-dd"));
        ds = mdb.ds(sSQL);
        if (ds.Tables[0].Rows.Count > 0)
        {
          CRoomChargeInfo retVal = new CRoomChargeInfo();
          retVal.iItemId = System.Convert.ToInt16(ds.Tables[0].Rows[0]["iItemId"]);
          retVal.iOrderId = System.Convert.ToInt32(ds.Tables[0].Rows[0]["iOrderId"]);
          retVal.iReservationsLineId = System.Convert.ToInt32(ds.Tables[0].Rows[0]["iLineId"]);
          retVal.iClientId = System.Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
          retVal.iLineType = System.Convert.ToInt16(ds.Tables[0].Rows[0]["iLineType"]);

          if (retVal.iClientId == 0)
          {
            sSQL = string.Format("select iClientId from Orders where iItemId = {0} and iLineType = 0 and iOrderId = {1}",
                                  retVal.iItemId, retVal.iOrderId);
            retVal.iClientId = mdb.ExecuteIntScalar(sSQL);
          }
          sSQL = string.Format("select bPriceWithNoVat from Orders where iItemId = {0} and iLineType = 0 and iOrderId = {1}",
                                          retVal.iItemId, retVal.iOrderId);
          retVal.bOrderPriceWithNoVat = mdb.ExecuteScaler(sSQL) == true.ToString();
          return retVal;
        }
      }
      else
      {
        // iRoomId = 0 , מציאת הקצאות פעילות של פריט זה 
        string sSQL = string.Format("select O.iItemId, O.iOrderId, R.iLineType, R.iLineId, R.dtStart, R.dtEnd, " +
                          "R.sCheckOutTime, case when R.iClientId > 0 then R.iClientId else O.iClientId end as iClientId " +
                          "from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType " +
                          "where O.iItemId = {0} and O.iLineType = 0 and R.iStatus = 1 and R.iLineStatus = 1 and R.iSubItemId = {1} " +
                          "and '{2}' between R.dtStart and dateadd(d, 1, R.dtEnd)", Token.iItemId,
                                                                                iSubItemId, System.DateTime.Now.ToString("yyyy-MM-dd"));

        // The query covers today through one day past dtEnd, so the departure day is included. The
        // client is the reservation's when it is positive, otherwise the order's.
        DataSet ds = mdb.ds(sSQL);
        System.DateTime dtStart, dtEnd, dt;
        string sCheckOutTime = "";
        System.DateTime tSystemDate = System.Convert.ToDateTime(System.DateTime.Now.ToShortDateString());
        if (ds.Tables[0].Rows.Count > 0)
        {
          // יצירת רשימת ההקצאות שטרם הגיע מועד העזיבה שלהן
          ArrayList alChargeInfo = new ArrayList();
          for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
          {
            DataRow dr = ds.Tables[0].Rows[i];
            dtStart = System.Convert.ToDateTime(dr["dtStart"]);
            dtEnd = System.Convert.ToDateTime(dr["dtEnd"]);
            sCheckOutTime = dr["sCheckOutTime"].ToString();
            // Rows that end before they start are skipped. The departure moment is the day after
            // dtEnd at sCheckOutTime, or at 11:00 when that is blank. At 10:30 on that day the
            // allocation is listed; at 11:30 it is not.
            if (dtEnd >= dtStart)
            {
              dt = dtEnd.AddDays(1);
              if (sCheckOutTime.Length == 0)
                sCheckOutTime = "11:00";
              dt = System.Convert.ToDateTime(dt.ToShortDateString() + " " + sCheckOutTime);
              if (dt > System.DateTime.Now)
              {
                // The key packs iItemId;iOrderId;iLineId;iClientId;iLineType, which the selection
                // code below reads back by position.
                string sValue = ds.Tables[0].Rows[i]["iItemId"].ToString();
                sValue += ";" + ds.Tables[0].Rows[i]["iOrderId"].ToString();
                sValue += ";" + ds.Tables[0].Rows[i]["iLineId"].ToString();
                sValue += ";" + ds.Tables[0].Rows[i]["iClientId"].ToString();
                sValue += ";" + ds.Tables[0].Rows[i]["iLineType"].ToString();

                int iClientId = System.Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);

                CListItem oLI = new CListItem();
                oLI.sKey = sValue;
                oLI.sText = mdb.sClientName(Token.iItemId, iClientId);
                alChargeInfo.Add(oLI);
              }
            }
          }
          // בקשת בחירת הקצאה מהרשימה
          if (alChargeInfo.Count > 0)
          {
            // The selection dialog opens 5 pixels up and to the left of the mouse cursor.
            System.Drawing.Point oPoint = System.Windows.Forms.Cursor.Position;
            DlgTouchScreen_SelectItemFromList frm = new DlgTouchScreen_SelectItemFromList(Token, mdb, oPoint.X - 5, oPoint.Y - 5);
            frm.sCaption = Token.Dictionary.Translate("select", Token.eLang);
            frm.Lst = alChargeInfo;
            frm.ShowDialog(Frm);
            if (frm.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
              // A cancelled choice or a key that fails to parse returns null. The client id is
              // taken from the key, so only the VAT flag is looked up.
              string[] s = ((CListItem)(frm.RetVal)).sKey.Split(System.Convert.ToChar(";"));
              try
              {
                CRoomChargeInfo oRoomChargeInfo = new CRoomChargeInfo();
                oRoomChargeInfo.iItemId = System.Convert.ToInt16(s[0]);
                oRoomChargeInfo.iOrderId = System.Convert.ToInt32(s[1]);
                oRoomChargeInfo.iReservationsLineId = System.Convert.ToInt32(s[2]);
                oRoomChargeInfo.iClientId = System.Convert.ToInt32(s[3]);
                oRoomChargeInfo.iLineType = System.Convert.ToInt16(s[4]);
                sSQL = string.Format("select bPriceWithNoVat from Orders where iItemId = {0} and iLineType = 0 and iOrderId = {1}",
                                              oRoomChargeInfo.iItemId, oRoomChargeInfo.iOrderId);
                oRoomChargeInfo.bOrderPriceWithNoVat = mdb.ExecuteScaler(sSQL) == true.ToString();
                return oRoomChargeInfo;
              }
              catch { }
            }
          }
        }
      }
      return null;
    }
  }
}
