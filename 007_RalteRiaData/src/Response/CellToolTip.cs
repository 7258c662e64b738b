/*
 * Tooltip model nested three deep: a tooltip holds sections, and each section holds header/value
 * lines.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class CellToolTip_Line
    {
        public string Header;
        public string Value;
    }

    public class CellToolTip_Section
    {
        public List<CellToolTip_Line> Lines;
    }

    public class CellToolTip
    {
        public List<CellToolTip_Section> Sections;
    }
}
