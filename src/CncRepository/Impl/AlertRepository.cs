/*
 * Reads and resolves alerts through DbHelper: a filtered page of alerts joined with their machine,
 * one alert by id, counts for the statistics card, and batch resolution.
 */
using System;
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Dto;
using CncModels.Dto.Alert;

namespace CncRepository.Impl
{
    public class AlertRepository : DbHelper
    {
        private const string Select = "SELECT a.*, m.Name AS MachineName, m.DeviceCode";
        /// <summary>
        /// The LEFT JOIN keeps alerts whose machine row is missing; MachineName and DeviceCode then
        /// come back null.
        /// </summary>
        private const string From = "FROM Alert a LEFT JOIN Machine m ON m.Id = a.MachineId";

        public AlertRepository(string connectionString) : base(connectionString) { }

        public PagedResult<AlertListItem> GetList(AlertQuery q) => Paged<AlertListItem>(Select,
            From + @" WHERE (@MachineId IS NULL OR a.MachineId = @MachineId) AND (@Level IS NULL OR a.Level = @Level)
              AND (@IsResolved IS NULL OR a.IsResolved = @IsResolved) AND (@StartDate IS NULL OR a.AlertTime >= @StartDate)
              AND (@EndDate IS NULL OR a.AlertTime < DATE_ADD(@EndDate, INTERVAL 1 DAY))
              AND (@Keyword IS NULL OR a.Message LIKE CONCAT('%', @Keyword, '%') OR a.AlarmCode LIKE CONCAT('%', @Keyword, '%'))",
            "a.AlertTime DESC, a.Id DESC", q, q.Page, q.PageSize);

        public AlertListItem GetById(long id) => First<AlertListItem>($"{Select} {From} WHERE a.Id = @id", new { id });

        /// <summary>
        /// Summing a comparison counts the rows where it holds, because MySQL yields 1 or 0.
        /// COALESCE turns the NULL sum of an empty table into 0. Today is the server's local
        /// midnight.
        /// </summary>
        public AlertStatisticsResponse GetStatistics() => First<AlertStatisticsResponse>(
            @"SELECT COUNT(*) AS Total, COALESCE(SUM(IsResolved = 0), 0) AS Unresolved, COALESCE(SUM(IsResolved = 1), 0) AS Resolved,
              COALESCE(SUM(AlertTime >= @today), 0) AS Today FROM Alert", new { today = DateTime.Today });

        /// <summary>Marks the unresolved ones among the ids as resolved; returns how many changed.</summary>
        public int Resolve(IEnumerable<long> ids) =>
            Execute("UPDATE Alert SET IsResolved = 1, ResolvedTime = NOW() WHERE Id IN @ids AND IsResolved = 0", new { ids });
    }
}
