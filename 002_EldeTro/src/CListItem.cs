/*
 * List entry holding text and a string key defaulting to "-1".
 */
namespace EldeTro{
    public class CListItem{
        public string sKey = "-1";
        public string sText = "";

        public CListItem(){
        }
    }
}
