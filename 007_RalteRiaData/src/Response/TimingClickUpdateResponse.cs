/*
 * Two Timing lists, Timings and MyTimings, returned after a timing click update, without
 * BaseResponse.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class TimingClickUpdateResponse
    {
        public System.Collections.Generic.List<Entity.Timing> Timings { get; set; }
        public System.Collections.Generic.List<Entity.Timing> MyTimings { get; set; }
    }
}
