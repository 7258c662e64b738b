/*
 * Delivers a notification to an outside web hook on a background task and reports the outcome back
 * through the IHooker set on the instance. TryPost builds an OrderHook from three fields of
 * Notification, serializes it to JSON and posts it to Notification.Url with a one-minute timeout.
 * A 200 reply calls HookerPostSuccess with LineId. Any other status, a network error or a setup
 * error calls HookerPostFail with LineId and the notification. The static helpers convert
 * notifications and orders to and from JSON.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace TorteLin.External.Services.Hooker
{
    public class ExternalHooker
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled on first use by the OneMin getter.
        /// </summary>
        private static TimeSpan _OneMin;

        /// <summary>
        /// Must be set before TryPost, because every outcome is reported only through this object.
        /// </summary>
        public IHooker Hooker { get; set; }
        public RalteRia.Data.Entity.SelfNotification Notification { get; set; }
        /// <summary>
        /// Handed back unchanged to both callbacks so the caller can match the result to its own
        /// record.
        /// </summary>
        public long LineId { get; set; }

        /// <summary>
        /// Running on its own task
        /// </summary>
        public void TryPost()
        {
            // TryPost returns at once. Exceptions never reach the caller; they end in one of the
            // HookerPostFail calls below.
            Task.Run(() =>
            {
                try
                {
                    // Only ItemId, OrderId and Type are sent. Notification.Url only picks the
                    // target.
                    var order = new OrderHook
                    {
                        ItemId = Notification.ItemId,
                        OrderId = Notification.OrderId,
                        Type = Notification.Type
                    };

                    var json = JsonConvert.SerializeObject(order);
                    var uri = Notification.Url;

                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
                    {
                        request.Content = new StringContent(json, Encoding.UTF8, "application/x-www-form-urlencoded");//not JSON!!!

                        using (HttpClient httpClient = new HttpClient())
                        {
                            httpClient.Timeout = OneMin;

                            // Process-wide setting; it affects every connection made by the
                            // application.
                            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                            try
                            {
                                // Blocks the worker thread until the reply arrives or the
                                // one-minute timeout throws. A timeout lands in the catch below.
                                var response = httpClient.SendAsync(request).Result;

                                // Only 200 counts as success, so other 2xx codes such as 204 are
                                // reported as failures.
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    Hooker.HookerPostSuccess(LineId);
                                    return;
                                }

                                _log.Debug($"Web Hook failed:\n[{response.RequestMessage.ToString()}]");

                                // Routes a non-200 reply into the same catch as network errors, so
                                // both paths call HookerPostFail once.
                                throw new Exception();
                            }
                            catch
                            {
                                Hooker.HookerPostFail(LineId, Notification);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Covers failures before the send, such as a null Notification or a URL the
                    // request cannot be built from.
                    this.Hooker.HookerPostFail(LineId, Notification);
                }
            });
        }

        public static RalteRia.Data.Entity.SelfNotification FromJson(string Notification)
        {
            return JsonConvert.DeserializeObject<RalteRia.Data.Entity.SelfNotification>(Notification);
        }

        public static string ToJson(RalteRia.Data.Entity.SelfNotification Notification)
        {
            return JsonConvert.SerializeObject(Notification);
        }

        public static OrderHook ToOrder(string Json)
        {
            return JsonConvert.DeserializeObject<OrderHook>(Json);
        }

        private static TimeSpan OneMin
        {
            get
            {
                // An unset static TimeSpan equals TimeSpan.Zero, so the first read sets it to one
                // minute.
                if (_OneMin == TimeSpan.Zero)
                {
                    _OneMin = TimeSpan.FromMinutes(1);
                }

                return _OneMin;
            }
        }
    }

    public class OrderHook
    {
        /// <summary>
        /// A 16-bit value, so item ids outside -32768..32767 cannot be carried in this payload.
        /// </summary>
        public Int16 ItemId { get; set; }
        public int OrderId { get; set; }
        public string Type { get; set; }
    }
}
