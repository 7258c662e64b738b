/*
 * A settable string key paired with a settable string value; both start null.
 */
namespace RalteRia.Data.Entity
{
    public class MyKeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
