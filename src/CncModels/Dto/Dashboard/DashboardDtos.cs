/*
 * Result shapes of DashboardRepository: a one-row summary of counts with today's and yesterday's
 * quantities, ranked items with a quantity, and machine counts per status.
 */
namespace CncModels.Dto.Dashboard
{
    public class DashboardSummaryResponse
    {
        public long TodayQuantity { get; set; }
        public long YesterdayQuantity { get; set; }
        public int MachineCount { get; set; }
        public int RunningCount { get; set; }
        public int UnresolvedAlertCount { get; set; }
        public int WorkerCount { get; set; }
        public int WorkshopCount { get; set; }
    }

    /// <summary>A workshop, machine, worker or program with its quantity; Percentage only in distributions.</summary>
    public class RankItem
    {
        /// <summary>
        /// Null in program ranks, which group by ProgramName and select no id.
        /// </summary>
        public int? Id { get; set; }
        public string Name { get; set; }
        public long Quantity { get; set; }
        public decimal? Percentage { get; set; }
    }

    public class StatusCountItem
    {
        /// <summary>
        /// Set to 'offline' for enabled machines that have no MachineStatus row.
        /// </summary>
        public string Status { get; set; }
        public int Count { get; set; }
    }
}
