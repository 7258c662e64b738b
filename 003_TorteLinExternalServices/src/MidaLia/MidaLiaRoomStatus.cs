/*
 * Sends a RoomStatus to the remote InsUpdRoomStatus method as URL-encoded JSON in the
 * RoomStatusAsJson form field, through the inherited Post, and returns the integer reply.
 */
using RalteRia.Data.Entity;
using EldeTro;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaRoomStatus : MidaLia
    {
        public int Upsert(RoomStatus RoomStatus, CancellationToken CancellationToken)
        {
            string RoomStatusAsJson = JsonConvert.SerializeObject(RoomStatus);
            var resp = Post("InsUpdRoomStatus",
                new StringContent(string.Format("RoomStatusAsJson={0}", WebUtility.UrlEncode(RoomStatusAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            // Failure gives 0, the same value a successful reply of 0 would return.
            return 0;
        }
    }
}
