/*
 * Data shape for a balance request: a wrapper around a Request holding a terminal and a search
 * string.
 */
namespace TorteLin.External.Services.Dts
{
    public class DtsGetBalanceRequest
    {
        public Request Request { get; set; }
    }

    public class Request
    {
        public string ForeignTerminal { get; set; }

        public string SearchString { get; set; }
    }
}
