/*
 * Holds plain parameter records and a three-level settings layout with no behaviour. A
 * CSettingsPage holds sections, each section holds groups, and each group holds bxItemParam_Gui
 * entries. The nested lists start empty, not null, so callers can add to them at once.
 */
using System;
using System.Collections.Generic;
using RalteRia.Data;

namespace RalteRia.Data.Types
{
    public class CItemParam
    {
        public Int16 iItemId;
        public string sParam;
        public string sValue;
    }
    public class bxItemParam_Gui
    {
        public Int16 iItemId;
        public string sParam;
        public string sValue;
        public int ieItemParam_PerWhat;
        public int ieItemParam_Type;
        public Int16 iLang;
        public string H1;
        /// <summary>
        /// Starts as an empty string, while the other string fields start null.
        /// </summary>
        public string sPecialParam = "";
        public string sRemark;
        public int ieUserPermission;

        /// <summary>
        /// Unlike the settings lists, this list starts null.
        /// </summary>
        public List<RalteRia.Data.Entity.MyKeyValue> Options;
        public int iStatusTypesCode;
    }




    public class CSettingsPage
    {
        public string H1;
        public List<CSettingsSection> Sections = new List<CSettingsSection>();
    }

    public class CSettingsSection
    {
        public string H1;
        public string sRemark;
        public List<CSettingsGroup> Groups = new List<CSettingsGroup>();
    }

    public class CSettingsGroup
    {
        public string H1;
        public string sRemark;
        public List<bxItemParam_Gui> Params = new List<bxItemParam_Gui>();
    }
}
