/*
 * Groups a department id, three strings and a list of EngineExtra_Light items. Copying this struct
 * copies the list reference, not the list.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Types
{
    public struct EngineDept
    {
        public int iDeptId;
        public string sName;
        public string sDesc;
        public string sPic;
        public List<EngineExtra_Light> Extras;
    }
}
