/*
 * Converts a list of table definitions to and from text. Records are joined by '~', and each holds
 * item id, table id, name, sort order and active flag separated by ';'. Parsing rebuilds both the
 * table list and a parallel list of table ids, and name lookup goes through that id list to find
 * the position in the table list. Records that fail to parse are dropped without error.
 */
using System;

namespace GarbeZa {
    public class CCashRegister_Table {
        public short iItemId;
        public short iTableId;
        public string sTableName="";
        public short iSort;
        public bool bActive=true;
    
        public override string ToString() {
            return
                iItemId.ToString() + ";" +
                iTableId.ToString() + ";" +
                sTableName + ";" +
                iSort.ToString() + ";" +
                bActive.ToString();
        }

        /// <summary>
        /// Throws if fewer than five fields are present or if a number or flag does not parse; a
        /// name that contains ';' shifts every later field.
        /// </summary>
        public void FromString(String sValue) {
            String[] s;
            int iCtr = 0;

            s = sValue.Split(Convert.ToChar(";"));

            iCtr = 0;

            iItemId = Convert.ToInt16(s[iCtr++]);
            iTableId = Convert.ToInt16(s[iCtr++]);
            sTableName = s[iCtr++];
            iSort = Convert.ToInt16(s[iCtr++]);
            bActive = Convert.ToBoolean(s[iCtr++]);
        }





    }


    public class CCashRegister_TablesSettings {
        public System.Collections.ArrayList lstTables;
        public System.Collections.ArrayList lstTablesIndex;

        private CCashRegister_Table Table;

        public string GetTableName(short iTableId) {
            // The index holds boxed short values in the same order as lstTables. An id that is not
            // present gives -1, and indexing lstTables with -1 then throws
            // ArgumentOutOfRangeException.
            int idx = lstTablesIndex.IndexOf(iTableId);
            return ((CCashRegister_Table)lstTables[idx]).sTableName;
        }


        public void FromString(String sValue) {
            String[] s;

            if (sValue == null) { sValue = ""; }

            if (lstTables == null) {
                lstTables = new System.Collections.ArrayList();
                lstTablesIndex = new System.Collections.ArrayList();
            }
            else {
                lstTables.Clear();
                lstTablesIndex.Clear();
            }

            // A null or empty input splits into one empty record, which fails to parse and is
            // skipped, so both lists end up empty.
            s = sValue.Split(Convert.ToChar("~"));

            for (int i = 0; i < s.Length; i++) {
                try {
                    Table = new CCashRegister_Table();
                    Table.FromString(s[i]);

                    lstTables.Add(Table);
                    lstTablesIndex.Add(Table.iTableId);
                }
                catch {
                }

            }
        }

        public override string ToString() {
            String sRet = "";
            CCashRegister_Table c;
            for (int i = 0; lstTables != null && i < lstTables.Count; i++) {
                c = (CCashRegister_Table)lstTables[i];
                if (i > 0) { sRet += "~"; }
                sRet += c.ToString();
            }

            return sRet;
        }
    }
}
