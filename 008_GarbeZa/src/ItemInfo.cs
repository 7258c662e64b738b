using System.Collections;

namespace GarbeZa
{
    /// <summary>
    /// What a new station tells the central server about its business at registration
    /// (CWebService.ItemRegistration): name, city, phones and fax, and its room types or activities
    /// with their counts (SubItemsList of SubItemInfo).
    /// </summary>
    public class ItemInfo
    {
        public string sName = "";
        public string sCityName = "";
        public string sTel1 = "";
        public string sTel2 = "";
        public string sFax = "";
        public ArrayList SubItemsList = new ArrayList();
    }

    /// <summary>A room type or activity of ItemInfo and how many there are.</summary>
    public class SubItemInfo
    {
        public string sName = "";
        public int iQty;
    }
}
