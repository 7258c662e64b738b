/*
 * Fills a client's name, email and first phone from the first row that dsClientLight returns for
 * the item and client id.
 */
using System.Data;

namespace EZdb
{
    /// <summary>A client's name and contacts, read from the local Clients table.</summary>
    public class CClientDetailsLight
    {
        public int iClientId;
        public string sFullName = "";
        public string sEmailAdd = "";
        public string sTel1 = "";

        public bool Fill(short iItemId, int a_iClientId, CMdb mdb)
        {
            iClientId = a_iClientId;
            DataSet oDs = mdb.dsClientLight(iItemId, a_iClientId);
            // Returns false when there is no data; iClientId is already set, and the text fields
            // keep their earlier values.
            if (oDs == null || oDs.Tables[0].Rows.Count == 0) return false;
            DataRow dr = oDs.Tables[0].Rows[0];
            sFullName = dr["sFullName"].ToString();
            sEmailAdd = dr["sEmailAdd"].ToString();
            sTel1 = dr["sTel1"].ToString();
            return true;
        }
    }
}
