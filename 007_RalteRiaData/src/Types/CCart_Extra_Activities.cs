/*
 * Turns a cart extra-activity entry into the length-prefixed text built by CStringFactory, and
 * rebuilds it from that text with CStringReader. Values go out and come back in one fixed order.
 * Each list is written as its item count followed by its items, so the reader knows how many
 * values to pop. A change to ToString needs the same change to FromString.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RalteRia.Data.Types
{

    public class CCart_Extra_Activities : bxCart_Extra_Activities
    {

        public override string ToString()
        {
            CStringFactory c = new CStringFactory();
            c.Push(this.iExtraId);
            c.Push(this.iActivityId);
            c.Push(this.dtStart);
            c.Push(this.dtEnd);
            c.Push(this.iQty);
            // A null list is written as a count of 0, so the reader sees it the same way as an
            // empty list.
            c.Push(this.TherapistGenders == null ? 0 : TherapistGenders.Count);
            if ((this.TherapistGenders != null) && (this.TherapistGenders.Count > 0))
            {
                foreach (int g in this.TherapistGenders)
                    c.Push(g);
            }

            c.Push(this.TreatList == null ? 0 : TreatList.Count);
            if ((this.TreatList != null) && (this.TreatList.Count > 0))
            {
                foreach (Int64 g in this.TreatList)
                {
                    // Treatment ids are written as Int64 and read back as Int64.
                    c.Push(g);
                }
            }

            c.Push(this.iPriceCategoryId);
            c.Push(this.iMealSeatIndex);
            return c.GetString();
        }

        public override void FromString(string sValue)
        {
            // Nothing is caught here, so a short or malformed string throws out of FromString
            // after the earlier fields have already been overwritten.
            CStringReader r = new CStringReader(sValue);
            this.iExtraId = r.Pop_Int();
            this.iActivityId = r.Pop_Int();
            // Dates were written as yyyy-MM-dd HH:mm, so they come back with seconds and smaller
            // parts set to zero.
            this.dtStart = Convert.ToDateTime( r.Pop_Str());
            this.dtEnd = Convert.ToDateTime(r.Pop_Str());
            this.iQty = r.Pop_Int();
            // Items are added to any list that is already there, and with a count of 0 the list is
            // left as it was, null or not.
            int iCnt1 = r.Pop_Int();
            for (int i = 0; i < iCnt1; ++i)
            {
                if (TherapistGenders == null)
                    TherapistGenders = new System.Collections.Generic.List<int>();
                TherapistGenders.Add(r.Pop_Int());
            }

            iCnt1 = r.Pop_Int();
            for (int i = 0; i < iCnt1; ++i)
            {
                if (TreatList == null)
                    TreatList = new System.Collections.Generic.List<Int64>();
                TreatList.Add(r.Pop_Int64());
            }

            // This is read back as a 16-bit value, so a stored number outside the Int16 range
            // makes Convert.ToInt16 throw.
            this.iPriceCategoryId = r.Pop_Short();
            this.iMealSeatIndex = r.Pop_Int();
        }
    }

}
