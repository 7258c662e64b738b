/*
 * Returns a list of MyKeyValue entries on top of BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class lstMyKeyValueResponse : BaseResponse
    {
        public System.Collections.Generic.List<Entity.MyKeyValue> Values { get; set; }
    }
}
