/*
 * Translation result: a list of Dictionary entries and a list of Msg entries, both Entity types.
 */
using RalteRia.Data.Entity;

namespace RalteRia.Data.Response
{
    public class TranslateResponse: BaseResponse
    {
        public System.Collections.Generic.List<Dictionary> Values { get; set; }
        public System.Collections.Generic.List<Msg> Msgs { get; set; }
    }
}
