/*
 * Read-only queries over the collector's log tables: raw payloads, the analysis rows parsed from
 * them, collection cycles and collector heartbeats. Each repository hands SQL text and a parameter
 * object to the DbHelper base, which it builds on the connection string given at construction.
 * Paged takes the select list, the FROM/WHERE text and the ORDER BY as separate pieces. Optional
 * filters use the pattern "@p IS NULL OR …", so a null query property switches that condition off.
 */
using System;
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Dto;
using CncModels.Dto.CollectLog;
using CncModels.Entity;
using CncRepository.Interface;

namespace CncRepository.Impl.Log
{
    // Reads of what the collector writes to the log database.

    public class CollectRawRepository : DbHelper, ICollectRawRepository
    {
        public CollectRawRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// All raw rows, newest first. Id DESC breaks ties between rows with the same CollectTime,
        /// so page boundaries stay stable and rows are neither repeated nor skipped.
        /// </summary>
        public PagedResult<CollectRaw> GetAll(int page, int pageSize) =>
            Paged<CollectRaw>("SELECT *", "FROM CollectRaw", "CollectTime DESC, Id DESC", null, page, pageSize);

        /// <summary>
        /// Same ordering as GetAll, limited to one collect address.
        /// </summary>
        public PagedResult<CollectRaw> GetByAddressId(int collectAddressId, int page, int pageSize) =>
            Paged<CollectRaw>("SELECT *", "FROM CollectRaw WHERE CollectAddressId = @collectAddressId", "CollectTime DESC, Id DESC",
                new { collectAddressId }, page, pageSize);

        public CollectRaw GetById(long id) => First<CollectRaw>("SELECT * FROM CollectRaw WHERE Id = @id", new { id });
    }

    public class CollectAnalysisRepository : DbHelper
    {
        /// <summary>
        /// Shared column list for the list and detail queries. Every entry carries the c alias, so
        /// any query that uses it must alias CollectAnalysis as c.
        /// </summary>
        private const string Columns = "c.Id, c.RawLogId, c.CollectAddressId, c.MachineId, c.DeviceCode, c.CollectTime, c.Status, c.ProgramName, c.PartCount, c.AlarmCode";

        public CollectAnalysisRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// The query object q is itself the parameter set, so each null property drops its
        /// condition. StartTime and EndTime bound CollectTime inclusively at both ends.
        /// </summary>
        public PagedResult<CollectAnalysisListItem> GetList(CollectAnalysisQuery q) => Paged<CollectAnalysisListItem>("SELECT " + Columns,
            @"FROM CollectAnalysis c WHERE (@CollectAddressId IS NULL OR c.CollectAddressId = @CollectAddressId)
              AND (@MachineId IS NULL OR c.MachineId = @MachineId) AND (@DeviceCode IS NULL OR c.DeviceCode = @DeviceCode)
              AND (@Status IS NULL OR c.Status = @Status) AND (@StartTime IS NULL OR c.CollectTime >= @StartTime)
              AND (@EndTime IS NULL OR c.CollectTime <= @EndTime)", "c.CollectTime DESC, c.Id DESC", q, q.Page, q.PageSize);

        /// <summary>
        /// The detail adds the alarm message and the raw JSON. The LEFT JOIN keeps the analysis row
        /// when its raw row is missing, and RawJson then comes back null.
        /// </summary>
        public CollectAnalysisDetail GetById(long id) => First<CollectAnalysisDetail>(
            $"SELECT {Columns}, c.AlarmMessage, r.RawJson FROM CollectAnalysis c LEFT JOIN CollectRaw r ON r.Id = c.RawLogId WHERE c.Id = @id", new { id });

        /// <summary>
        /// Analysis rows parsed from one raw row, in Id order.
        /// </summary>
        public List<CollectAnalysisListItem> GetByRawLogId(long rawLogId) => Query<CollectAnalysisListItem>(
            $"SELECT {Columns} FROM CollectAnalysis c WHERE c.RawLogId = @rawLogId ORDER BY c.Id", new { rawLogId });

        /// <summary>A device's newest rows, of one day when a date is given.</summary>
        public List<CollectAnalysisListItem> GetByDeviceCode(string deviceCode, DateTime? date, int count) => Query<CollectAnalysisListItem>(
            $@"SELECT {Columns} FROM CollectAnalysis c WHERE c.DeviceCode = @deviceCode
               AND (@date IS NULL OR (c.CollectTime >= @date AND c.CollectTime < DATE_ADD(@date, INTERVAL 1 DAY)))
               ORDER BY c.CollectTime DESC, c.Id DESC LIMIT @count", new { deviceCode, date = date?.Date, count });

        /// <summary>All rows of one day, per device in collection order.</summary>
        public List<CollectAnalysisListItem> GetByDate(DateTime date) => Query<CollectAnalysisListItem>(
            $@"SELECT {Columns} FROM CollectAnalysis c WHERE c.CollectTime >= @date AND c.CollectTime < DATE_ADD(@date, INTERVAL 1 DAY)
               ORDER BY c.DeviceCode, c.CollectTime, c.Id", new { date = date.Date });
    }

    public class CollectCycleRepository : DbHelper
    {
        public CollectCycleRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Both bounds compare StartTime, so EndTime selects cycles that started by then, whatever
        /// their end. Either bound may be null.
        /// </summary>
        public PagedResult<CollectCycleListItem> GetList(CollectCycleQuery q) => Paged<CollectCycleListItem>("SELECT *",
            "FROM CollectCycle WHERE (@StartTime IS NULL OR StartTime >= @StartTime) AND (@EndTime IS NULL OR StartTime <= @EndTime)",
            "StartTime DESC, Id DESC", q, q.Page, q.PageSize);
    }

    public class CollectorHeartbeatRepository : DbHelper
    {
        public CollectorHeartbeatRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// The single newest heartbeat. The Id DESC tie-break picks the later row when two rows
        /// share a HeartbeatTime.
        /// </summary>
        public CollectorHeartbeat GetLatest() =>
            First<CollectorHeartbeat>("SELECT * FROM CollectorHeartbeat ORDER BY HeartbeatTime DESC, Id DESC LIMIT 1");
    }
}
