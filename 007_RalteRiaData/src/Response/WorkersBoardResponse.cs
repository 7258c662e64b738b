/*
 * Workers-board payload built like the activities board: one row per worker, shared column
 * headers, and warnings.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class WorkersBoardResponse : BaseResponse
    {
        public List<CWorkersBoard_LineHeader> Result { get; set; }
        public List<BCActvBoard_Header> Header { get; set; }
        public List<string> Warnings { get; set; }
    }
}
