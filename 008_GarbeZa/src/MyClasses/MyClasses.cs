using System;
using System.Collections.Generic;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// Marks whether a node is the start or the end of a span, or neither.
    /// </summary>
    public enum eStartEndMark_t { NONE, START, END }

    public interface IColumn
    {
        /// <summary>
        /// column name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// column html
        /// </summary>
        string Html { get; }

        /// <summary>
        /// text will display in header
        /// </summary>
        string Header { get; }
    }

    public interface IRow
    {
        /// <summary>
        /// row columns
        /// </summary>
        List<IColumn> Columns { get; }
    }

    public interface ISelection
    {
        /// <summary>
        /// selection rows
        /// </summary>
        List<IRow> Rows { get; }
    }

    /// <summary>
    /// One worker's scheduled span, from dtStart to dtEnd.
    /// </summary>
    public struct WorkerScheduleNode
    {
        public int iWorkerId;
        public DateTime dtStart;
        public DateTime dtEnd;
    }
}
