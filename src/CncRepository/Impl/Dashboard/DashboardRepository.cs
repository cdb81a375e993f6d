/*
 * Each summary or ranking method runs one read-only query over the business database. GetTrend and
 * GetRecentAlerts instead delegate to DailyProductionRepository and AlertRepository, created on
 * the same connection string. Rankings sum DailyProduction or ProductionSegment quantities over an
 * inclusive BETWEEN range and keep the first top rows; ascending returns the lowest producers
 * instead of the highest.
 */
using System;
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Dto.Alert;
using CncModels.Dto.Dashboard;
using CncModels.Dto.Production;

namespace CncRepository.Impl.Dashboard
{
    /// <summary>Statistics of the business database for the admin dashboard and the wall screen.</summary>
    public class DashboardRepository : DbHelper
    {
        public DashboardRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Each figure is a scalar subquery, so one row comes back. CAST AS SIGNED gives a 64-bit
        /// sum for the long properties, and COALESCE yields 0 on a day with no rows.
        /// </summary>
        public DashboardSummaryResponse GetSummary(DateTime today) => First<DashboardSummaryResponse>(
            @"SELECT (SELECT CAST(COALESCE(SUM(Quantity), 0) AS SIGNED) FROM DailyProduction WHERE ProductionDate = @today) AS TodayQuantity,
              (SELECT CAST(COALESCE(SUM(Quantity), 0) AS SIGNED) FROM DailyProduction WHERE ProductionDate = @yesterday) AS YesterdayQuantity,
              (SELECT COUNT(*) FROM Machine WHERE IsEnabled = 1) AS MachineCount,
              (SELECT COUNT(*) FROM Machine m JOIN MachineStatus s ON s.MachineId = m.Id WHERE m.IsEnabled = 1 AND s.Status = 'running') AS RunningCount,
              (SELECT COUNT(*) FROM Alert WHERE IsResolved = 0) AS UnresolvedAlertCount,
              (SELECT COUNT(*) FROM Worker WHERE IsEnabled = 1) AS WorkerCount,
              (SELECT COUNT(*) FROM Workshop WHERE IsEnabled = 1) AS WorkshopCount",
            new { today, yesterday = today.AddDays(-1) });

        /// <summary>
        /// The date condition sits in the LEFT JOIN's ON rather than in WHERE, so an enabled
        /// workshop with no production in range still appears with 0.
        /// </summary>
        public List<RankItem> GetWorkshopProduction(DateTime start, DateTime end) => Query<RankItem>(
            @"SELECT w.Id, w.Name, CAST(COALESCE(SUM(d.Quantity), 0) AS SIGNED) AS Quantity FROM Workshop w
              LEFT JOIN DailyProduction d ON d.WorkshopId = w.Id AND d.ProductionDate BETWEEN @start AND @end
              WHERE w.IsEnabled = 1 GROUP BY w.Id, w.Name ORDER BY Quantity DESC, w.Id", new { start, end });

        /// <summary>Enabled machines by quantity, those without production counted as 0.</summary>
        public List<RankItem> GetMachineRank(DateTime start, DateTime end, int top, bool ascending) => Query<RankItem>(
            $@"SELECT m.Id, COALESCE(m.Name, m.DeviceCode) AS Name, CAST(COALESCE(SUM(d.Quantity), 0) AS SIGNED) AS Quantity FROM Machine m
               LEFT JOIN DailyProduction d ON d.MachineId = m.Id AND d.ProductionDate BETWEEN @start AND @end WHERE m.IsEnabled = 1
               GROUP BY m.Id, m.Name, m.DeviceCode ORDER BY Quantity {Direction(ascending)}, m.Id LIMIT @top", new { start, end, top });

        /// <summary>
        /// Direction inserts only ASC or DESC, and k.Id breaks ties. With top 3 and ascending true,
        /// the three lowest producers come back, idle workers at 0 first.
        /// </summary>
        public List<RankItem> GetWorkerRank(DateTime start, DateTime end, int top, bool ascending) => Query<RankItem>(
            $@"SELECT k.Id, k.Name, CAST(COALESCE(SUM(d.Quantity), 0) AS SIGNED) AS Quantity FROM Worker k
               LEFT JOIN DailyProduction d ON d.WorkerId = k.Id AND d.ProductionDate BETWEEN @start AND @end WHERE k.IsEnabled = 1
               GROUP BY k.Id, k.Name ORDER BY Quantity {Direction(ascending)}, k.Id LIMIT @top", new { start, end, top });

        /// <summary>
        /// Reads ProductionSegment without a join, so only programs with segments in range appear,
        /// and a null ProgramName forms its own group.
        /// </summary>
        public List<RankItem> GetProgramRank(DateTime start, DateTime end, int top, bool ascending) => Query<RankItem>(
            $@"SELECT ProgramName AS Name, CAST(SUM(Quantity) AS SIGNED) AS Quantity FROM ProductionSegment
               WHERE ProductionDate BETWEEN @start AND @end GROUP BY ProgramName ORDER BY Quantity {Direction(ascending)}, ProgramName LIMIT @top",
            new { start, end, top });

        /// <summary>
        /// The GROUP BY repeats the COALESCE, so machines without a status row share one 'offline'
        /// bucket with machines whose stored status is 'offline'.
        /// </summary>
        public List<StatusCountItem> GetMachineStatusDistribution() => Query<StatusCountItem>(
            @"SELECT COALESCE(s.Status, 'offline') AS Status, COUNT(*) AS Count FROM Machine m
              LEFT JOIN MachineStatus s ON s.MachineId = m.Id WHERE m.IsEnabled = 1 GROUP BY COALESCE(s.Status, 'offline') ORDER BY Count DESC");

        public List<ProductionTrendItem> GetTrend(int days) => new CncRepository.Impl.DailyProductionRepository(_connectionString).GetTrend(null, null, days);

        /// <summary>
        /// Uses AlertRepository's paging with IsResolved = 0 and the default page 1, giving the
        /// newest count unresolved alerts. A count below 1 becomes 20 in Paged.
        /// </summary>
        public List<AlertListItem> GetRecentAlerts(int count) =>
            new CncRepository.Impl.AlertRepository(_connectionString).GetList(new AlertQuery { IsResolved = 0, PageSize = count }).Items;

        private static string Direction(bool ascending) => ascending ? "ASC" : "DESC";
    }
}
