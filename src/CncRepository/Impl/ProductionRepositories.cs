/*
 * Queries over the production tables that the replay rebuilds: daily totals per machine, program
 * segments, and the record of manual adjustments. DailyProductionRepository builds its statements
 * from shared SELECT, FROM and WHERE constants, so the list, summary and grouped rankings all obey
 * the same ProductionQuery filters. GetTrend fills in days that have no rows in memory.
 * ProductionAdjustmentRepository stores old and new values against a target table and id, stamped
 * with the database time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CncModels.Db;
using CncModels.Dto;
using CncModels.Dto.Production;
using CncModels.Entity;
using CncRepository.Interface;

namespace CncRepository.Impl
{
    /// <summary>DailyProduction: one row per machine and day, rebuilt by the replay.</summary>
    public class DailyProductionRepository : DbHelper
    {
        /// <summary>
        /// The joined names come from Machine, Workshop and Worker. Through the LEFT JOINs in From,
        /// a daily row whose machine, workshop or worker is gone keeps null names.
        /// </summary>
        private const string Select = "SELECT d.*, m.Name AS MachineName, m.DeviceCode, w.Name AS WorkshopName, k.Name AS WorkerName";
        private const string From = @"FROM DailyProduction d LEFT JOIN Machine m ON m.Id = d.MachineId
            LEFT JOIN Workshop w ON w.Id = d.WorkshopId LEFT JOIN Worker k ON k.Id = d.WorkerId";
        /// <summary>
        /// Filter starts with a space and WHERE so it can follow either From or the bare table. It
        /// relies on the d alias, which both uses keep. Date bounds on ProductionDate are
        /// inclusive.
        /// </summary>
        private const string Filter = @" WHERE (@StartDate IS NULL OR d.ProductionDate >= @StartDate) AND (@EndDate IS NULL OR d.ProductionDate <= @EndDate)
            AND (@WorkshopId IS NULL OR d.WorkshopId = @WorkshopId) AND (@MachineId IS NULL OR d.MachineId = @MachineId)
            AND (@WorkerId IS NULL OR d.WorkerId = @WorkerId)";

        public DailyProductionRepository(string connectionString) : base(connectionString) { }

        public PagedResult<DailyProductionListItem> GetList(ProductionQuery q) =>
            Paged<DailyProductionListItem>(Select, From + Filter, "d.ProductionDate DESC, d.Id DESC", q, q.Page, q.PageSize);

        /// <summary>
        /// Summary over the same filter without joins. COALESCE turns the SUM of no rows into 0,
        /// and the CAST yields an integer instead of MySQL's decimal SUM result.
        /// </summary>
        public DailySummaryResponse GetSummary(ProductionQuery q) => First<DailySummaryResponse>(
            @"SELECT CAST(COALESCE(SUM(d.Quantity), 0) AS SIGNED) AS TotalQuantity, COUNT(*) AS RecordCount,
              COUNT(DISTINCT d.MachineId) AS MachineCount, COUNT(DISTINCT d.WorkerId) AS WorkerCount,
              COUNT(DISTINCT d.ProductionDate) AS DayCount FROM DailyProduction d" + Filter, q);

        public DailyProductionListItem GetById(int id) => First<DailyProductionListItem>($"{Select} {From} WHERE d.Id = @id", new { id });

        /// <summary>
        /// Overwrites the quantity and stamps UpdatedAt with the database clock.
        /// </summary>
        public void UpdateQuantity(int id, int quantity) =>
            Execute("UPDATE DailyProduction SET Quantity = @quantity, UpdatedAt = NOW() WHERE Id = @id", new { id, quantity });

        /// <summary>
        /// Ranks machines by summed quantity. MAX picks the single name per group so the
        /// non-grouped columns satisfy GROUP BY, and MachineId breaks ties in quantity.
        /// </summary>
        public List<MachineProductionItem> GetMachineList(ProductionQuery q) => Query<MachineProductionItem>(
            @"SELECT d.MachineId, MAX(m.Name) AS MachineName, MAX(m.DeviceCode) AS DeviceCode, MAX(w.Name) AS WorkshopName,
              SUM(d.Quantity) AS Quantity, COUNT(DISTINCT d.ProductionDate) AS DayCount " + From + Filter +
            " GROUP BY d.MachineId ORDER BY Quantity DESC, d.MachineId", q);

        /// <summary>
        /// Rows without a worker are dropped before grouping. Ranking and tie-break work as for
        /// machines.
        /// </summary>
        public List<WorkerProductionItem> GetWorkerList(ProductionQuery q) => Query<WorkerProductionItem>(
            @"SELECT d.WorkerId, MAX(k.Name) AS WorkerName, MAX(k.Code) AS WorkerCode, SUM(d.Quantity) AS Quantity,
              COUNT(DISTINCT d.MachineId) AS MachineCount, COUNT(DISTINCT d.ProductionDate) AS DayCount " + From + Filter +
            " AND d.WorkerId IS NOT NULL GROUP BY d.WorkerId ORDER BY Quantity DESC, d.WorkerId", q);

        /// <summary>Quantity per day for the last <paramref name="days"/> days up to today, 0 for days without rows.</summary>
        public List<ProductionTrendItem> GetTrend(int? machineId, int? workerId, int days)
        {
            // First day of the window. With days = 7 and today the 10th, from is the 4th, so the
            // 4th through the 10th make seven days.
            var from = DateTime.Today.AddDays(1 - days);
            // Per-day totals keyed by date. The GROUP BY yields one row per ProductionDate, so
            // ToDictionary meets no duplicate keys. A null machineId or workerId drops that
            // filter.
            var totals = Query<(DateTime Day, long Quantity)>(
                @"SELECT ProductionDate, CAST(SUM(Quantity) AS SIGNED) FROM DailyProduction WHERE ProductionDate >= @from
                  AND (@machineId IS NULL OR MachineId = @machineId) AND (@workerId IS NULL OR WorkerId = @workerId) GROUP BY ProductionDate",
                new { from, machineId, workerId }).ToDictionary(t => t.Day, t => t.Quantity);
            // Walks each day of the window and looks it up, so days without rows give 0. Math.Max
            // makes a zero or negative days return an empty list, because Enumerable.Range would
            // throw on a negative count.
            return Enumerable.Range(0, Math.Max(days, 0)).Select(i => from.AddDays(i)).Select(day => new ProductionTrendItem
            {
                Date = day.ToString("yyyy-MM-dd"),
                Quantity = totals.TryGetValue(day, out var q) ? q : 0
            }).ToList();
        }
    }

    /// <summary>ProductionSegment: a run of one program on one machine, rebuilt by the replay.</summary>
    public class ProductionSegmentRepository : DbHelper
    {
        public ProductionSegmentRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Today's segments in start order, for one machine, one worker, or with both null for all.
        /// "Today" is the application server's date, not the database's.
        /// </summary>
        public List<ProductionSegmentItem> GetToday(int? machineId, int? workerId) => Query<ProductionSegmentItem>(
            @"SELECT s.*, m.Name AS MachineName FROM ProductionSegment s LEFT JOIN Machine m ON m.Id = s.MachineId
              WHERE s.ProductionDate = @today AND (@machineId IS NULL OR s.MachineId = @machineId)
              AND (@workerId IS NULL OR s.WorkerId = @workerId) ORDER BY s.StartTime", new { today = DateTime.Today, machineId, workerId });

        /// <summary>
        /// Totals per program over ProductionDate, with programName matched as a substring. A
        /// program run on several machines shows a MachineCount above 1.
        /// </summary>
        public List<ProgramProductionItem> GetProgramList(DateTime? startDate, DateTime? endDate, int? workshopId, string programName) =>
            Query<ProgramProductionItem>(
                @"SELECT ProgramName, SUM(Quantity) AS Quantity, COUNT(*) AS SegmentCount, COUNT(DISTINCT MachineId) AS MachineCount
                  FROM ProductionSegment WHERE (@startDate IS NULL OR ProductionDate >= @startDate) AND (@endDate IS NULL OR ProductionDate <= @endDate)
                  AND (@workshopId IS NULL OR WorkshopId = @workshopId) AND (@programName IS NULL OR ProgramName LIKE CONCAT('%', @programName, '%'))
                  GROUP BY ProgramName ORDER BY Quantity DESC, ProgramName", new { startDate, endDate, workshopId, programName });
    }

    public class ProductionAdjustmentRepository : DbHelper, IProductionAdjustmentRepository
    {
        public ProductionAdjustmentRepository(string connectionString) : base(connectionString) { }

        /// <summary>Every filter is optional; the keyword matches the reason, the dates the day the adjustment was made.</summary>
        public PagedResult<ProductionAdjustment> GetList(string targetTable, DateTime? startDate, DateTime? endDate, string keyword, int page, int pageSize) =>
            Paged<ProductionAdjustment>("SELECT *",
                @"FROM ProductionAdjustment WHERE (@targetTable IS NULL OR TargetTable = @targetTable)
                  AND (@startDate IS NULL OR CreatedAt >= @startDate) AND (@endDate IS NULL OR CreatedAt < DATE_ADD(@endDate, INTERVAL 1 DAY))
                  AND (@keyword IS NULL OR Reason LIKE CONCAT('%', @keyword, '%'))", "CreatedAt DESC, Id DESC",
                new { targetTable, startDate = startDate?.Date, endDate = endDate?.Date, keyword }, page, pageSize);

        /// <summary>
        /// Full history of one target row, newest first.
        /// </summary>
        public List<ProductionAdjustment> GetByTarget(string targetTable, int targetId) => Query<ProductionAdjustment>(
            "SELECT * FROM ProductionAdjustment WHERE TargetTable = @targetTable AND TargetId = @targetId ORDER BY CreatedAt DESC, Id DESC",
            new { targetTable, targetId });

        /// <summary>
        /// CreatedAt comes from the database clock, not from the entity passed in.
        /// </summary>
        public int Create(ProductionAdjustment a) => Insert(
            "INSERT INTO ProductionAdjustment (TargetTable, TargetId, OldValue, NewValue, Reason, CreatedAt) VALUES (@TargetTable, @TargetId, @OldValue, @NewValue, @Reason, NOW())", a);
    }
}
