/*
 * Shapes for inspecting the collector's work. Paged queries and rows cover analysed collection
 * records and collection cycles. The replay types handle one date: a request, a preview of what
 * replaying it would read and replace, and the result it produced.
 */
using System;

namespace CncModels.Dto.CollectLog
{
    public class CollectAnalysisQuery : PageQuery
    {
        public int? CollectAddressId { get; set; }
        public int? MachineId { get; set; }
        public string DeviceCode { get; set; }
        public string Status { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class CollectAnalysisListItem
    {
        public long Id { get; set; }
        public long RawLogId { get; set; }
        public int? CollectAddressId { get; set; }
        public int? MachineId { get; set; }
        public string DeviceCode { get; set; }
        public DateTime CollectTime { get; set; }
        public string Status { get; set; }
        public string ProgramName { get; set; }
        /// <summary>
        /// Nullable, because an analysis row may carry no part count.
        /// </summary>
        public int? PartCount { get; set; }
        public string AlarmCode { get; set; }
    }

    public class CollectAnalysisDetail : CollectAnalysisListItem
    {
        public string AlarmMessage { get; set; }
        /// <summary>
        /// Only the detail carries the alarm text and the raw JSON; list rows stop at AlarmCode.
        /// </summary>
        public string RawJson { get; set; }
    }

    public class CollectCycleQuery : PageQuery
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class CollectCycleListItem
    {
        public long Id { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Null while a cycle has no recorded end.
        /// </summary>
        public DateTime? EndTime { get; set; }
        public int AddressCount { get; set; }
        public int SuccessCount { get; set; }
        public int FailCount { get; set; }
        public string Message { get; set; }
    }

    public class ReplayRequest
    {
        public DateTime Date { get; set; }
    }

    /// <summary>What executing the replay of a date would read and replace.</summary>
    public class ReplayPreview
    {
        public DateTime Date { get; set; }
        public int AnalysisCount { get; set; }
        public int MachineCount { get; set; }
        /// <summary>
        /// The Existing counts are the stored rows the replay would replace; AnalysisCount and
        /// MachineCount describe what it would read.
        /// </summary>
        public int ExistingDailyCount { get; set; }
        public int ExistingSegmentCount { get; set; }
    }

    public class ReplayResult
    {
        public DateTime Date { get; set; }
        public int AnalysisCount { get; set; }
        public int DailyCount { get; set; }
        public int SegmentCount { get; set; }
        /// <summary>
        /// A long, because it sums many int quantities and the total can pass the int range.
        /// </summary>
        public long TotalQuantity { get; set; }
    }
}
