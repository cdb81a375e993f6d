/*
 * Shapes for production reporting. A paged query filters by date range, workshop, machine and
 * worker. Daily rows are per machine with workshop and worker names. The file also holds
 * summaries; per-machine, per-worker and per-program totals; a daily trend; timed program
 * segments; and a request to change one recorded quantity with a reason.
 */
using System;

namespace CncModels.Dto.Production
{
    public class ProductionQuery : PageQuery
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? WorkshopId { get; set; }
        public int? MachineId { get; set; }
        public int? WorkerId { get; set; }
    }

    public class DailyProductionListItem
    {
        public int Id { get; set; }
        /// <summary>
        /// DashboardRepository matches DailyProduction.ProductionDate with = and BETWEEN, so rows
        /// are selected by whole day.
        /// </summary>
        public DateTime ProductionDate { get; set; }
        public int MachineId { get; set; }
        public string MachineName { get; set; }
        public string DeviceCode { get; set; }
        public int? WorkshopId { get; set; }
        public string WorkshopName { get; set; }
        public int? WorkerId { get; set; }
        public string WorkerName { get; set; }
        /// <summary>
        /// An int per row, while the totals below are long because their sums can pass the int
        /// range.
        /// </summary>
        public int Quantity { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    public class DailySummaryResponse
    {
        public long TotalQuantity { get; set; }
        public int RecordCount { get; set; }
        public int MachineCount { get; set; }
        public int WorkerCount { get; set; }
        public int DayCount { get; set; }
    }

    public class ProductionAdjustRequest
    {
        public int RecordId { get; set; }
        /// <summary>
        /// Nullable, so a request without a quantity arrives as null rather than as 0.
        /// </summary>
        public int? NewQuantity { get; set; }
        public string Reason { get; set; }
    }

    public class MachineProductionSummaryResponse
    {
        public long TotalQuantity { get; set; }
        public int MachineCount { get; set; }
        /// <summary>
        /// A decimal, so an average keeps its fraction: 7 pieces over 2 machines gives 3.5.
        /// </summary>
        public decimal AvgQuantity { get; set; }
    }

    public class WorkerProductionSummaryResponse
    {
        public long TotalQuantity { get; set; }
        public int WorkerCount { get; set; }
        public decimal AvgQuantity { get; set; }
    }

    public class ProgramProductionSummaryResponse
    {
        public long TotalQuantity { get; set; }
        public int ProgramCount { get; set; }
        public int SegmentCount { get; set; }
    }

    public class MachineProductionItem
    {
        public int MachineId { get; set; }
        public string MachineName { get; set; }
        public string DeviceCode { get; set; }
        public string WorkshopName { get; set; }
        public long Quantity { get; set; }
        public int DayCount { get; set; }
    }

    public class WorkerProductionItem
    {
        public int WorkerId { get; set; }
        public string WorkerName { get; set; }
        public string WorkerCode { get; set; }
        public long Quantity { get; set; }
        public int MachineCount { get; set; }
        public int DayCount { get; set; }
    }

    public class ProgramProductionItem
    {
        public string ProgramName { get; set; }
        public long Quantity { get; set; }
        public int SegmentCount { get; set; }
        public int MachineCount { get; set; }
    }

    /// <summary>One day's quantity, dated yyyy-MM-dd.</summary>
    public class ProductionTrendItem
    {
        public string Date { get; set; }
        public long Quantity { get; set; }
    }

    public class ProductionSegmentItem
    {
        public int MachineId { get; set; }
        public string MachineName { get; set; }
        public string ProgramName { get; set; }
        /// <summary>
        /// StartTime and EndTime are not nullable, unlike CollectCycleListItem.EndTime, so every
        /// segment carries both ends.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Quantity { get; set; }
    }
}
