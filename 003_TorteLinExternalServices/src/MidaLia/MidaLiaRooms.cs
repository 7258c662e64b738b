/*
 * Drives the remote room operations: exchange, move, park, split and merge. Each method serializes
 * its argument to JSON, URL-encodes it into one named form field and posts it through the
 * inherited Post. It reads the result only when the inherited Ok is true. Integer replies arrive
 * in IntResponse, while the move reply is a StringResponse whose text is JSON for MoveRoomResults.
 * Failures return -1, or a MoveRoomResults with LineId -1, and each overload without a token
 * differs only in not passing one to Post.
 */
using RalteRia.Data;
using RalteRia.Data.Entity;
using RalteRia.Data.Response;
using EldeTro;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaRooms : MidaLia
    {
        /// <summary>
        /// Returns the service's integer, or -1 on failure, so a genuine reply of -1 reads as a
        /// failure.
        /// </summary>
        public int Exchange(ExchangeBetweenRooms Exchange, CancellationToken CancellationToken)
        {
            string ExchangeAsJson = JsonConvert.SerializeObject(Exchange);
            // WebUtility.UrlEncode turns spaces into + and escapes & and =, so the whole JSON
            // stays one form value.
            var resp = Post("UpdReservationExchangeBetweenRoomsByLineId",
                new StringContent(string.Format("ExchangeAsJson={0}", WebUtility.UrlEncode(ExchangeAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                // Value is taken from the IntResponse mapping of the reply element's text.
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return -1;
        }

        public MoveRoomResults MoveByLine(MoveRoom MoveRoom, CancellationToken CancellationToken)
        {
            string MoveRoomAsJson = JsonConvert.SerializeObject(MoveRoom);
            // MoveByLine posts under MoveRoomAsJson, and the token-less overload below sends the
            // same request.
            var resp = Post("UpdReservationMoveRoomByLineIdMutexProtected",
                new StringContent(string.Format("MoveRoomAsJson={0}", WebUtility.UrlEncode(MoveRoomAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<StringResponse>().Deserialize(r) as StringResponse;
                // Value is JSON text, so this second parse builds the MoveRoomResults.
                return JsonConvert.DeserializeObject<MoveRoomResults>(obj.Value);
            }

            // Failure builds a result with LineId -1 rather than returning null, so callers test
            // LineId.
            return new MoveRoomResults() { LineId = -1 };
        }

        /// <summary>
        /// Same as the overload above but without a token, so the caller cannot cancel the call.
        /// </summary>
        public MoveRoomResults MoveByLine(MoveRoom MoveRoom)
        {
            string MoveRoomAsJson = JsonConvert.SerializeObject(MoveRoom);
            var resp = Post("UpdReservationMoveRoomByLineIdMutexProtected",
                new StringContent(string.Format("MoveRoomAsJson={0}", WebUtility.UrlEncode(MoveRoomAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"));
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<StringResponse>().Deserialize(r) as StringResponse;
                return JsonConvert.DeserializeObject<MoveRoomResults>(obj.Value);
            }

            return new MoveRoomResults() { LineId = -1 };
        }

        /// <summary>
        /// Park reuses the MoveRoom shape but posts it under ParkRoomAsJson to MoveRoomToParking,
        /// returning the integer reply or -1.
        /// </summary>
        public int Park(MoveRoom MoveRoom, CancellationToken CancellationToken)
        {
            string ParkRoomAsJson = JsonConvert.SerializeObject(MoveRoom);
            var resp = Post("MoveRoomToParking",
                new StringContent(string.Format("ParkRoomAsJson={0}", WebUtility.UrlEncode(ParkRoomAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return -1;
        }

        /// <summary>
        /// Split posts a SplitRoom under SplitRoomAsJson and returns the integer reply, or -1 when
        /// Ok is false.
        /// </summary>
        public int Split(SplitRoom Split, CancellationToken CancellationToken)
        {
            string SplitRoomAsJson = JsonConvert.SerializeObject(Split);
            var resp = Post("UpdReservationSplitRoomMutexProtected",
                new StringContent(string.Format("SplitRoomAsJson={0}", WebUtility.UrlEncode(SplitRoomAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return -1;
        }

        /// <summary>
        /// Token-less twin of Split above, with identical request and result handling.
        /// </summary>
        public int Split(SplitRoom Split)
        {
            string SplitRoomAsJson = JsonConvert.SerializeObject(Split);
            var resp = Post("UpdReservationSplitRoomMutexProtected",
                new StringContent(string.Format("SplitRoomAsJson={0}", WebUtility.UrlEncode(SplitRoomAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"));
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return -1;
        }

        /// <summary>
        /// Merge returns the integer the service replies with, unchanged, or -1 when Ok is false.
        /// </summary>
        public int Merge(MergeRoom Merge, CancellationToken CancellationToken)
        {
            string MergeRoomAsJson = JsonConvert.SerializeObject(Merge);
            var resp = Post("UpdReservationTryMergeRoom",
                new StringContent(string.Format("MergeRoomAsJson={0}", WebUtility.UrlEncode(MergeRoomAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return -1;
        }

        /// <summary>
        /// Token-less twin of Merge above.
        /// </summary>
        public int Merge(MergeRoom Merge)
        {
            string MergeRoomAsJson = JsonConvert.SerializeObject(Merge);
            var resp = Post("UpdReservationTryMergeRoom",
                new StringContent(string.Format("MergeRoomAsJson={0}", WebUtility.UrlEncode(MergeRoomAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"));
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return -1;
        }
    }
}
