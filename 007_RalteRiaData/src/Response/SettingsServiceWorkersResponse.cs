/*
 * Returns a list of service workers on top of BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class SettingsServiceWorkersResponse: BaseResponse
    {
        public System.Collections.Generic.List<Entity.Worker> Workers { get; set; }
    }
}
