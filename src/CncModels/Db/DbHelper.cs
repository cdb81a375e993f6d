using System.Collections.Generic;
using System.Data;
using System.Linq;
using CncModels.Dto;
using Dapper;
using MySqlConnector;

namespace CncModels.Db
{
    /// <summary>
    /// Connection helper the repositories derive from: each call opens its own MySQL connection
    /// and passes every value as a Dapper parameter.
    /// </summary>
    public abstract class DbHelper
    {
        protected readonly string _connectionString;

        protected DbHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        protected IDbConnection Open() => new MySqlConnection(_connectionString);

        protected List<T> Query<T>(string sql, object param = null)
        {
            using (var conn = Open()) return conn.Query<T>(sql, param).ToList();
        }

        protected T First<T>(string sql, object param = null)
        {
            using (var conn = Open()) return conn.QueryFirstOrDefault<T>(sql, param);
        }

        protected T Scalar<T>(string sql, object param = null)
        {
            using (var conn = Open()) return conn.ExecuteScalar<T>(sql, param);
        }

        protected int Execute(string sql, object param = null)
        {
            using (var conn = Open()) return conn.Execute(sql, param);
        }

        /// <summary>Runs an INSERT and returns the new row's id.</summary>
        protected int Insert(string sql, object param) => Scalar<int>(sql + "; SELECT LAST_INSERT_ID();", param);

        /// <summary>Flips the 1/0 IsEnabled flag of one row; returns 0 when the id does not exist.</summary>
        protected int ToggleEnabled(string table, int id) =>
            Execute($"UPDATE {table} SET IsEnabled = 1 - IsEnabled WHERE Id = @id", new { id });

        /// <summary>Deletes the rows with the given ids; returns how many were deleted.</summary>
        protected int DeleteByIds(string table, IEnumerable<int> ids) =>
            Execute($"DELETE FROM {table} WHERE Id IN @ids", new { ids });

        /// <summary>The properties of a request object plus an id, as one parameter set.</summary>
        protected static DynamicParameters WithId(object template, int id)
        {
            var p = new DynamicParameters(template);
            p.Add("Id", id);
            return p;
        }

        /// <summary>
        /// Counts the rows of <paramref name="fromWhere"/> and reads one page of them;
        /// a page below 1 or a size below 1 falls back to 1 and 20.
        /// </summary>
        protected PagedResult<T> Paged<T>(string select, string fromWhere, string orderBy, object param, int page, int pageSize)
        {
            if (page < 1) page = 1;
            if (pageSize < 1) pageSize = 20;
            var p = new DynamicParameters(param);
            p.Add("Offset", (long)(page - 1) * pageSize);
            p.Add("Limit", pageSize);
            using (var conn = Open())
            {
                return new PagedResult<T>
                {
                    Total = conn.ExecuteScalar<long>("SELECT COUNT(*) " + fromWhere, p),
                    Items = conn.Query<T>($"{select} {fromWhere} ORDER BY {orderBy} LIMIT @Offset, @Limit", p).ToList(),
                    Page = page,
                    PageSize = pageSize
                };
            }
        }
    }
}
