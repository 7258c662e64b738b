/*
 * Asks the remote CancelReservation211 method to cancel a reservation item and reports whether it
 * answered true. The item, order and token values are inherited. LineType, UserId, UpdateBy and
 * SaveHistory must be set on this object before Cancel is called.
 */
using RalteRia.Data.Entity;
using EldeTro;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaCancelPreviousReservation : MidaLia
    {
		public short LineType { get; set; }
		public int UserId { get; set; }
		public int UpdateBy { get; set; }
		public bool SaveHistory { get; set; }

		public bool Cancel(CancellationToken CancellationToken)
        {
			const string WebMethod = "CancelReservation211";
			// The arguments fill the placeholders in order, and string.Format writes booleans as
			// True or False, so bLocalHost is always sent as False.
			const string ParamsFormat = "bLocalHost={0}&iItemId={1}&sToken={2}&iResItemId={3}&iOrderId={4}&iLineType={5}&iUserId={6}&iUpdateby={7}&bSaveHistory={8}";

			var resp = Post(WebMethod,
                new StringContent(
					                    string.Format(ParamsFormat, false, ItemId, Uri.EscapeDataString(Token ?? ""), ResItemId, OrderId, LineType, UserId, UpdateBy, SaveHistory), 
					                    Encoding.UTF8, 
					                    "application/x-www-form-urlencoded"), 
					                    CancellationToken);

            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var EzS = new EzSerializer<StringResponse>();
                var obj = EzS.Deserialize(r) as StringResponse;
                var bCancelled = false;
                try
                {
                    bCancelled = Convert.ToBoolean(obj.Value);
                }
                catch
                {
                    return false;
                }
                return bCancelled;
            }

            return false;
        }
    }
}
