/*
 * Supplies dashboard and wall-screen data by forwarding to the dashboard repository. Date ranges
 * are first cut to whole days and sort strings turned into a boolean. GetProgramDistribution
 * computes percentage shares here. GetCollectorStatus combines the newest collector heartbeat with
 * the Windows service state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CncModels.Dto.Alert;
using CncModels.Dto.Dashboard;
using CncModels.Dto.Production;
using CncRepository.Impl.Dashboard;
using CncRepository.Impl.Log;
using CncRepository.Interface;
using CncService.Interface;

namespace CncService.Impl
{
    /// <summary>Dashboard and wall-screen figures; a missing date range means today.</summary>
    public class DashboardService : IDashboardService
    {
        /// <summary>Name of the collector's Windows service.</summary>
        private const string CollectorServiceName = "CncCollectorService";

        /// <summary>A heartbeat older than this means the collector is offline, whatever it last reported.</summary>
        private const int HeartbeatTimeoutSeconds = 120;

        private readonly DashboardRepository _dashboardRepository;
        private readonly CollectorHeartbeatRepository _heartbeatRepository;
        private readonly WindowsServiceChecker _serviceChecker;

        public DashboardService(DashboardRepository dashboardRepository, CollectorHeartbeatRepository heartbeatRepository,
            ISysConfigRepository sysConfigRepository, WindowsServiceChecker serviceChecker)
        {
            _dashboardRepository = dashboardRepository;
            _heartbeatRepository = heartbeatRepository;
            _serviceChecker = serviceChecker;
        }

        public DashboardSummaryResponse GetSummary() => _dashboardRepository.GetSummary(DateTime.Today);

        public List<RankItem> GetWorkshopProduction(DateTime? startDate, DateTime? endDate) =>
            _dashboardRepository.GetWorkshopProduction(Start(startDate), End(endDate));

        public List<RankItem> GetMachineRank(DateTime? startDate, DateTime? endDate, int top, string sortOrder = "desc") =>
            _dashboardRepository.GetMachineRank(Start(startDate), End(endDate), top, Ascending(sortOrder));

        public List<RankItem> GetWorkerRank(DateTime? startDate, DateTime? endDate, int top, string sortOrder = "desc") =>
            _dashboardRepository.GetWorkerRank(Start(startDate), End(endDate), top, Ascending(sortOrder));

        public List<RankItem> GetProgramRank(DateTime? startDate, DateTime? endDate, int top, string sortOrder = "desc") =>
            _dashboardRepository.GetProgramRank(Start(startDate), End(endDate), top, Ascending(sortOrder));

        /// <summary>The top programs with their share, in percent, of all programs' quantity in the range.</summary>
        public List<RankItem> GetProgramDistribution(DateTime? startDate, DateTime? endDate, int top)
        {
            // All programs are fetched, sorted descending, so the total covers every program and
            // not just the top ones. The top slice is then taken from that sorted list.
            var all = _dashboardRepository.GetProgramRank(Start(startDate), End(endDate), int.MaxValue, false);
            var total = all.Sum(p => p.Quantity);
            var list = all.Take(top).ToList();
            // Shares are of the full total, so the top items need not add up to 100: quantities
            // 60, 30 and 10 with top 2 give 60.00 and 30.00. A zero total gives 0 instead of
            // dividing by zero.
            list.ForEach(p => p.Percentage = total == 0 ? 0 : Math.Round(p.Quantity * 100m / total, 2));
            return list;
        }

        public List<ProductionTrendItem> GetProductionTrend(int days) => _dashboardRepository.GetTrend(days);

        public List<StatusCountItem> GetMachineStatusDistribution() => _dashboardRepository.GetMachineStatusDistribution();

        public List<AlertListItem> GetRecentAlerts(int count) => _dashboardRepository.GetRecentAlerts(count);

        /// <summary>
        /// status is what the newest heartbeat reports (running or stopped), "offline" when that
        /// heartbeat is stale and "unknown" without any; serviceStatus is the service manager's answer.
        /// </summary>
        public dynamic GetCollectorStatus()
        {
            var heartbeat = _heartbeatRepository.GetLatest();
            // Age is measured against local DateTime.Now, so HeartbeatTime must be stored in local
            // time. A heartbeat 150 seconds old reads offline even if it reported running; one 60
            // seconds old passes its own Status through.
            var status = heartbeat == null ? "unknown"
                : (DateTime.Now - heartbeat.HeartbeatTime).TotalSeconds > HeartbeatTimeoutSeconds ? "offline"
                : heartbeat.Status;
            // Returned as an anonymous object through dynamic, so callers see these property names
            // only at run time. The heartbeat fields are null when no heartbeat exists.
            return new
            {
                status,
                serviceStatus = _serviceChecker.GetStatus(CollectorServiceName),
                lastHeartbeat = heartbeat?.HeartbeatTime,
                hostName = heartbeat?.HostName,
                message = heartbeat?.Message
            };
        }

        /// <summary>
        /// Both ends default to today and drop the time of day, so an omitted range runs from
        /// today's midnight to today's midnight. How the end is bounded is left to the repository.
        /// </summary>
        private static DateTime Start(DateTime? startDate) => (startDate ?? DateTime.Today).Date;

        private static DateTime End(DateTime? endDate) => (endDate ?? DateTime.Today).Date;

        /// <summary>
        /// Only "asc", in any letter case, sorts ascending; null, empty or any other value means
        /// descending.
        /// </summary>
        private static bool Ascending(string sortOrder) => string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase);
    }
}
