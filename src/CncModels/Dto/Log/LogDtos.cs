/*
 * A paged filter for system log entries by level, keyword and date range, and the row returned for
 * each entry, including the logger name and any exception text.
 */
using System;

namespace CncModels.Dto.Log
{
    public class SystemLogQuery : PageQuery
    {
        public string Level { get; set; }
        public string Keyword { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class SystemLogListItem
    {
        public long Id { get; set; }
        public DateTime LogTime { get; set; }
        public string Level { get; set; }
        public string Logger { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
    }
}
