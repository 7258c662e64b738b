/*
 * Holds one line of the dining room report. It carries the order, sub item, room and reservation
 * line ids with their display names, the meals for the line, and two sort keys.
 */
using System;
using System.Data;
using EZdb;
using EZMisc;

namespace GarbeZa
{
    // An entity of the report for query line
    public class CDinningRoomRpt2_Line
    {
        public int iOrderId;
        public int iSubItemId;
        public Int16 iRoomId;
        public Int16 iResLineId;

        public string sClientName = "";
        public string sSubItemName = "";
        public string sRoomName = "";
        
        public Array aaMeals;         // CRoomMeal Array

        /// <summary>
        /// True as soon as any CRoomMeal in aaMeals has adults or children above zero; the loop
        /// stops at the first such meal, and an empty array gives false.
        /// </summary>
        public bool bHasPersons
        {
            get
            {
                bool bFound = false;
                for (int i = 0; !bFound && i < aaMeals.Length; i++)
                    bFound = (((CRoomMeal)(aaMeals.GetValue(i))).iAdults > 0 ||
                              ((CRoomMeal)(aaMeals.GetValue(i))).iChilds > 0);
                return bFound;
            }
        }
        
        public Int16 iBlockSort;
        public Int16 iSort;
    }
}
