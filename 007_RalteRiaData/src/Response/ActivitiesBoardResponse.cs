/*
 * Activities-board payload: line groups with their rows in Result, column headers in Header, and
 * any warnings raised while building the board.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class ActivitiesBoardResponse : BaseResponse
    {
        public List<BCActvBoardLineHeader> Result { get; set; }
        public List<BCActvBoard_Header> Header { get; set; }
        public List<string> Warnings { get; set; }
    }
}
