/*
 * Holds one sub item's settings as text. Every value, including ids, counts, flags, dates and
 * percentages, is a string, so callers parse and format them themselves, and nothing here checks
 * them. The string indexer sets any property by name through reflection, which lets an instance be
 * filled from name and value pairs.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace RalteRia.Data.Entity
{
    public class SubItem
    {
        [DataMember(EmitDefaultValue = false)]
        public string iSubItemId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iItemId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iQty { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string sName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string sDesc { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iSearchCriteria { get; set; }

        /// <summary>
        /// Dates such as dtUpdate and dtMin2DaysType are also text, so their format is whatever the
        /// filling code writes.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string dtUpdate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iMaxAdults { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iMaxChilds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iMaxInfants { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string sPics { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iMaxPersons { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iMin2DaysType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string bActive { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iPriceCriteria { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string sSiteName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iRoomsCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string bGallery { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iDoubleBeds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iSingleBeds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iDoubleSofaBeds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iSingleSofaBeds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iMatresses { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iStandardPersons { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iResFormDefaultAdults { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string bDorm { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string bAllowOverBooking { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iSort { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string dtMin2DaysType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iWuBookRoomId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iWuBookQty { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string sName_1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string sResFormName { get; set; }

        /// <summary>
        /// This is text too; any arithmetic on it needs an explicit parse with a suitable culture.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string cPropertyOwnerPercent { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iSIPriceMirror { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string bHide { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iTixAttractionId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iTixBoardBase { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string sColor { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string bMngByBed { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string bExcStat { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iItemBranchId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string iFacility_Flag { get; set; }

        /// <summary>
        /// Write-only: there is no getter, so reading sub["sName"] does not compile. The name must
        /// match a public property exactly, case included, because GetProperty does a
        /// case-sensitive lookup. An unknown name makes GetProperty return null, and the SetValue
        /// call then throws NullReferenceException. The value must already be a string or null,
        /// because SetValue does not convert and every property is a string; passing an int such as
        /// 5 throws ArgumentException. Example: sub["iQty"] = "3" sets iQty to "3".
        /// </summary>
        public object this[string Prop]
        {
            set
            {
                typeof(SubItem).GetProperty(Prop).SetValue(this, value);
            }
        }
    }
}
