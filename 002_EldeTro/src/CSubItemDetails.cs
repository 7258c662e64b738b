namespace EldeTro{
    /// <summary>
    /// Plain record for one sub-item. Its fields are filled from database columns by CSubItemList.
    /// </summary>
    public class CSubItemDetails{
        public int iSubItemId;	                    // <-- \12  ענף
        public short iItemId;
        public short iStandardPersons;
        public short iMaxPersons;	                // <-- \12 מס' מקסימלי
        public short iMaxAdults;	                // <-- \12 מס' מקסימלי
        public short iMaxChilds;	                // <-- \12 מס' ילדים מקסימלי
        public short iMaxInfants;	                // <-- \12 מס' תינוקות מקסימלי
        public short iResFormDefaultAdults;
        public short iSort;
        public short iItemBranchId;
        public string sName;
        public string sDesc = "";
        public string sName_1 = "";
        public string sResFormName = "";
        public string sColor = "";
        public bool bAllowOverBooking;	            //# Single mode	    Allow Over Booking	
        public decimal cPropertyOwnerPercent;       //\12  בעל הנכס
        public bool bHide;		                    // <-- \יג  לא מוצג
        public bool bDorm;		                    // <-- \יג  דורמיטורי
        public bool bMngByBed;		                // <-- \יג  ניהול לפי מקום
		public bool bExcStat;		                // <-- \יג  לא להציג בסטטיסטיקת ניצולת
        public short iQty;
        public int iFlag;

        public CSubItemDetails(){
        }
    }
}
