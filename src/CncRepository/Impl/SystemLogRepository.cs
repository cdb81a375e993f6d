/*
 * Pages through the SystemLog table with optional level, keyword and date filters, newest first.
 */
using CncModels.Db;
using CncModels.Dto;
using CncModels.Dto.Log;

namespace CncRepository.Impl
{
    /// <summary>Reads the SystemLog table of the log database, which log4net's AdoNetAppender fills.</summary>
    public class SystemLogRepository : DbHelper
    {
        public SystemLogRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Keyword matches inside either the message or the exception text. EndDate is compared
        /// against the next day's midnight, exclusive, so with a midnight EndDate of the 5th an
        /// entry at 23:59 on the 5th is kept.
        /// </summary>
        public PagedResult<SystemLogListItem> GetList(SystemLogQuery q) => Paged<SystemLogListItem>("SELECT *",
            @"FROM SystemLog WHERE (@Level IS NULL OR Level = @Level)
              AND (@Keyword IS NULL OR Message LIKE CONCAT('%', @Keyword, '%') OR Exception LIKE CONCAT('%', @Keyword, '%'))
              AND (@StartDate IS NULL OR LogTime >= @StartDate) AND (@EndDate IS NULL OR LogTime < DATE_ADD(@EndDate, INTERVAL 1 DAY))",
            "LogTime DESC, Id DESC", q, q.Page, q.PageSize);
    }
}
