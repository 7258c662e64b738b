/*
 * Holds the request and reply shapes for a phone-call service and a client that posts a call as
 * JSON to a configured URL. Send blocks and returns the parsed reply. SendAsync runs in the
 * background, stores the reply in _CallBox and then raises OnEzSentEvent. Result reads that same
 * field, so it holds a value only after the event has fired.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace TorteLin.External.Services.CallBox
{
    /// <summary>
    /// Properties are serialized under the names written here, so their lowercase form is the JSON
    /// key sent on the wire.
    /// </summary>
    public class CallBoxCall
    {
        public string account_id { get; set; }
        public string phone { get; set; }
        public string amount { get; set; }
        public string success { get; set; }
        public string error { get; set; }
        public string call_id { get; set; }
        public string item_id { get; set; }
        public string order_id { get; set; }
    }

    /// <summary>
    /// The success flag is kept as a string rather than a bool, so callers compare its text.
    /// </summary>
    public class CallBoxResponse
    {
        public string success { get; set; }
        public string error { get; set; }
        public string call_id { get; set; }
    }

    public class SimplePostCall
    {
        /// <summary>
        /// Read once per process, when the type is first used; a later settings change is not
        /// picked up.
        /// </summary>
        private static readonly string _Url = System.Configuration.ConfigurationManager.AppSettings["CallBox.Url"] ?? "https://scripts.callbox.example/app/global.php";

        public string Contact { get; set; }
        public Int16 Lang { get; set; }
        public Int16 ItemId { get; set; }
        public Int32 OrderId { get; set; }


        /// <summary>
        /// Holds the latest SendAsync reply, and each completed call overwrites it, so two
        /// overlapping sends leave only the reply that finished last.
        /// </summary>
        private CallBoxResponse _CallBox;
        public event EventHandler OnEzSentEvent;

        public CallBoxResponse Send(CallBoxCall Call)
        {
            using (var Http = new HttpClient())
            {
                var TheResult = Http.PostAsJsonAsync(_Url, Call);
                var Result = TheResult.Result;
                var Response = Result.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<CallBoxResponse>(Response);
            }
        }

        /// <summary>
        /// Async void: exceptions cannot be awaited by the caller. Completion is signalled only
        /// through OnEzSentEvent, after which Result holds the reply. A failed post is dropped and
        /// raises no event.
        /// </summary>
        public async void SendAsync(CallBoxCall Call)
        {
            try
            {
                using (var Http = new HttpClient())
                {
                    var TheResult = await Http.PostAsJsonAsync(_Url, Call);
                    var Response = TheResult.Content.ReadAsStringAsync().Result;

                    _CallBox = JsonConvert.DeserializeObject<CallBoxResponse>(Response);
                    // Raised only after _CallBox is assigned, so handlers can read Result
                    // directly.
                    this.OnEzSentEvent?.Invoke(this, new EventArgs());
                }
            }
            catch { }
        }


        public CallBoxResponse Result { get { return _CallBox; } }

    }
}
