/*
 * Sends reservation upserts and cancellations to the remote service and offers static helpers that
 * parse each payload type back from JSON. Upsert and Cancel serialize their argument, URL-encode
 * it into one form field and post it through the inherited Post. When Ok is true, they read the
 * reply into StringResponse, whose text is JSON for the typed response; on failure they build an
 * error response instead. The XML-mapped reply types at the end hold the text of a string, int or
 * short root element.
 */
using RalteRia.Data.Entity;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using EldeTro;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaUpsertReservation : MidaLia
    {
        public UpsertOrderResponse Upsert(Order Order, CancellationToken CancellationToken)
        {
            string OrderAsJson = JsonConvert.SerializeObject(Order);
            // The Order travels under the ReservationAsJson field, not under OrderAsJson.
            var resp = Post("UpsertReservation",
                new StringContent(string.Format("ReservationAsJson={0}", System.Net.WebUtility.UrlEncode(OrderAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<StringResponse>().Deserialize(r) as StringResponse;
                // Value is JSON text, so this second parse yields the service's own
                // UpsertOrderResponse.
                return JsonConvert.DeserializeObject<UpsertOrderResponse>(obj.Value);
            }

            // A failed call yields Ok false, Error 1 and a fixed message, so callers always get an
            // object.
            return new UpsertOrderResponse() { Ok = false, Error = 1, Message = "Internal service error" };
        }

        /// <summary>
        /// Each static helper is the inverse of a SerializeObject call; ToOrder, for one, rebuilds
        /// an Order from the JSON that Upsert sends.
        /// </summary>
        public static Order ToOrder(string OrderAsJson)
        {
            return JsonConvert.DeserializeObject<Order>(OrderAsJson);
        }

        public static DelClient ToClient(string ClientAsJson)
        {
            return JsonConvert.DeserializeObject<DelClient>(ClientAsJson);
        }

        public static TableRemark ToRemark(string RemarkAsJson)
        {
            return JsonConvert.DeserializeObject<TableRemark>(RemarkAsJson);
        }

        /// <summary>
        /// ToCancel parses an InternalCancelReservationRequest, the type Cancel posts under
        /// CancelAsJson, even though its parameter is named OrderAsJson.
        /// </summary>
        public static InternalCancelReservationRequest ToCancel(string OrderAsJson)
        {
            return JsonConvert.DeserializeObject<InternalCancelReservationRequest>(OrderAsJson);
        }

        public static ExchangeBetweenRooms ToExchangeBetweenRooms(string ExchangeAsJson)
        {
            return JsonConvert.DeserializeObject<ExchangeBetweenRooms>(ExchangeAsJson);
        }

        public static MoveRoom ToMoveRoom(string MoveRoomAsJson)
        {
            return JsonConvert.DeserializeObject<MoveRoom>(MoveRoomAsJson);
        }

        public static SplitRoom ToSplitRoom(string SplitRoomAsJson)
        {
            return JsonConvert.DeserializeObject<SplitRoom>(SplitRoomAsJson);
        }

        public static MergeRoom ToMergeRoom(string MergeRoomAsJson)
        {
            return JsonConvert.DeserializeObject<MergeRoom>(MergeRoomAsJson);
        }

        public static InsUpdTiming ToTiming(string TimingAsJson)
        {
            return JsonConvert.DeserializeObject<InsUpdTiming>(TimingAsJson);
        }

        public static UpsertTiming ToUpsertTiming(string UpsertTimingAsJson)
        {
            return JsonConvert.DeserializeObject<UpsertTiming>(UpsertTimingAsJson);
        }

        public static Advertiser ToAdvertiser(string AdvertiserAsJson)
        {
            return JsonConvert.DeserializeObject<Advertiser>(AdvertiserAsJson);
        }

        public static TableStatus ToTableStatus(string TableStatusAsJson)
        {
            return JsonConvert.DeserializeObject<TableStatus>(TableStatusAsJson);
        }

        /// <summary>
        /// ToAgent, ToHoliday, ToRoomStatus and ToTableStatus parse the same JSON shapes their
        /// upsert classes serialize.
        /// </summary>
        public static Agent ToAgent(string AgentAsJson)
        {
            return JsonConvert.DeserializeObject<Agent>(AgentAsJson);
        }

        public static Holiday ToHoliday(string HolidayAsJson)
        {
            return JsonConvert.DeserializeObject<Holiday>(HolidayAsJson);
        }

        public static RoomStatus ToRoomStatus(string RoomStatusAsJson)
        {
            return JsonConvert.DeserializeObject<RoomStatus>(RoomStatusAsJson);
        }

        /// <summary>
        /// Cancel mirrors Upsert: JSON under CancelAsJson goes to CancelReservation, and the string
        /// reply's Value is parsed into CancelReservationResponse.
        /// </summary>
        public CancelReservationResponse Cancel(InternalCancelReservationRequest Cancel, CancellationToken CancellationToken)
        {
            string CancelAsJson = JsonConvert.SerializeObject(Cancel);
            var resp = Post("CancelReservation",
                new StringContent(string.Format("CancelAsJson={0}", System.Net.WebUtility.UrlEncode(CancelAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<StringResponse>().Deserialize(r) as StringResponse;
                return JsonConvert.DeserializeObject<CancelReservationResponse>(obj.Value);
            }

            // Failure builds a response with Ok false and a fixed message rather than returning
            // null.
            return new CancelReservationResponse() { Ok = false, Message = "Internal service error" };
        }

        /// <summary>
        /// Sends the same request as above, but no cancellation token reaches Post.
        /// </summary>
        public CancelReservationResponse Cancel(InternalCancelReservationRequest Cancel)
        {
            string CancelAsJson = JsonConvert.SerializeObject(Cancel);
            var resp = Post("CancelReservation",
                new StringContent(string.Format("CancelAsJson={0}", System.Net.WebUtility.UrlEncode(CancelAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"));
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<StringResponse>().Deserialize(r) as StringResponse;
                return JsonConvert.DeserializeObject<CancelReservationResponse>(obj.Value);
            }

            return new CancelReservationResponse() { Ok = false, Message = "Internal service error" };
        }
    }

    /// <summary>
    /// Maps a reply whose root element is named string in the given namespace; XmlText puts the
    /// element's text into Value.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("string", Namespace = "http://www.service.example/")]
    public class StringResponse
    {
        [System.Xml.Serialization.XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// Same mapping for an int root, whose text must be a valid int.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("int", Namespace = "http://www.service.example/")]
    public class IntResponse
    {
        [System.Xml.Serialization.XmlText]
        public int Value { get; set; }
    }

    /// <summary>
    /// Same mapping for a short root, whose text must fit in the range -32768 to 32767.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("short", Namespace = "http://www.service.example/")]
    public class ShortResponse
    {
        [System.Xml.Serialization.XmlText]
        public short Value { get; set; }
    }

}
