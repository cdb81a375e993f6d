/*
 * Rebuilds a day's production figures from the analysis rows in the log database. Both public
 * methods cut the date to its day, read that day's rows and run Build against the business
 * database. The preview only counts what exists and what would be built. The execute replaces the
 * day's DailyProduction and ProductionSegment rows in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CncModels.Dto.CollectLog;
using CncModels.Entity;
using CncRepository.Impl.Log;
using CncService.Interface;
using Dapper;
using MySqlConnector;

namespace CncService.Impl
{
    /// <summary>
    /// Rebuilds one date's DailyProduction and ProductionSegment rows from that date's analysis rows
    /// in the log database, replacing what the date had.
    /// </summary>
    public class ReplayService : IReplayService
    {
        private readonly string _businessConnection;
        private readonly string _logConnection;

        public ReplayService(string businessConnection, string logConnection)
        {
            _businessConnection = businessConnection;
            _logConnection = logConnection;
        }

        public ReplayPreview PreviewReplay(DateTime date)
        {
            date = date.Date;
            var rows = new CollectAnalysisRepository(_logConnection).GetByDate(date);
            using (var conn = new MySqlConnection(_businessConnection))
            {
                // The connection is not opened here; Dapper opens and closes it around the query.
                var preview = conn.QueryFirst<ReplayPreview>(
                    @"SELECT (SELECT COUNT(*) FROM DailyProduction WHERE ProductionDate = @date) AS ExistingDailyCount,
                      (SELECT COUNT(*) FROM ProductionSegment WHERE ProductionDate = @date) AS ExistingSegmentCount", new { date });
                preview.Date = date;
                preview.AnalysisCount = rows.Count;
                // Build fills whatever segment list it is given, so a throwaway list is passed.
                // Only the number of daily rows is kept, which is one per known device.
                preview.MachineCount = Build(conn, date, rows, new List<ProductionSegment>()).Count;
                return preview;
            }
        }

        public ReplayResult ExecuteReplay(DateTime date)
        {
            date = date.Date;
            var rows = new CollectAnalysisRepository(_logConnection).GetByDate(date);
            var segments = new List<ProductionSegment>();
            using (var conn = new MySqlConnection(_businessConnection))
            {
                conn.Open();
                // Build runs before the transaction starts, so its reads are not part of it.
                var daily = Build(conn, date, rows, segments);
                using (var tx = conn.BeginTransaction())
                {
                    // The deletes and inserts share one transaction. If anything fails before
                    // Commit, disposing the transaction rolls it back and the day's old rows stay.
                    // A date with no analysis rows still has its old rows deleted.
                    conn.Execute("DELETE FROM DailyProduction WHERE ProductionDate = @date", new { date }, tx);
                    conn.Execute("DELETE FROM ProductionSegment WHERE ProductionDate = @date", new { date }, tx);
                    // Dapper runs the insert once for each element of the list, and an empty list
                    // inserts nothing.
                    conn.Execute(@"INSERT INTO DailyProduction (ProductionDate, MachineId, WorkshopId, WorkerId, Quantity, UpdatedAt)
                        VALUES (@ProductionDate, @MachineId, @WorkshopId, @WorkerId, @Quantity, NOW())", daily, tx);
                    conn.Execute(@"INSERT INTO ProductionSegment (ProductionDate, MachineId, WorkshopId, WorkerId, ProgramName, StartTime, EndTime, Quantity)
                        VALUES (@ProductionDate, @MachineId, @WorkshopId, @WorkerId, @ProgramName, @StartTime, @EndTime, @Quantity)", segments, tx);
                    tx.Commit();
                }
                return new ReplayResult { Date = date, AnalysisCount = rows.Count, DailyCount = daily.Count, SegmentCount = segments.Count, TotalQuantity = daily.Sum(d => d.Quantity) };
            }
        }

        /// <summary>
        /// One daily row per known machine among the rows: the sum of its part-counter increases (a drop
        /// counts as a reset, not as production), with its workshop and bound worker. Consecutive rows of
        /// one program form a segment that gets the increases seen on its rows.
        /// </summary>
        private static List<DailyProduction> Build(IDbConnection conn, DateTime date, List<CollectAnalysisListItem> rows, List<ProductionSegment> segments)
        {
            var machines = conn.Query<Machine>("SELECT * FROM Machine").ToList();
            // Keyed by MachineId, so WorkerMachine must hold at most one row per machine or
            // ToDictionary throws.
            var workers = conn.Query<(int MachineId, int WorkerId)>("SELECT MachineId, WorkerId FROM WorkerMachine").ToDictionary(w => w.MachineId, w => w.WorkerId);
            var daily = new List<DailyProduction>();
            // GroupBy keeps the rows' original order within each device, so increases and segment
            // times follow the order GetByDate returns.
            foreach (var device in rows.GroupBy(r => r.DeviceCode))
            {
                // Rows whose device code matches no machine are skipped and yield no daily row or
                // segment.
                var machine = machines.FirstOrDefault(m => m.DeviceCode == device.Key);
                if (machine == null)
                    continue;
                var day = new DailyProduction { ProductionDate = date, MachineId = machine.Id, WorkshopId = machine.WorkshopId, WorkerId = workers.TryGetValue(machine.Id, out var w) ? w : null };
                int? previous = null;
                ProductionSegment segment = null;
                foreach (var row in device)
                {
                    // The comparison is false when either count is null. So the first reading only
                    // sets the baseline, and a row without a count adds nothing and keeps the last
                    // baseline. For example, counts 100, 105, 3 and 8 give increases of 0, 5, 0
                    // and 5, a day total of 10; the drop to 3 is treated as a reset.
                    var increase = row.PartCount > previous ? row.PartCount.Value - previous.Value : 0;
                    previous = row.PartCount ?? previous;
                    day.Quantity += increase;
                    // A row with no program still counts toward the day but ends the open segment.
                    // The same program seen afterwards starts a new segment.
                    if (string.IsNullOrEmpty(row.ProgramName))
                    {
                        segment = null;
                        continue;
                    }
                    if (segment?.ProgramName != row.ProgramName)
                    {
                        segment = new ProductionSegment { ProductionDate = date, MachineId = machine.Id, WorkshopId = day.WorkshopId, WorkerId = day.WorkerId, ProgramName = row.ProgramName, StartTime = row.CollectTime };
                        segments.Add(segment);
                    }
                    // EndTime moves to each row's time, and the segment's quantity adds up the
                    // increases on its own rows only.
                    segment.EndTime = row.CollectTime;
                    segment.Quantity += increase;
                }
                daily.Add(day);
            }
            return daily;
        }
    }
}
