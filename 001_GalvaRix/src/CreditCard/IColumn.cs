/*
 * A named column exposing its HTML content and a header string.
 */
using System.Web;

namespace GalvaRix.CreditCard
{
    public interface IColumn
    {
        string Name {get;}
        string Html {get;}
        string Header { get;}
    }
}
