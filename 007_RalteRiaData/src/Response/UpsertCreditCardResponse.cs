/*
 * Upsert credit card result; adds nothing to BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class UpsertCreditCardResponse : BaseResponse
    {
    }
}
