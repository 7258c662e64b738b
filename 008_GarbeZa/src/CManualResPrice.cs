/*
 * Converts a manual reservation price list to and from one delimited string. Each line is
 * desc;price;; and lines are joined by ^. Five remark fields follow, each introduced by ~.
 */
using System;
using System.Collections;

namespace GarbeZa
{
	public class CManualResPrice_Line
	{
		public short iDesc;
		public decimal cPrice;

		public override string ToString()
		{
			// The two trailing separators turn desc 3 and price 12.5 into 3;12.5;; and FromString
			// reads only the first two parts.
			return iDesc.ToString() + ";" + cPrice.ToString() + ";" + ";";
		}

		public void FromString(string s)
		{
			string[] ss = s.Split(Convert.ToChar(";"));
			// The check is on the whole string, not the split count, so text of one character or
			// less leaves both fields unchanged.
			if(s.Length > 1)
			{
				iDesc = Convert.ToInt16(ss[0]);
				cPrice = Convert.ToDecimal(ss[1]);
			}
		}
	}

	public class CManualResPrice_List
	{
		public ArrayList lst;

		public string sGroupName = "";
		public string sBoardRemark = "";
		public string sLinaRemark = "";
		public string sRoomsCountRemark = "";
		public string sGuestCountRemark = "";

		public override string ToString()
		{
			string sRet = "";
			for(int i = 0; lst != null && i < lst.Count; i ++)
			{
				if(i > 0)
				{
					sRet += "^";
				}
				sRet += ((CManualResPrice_Line)lst[i]).ToString();
			}

			// Remarks are appended even when there are no lines, so an empty list with group name
			// A gives ~A~~~~.
			sRet += "~" + sGroupName;
			sRet += "~" + sBoardRemark;
			sRet += "~" + sLinaRemark;
			sRet += "~" + sRoomsCountRemark;
			sRet += "~" + sGuestCountRemark;
			return sRet;
		}

		/// <summary>
		/// Appends to lst without clearing it, and lst must already exist. An empty line part adds
		/// no line.
		/// </summary>
		public void FromString(string s)
		{
			string[] ssMain = s.Split(Convert.ToChar("~"));
			string[] ss = ssMain[0].Length > 0 ? ssMain[0].Split(Convert.ToChar("^")) : new string[0];
			foreach(string sss in ss)
			{
				CManualResPrice_Line oMRPL = new CManualResPrice_Line();
				oMRPL.FromString(sss);
				lst.Add(oMRPL);
			}

			if(ssMain.Length > 1)
				sGroupName = ssMain[1];
			if(ssMain.Length > 2)
				sBoardRemark = ssMain[2];
			if(ssMain.Length > 3)
				sLinaRemark = ssMain[3];
			if(ssMain.Length > 4)
				sRoomsCountRemark = ssMain[4];
			if(ssMain.Length > 5)
				sGuestCountRemark = ssMain[5];
		}
	}
}
