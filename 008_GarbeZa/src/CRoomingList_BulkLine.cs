/*
 * Groups an untyped list of lines under one shared start and end date.
 */
using System;
using System.Collections;

namespace GarbeZa
{
	public class CRoomingList_BulkLine
	{
		public DateTime dtStart;
		public DateTime dtEnd;
		public ArrayList lstLines;
	}
}
