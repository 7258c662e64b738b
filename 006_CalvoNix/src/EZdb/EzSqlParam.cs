/*
 * Holds one SQL parameter's type, value and name; History builds an array of these for
 * mdb.ExecuteSQL, which binds each one by its name.
 */
using System.Data;

namespace EZdb
{
    /// <summary>A named parameter for CMdb.Fill.</summary>
    public class EzSqlParam
    {
        public SqlDbType eType;
        public object oValue;
        public string sName;

        public EzSqlParam(SqlDbType a_eType, object a_oValue, string a_sName)
        {
            eType = a_eType;
            oValue = a_oValue;
            sName = a_sName;
        }
    }
}
