using RalteRia.Data.Entity;
using System;
using System.Collections.Generic;

namespace TorteLin.External.Services
{
    public class JSON
    {
        public static TimingSession ToTimingSession(string Json)
        {
            TimingSession _result = Newtonsoft.Json.JsonConvert.DeserializeObject<TimingSession>(Json);
            return _result;
        }

        public static string ToJson(TimingSession Session)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(Session);
        }

        public static string ToJson(object Object)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(Object);
        }

        public static List<Timing> ToTimings(string Json)
        {
            List<Timing> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Timing>>(Json);
            return list;
        }
    }
}
