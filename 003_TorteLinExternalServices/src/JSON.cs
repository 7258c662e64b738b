/*
 * Static helpers that convert timing sessions, timing lists and arbitrary objects to and from JSON
 * text, each by calling Newtonsoft.Json's JsonConvert directly with default settings.
 */
using RalteRia.Data.Entity;
using System;
using System.Collections.Generic;

namespace TorteLin.External.Services
{
    public class JSON
    {
        public static TimingSession ToTimingSession(string Json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<TimingSession>(Json);
        }

        public static string ToJson(TimingSession Session)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(Session);
        }

        /// <summary>
        /// The TimingSession overload is chosen when the argument's static type is TimingSession;
        /// both overloads give the same JsonConvert output.
        /// </summary>
        public static string ToJson(object Object)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(Object);
        }

        public static List<Timing> ToTimings(string Json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Timing>>(Json);
        }
    }
}
