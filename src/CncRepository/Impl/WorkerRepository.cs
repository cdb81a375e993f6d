/*
 * Worker records and the table binding workers to machines, both in the business database.
 * WorkerRepository reuses one joined SELECT for list and detail, shares a SET list between create
 * and update, and delegates today's segments and trends to the production repositories.
 * WorkerMachineRepository reads, adds and removes bindings, and deletes them in batches by machine
 * or by worker ids.
 */
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Dto;
using CncModels.Dto.Production;
using CncModels.Dto.Worker;

namespace CncRepository.Impl
{
    public class WorkerRepository : DbHelper
    {
        /// <summary>
        /// MachineCount is a correlated subquery over the bindings. A worker with no bindings shows
        /// 0 and still appears in the results.
        /// </summary>
        private const string Select = @"SELECT k.*, w.Name AS WorkshopName,
            (SELECT COUNT(*) FROM WorkerMachine wm WHERE wm.WorkerId = k.Id) AS MachineCount
            FROM Worker k LEFT JOIN Workshop w ON w.Id = k.WorkshopId";
        /// <summary>
        /// SET list for writes. IsEnabled is absent, so of the shown methods only Toggle changes
        /// it.
        /// </summary>
        private const string Columns = "Name = @Name, Code = @Code, Phone = @Phone, WorkshopId = @WorkshopId";

        public WorkerRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Wraps Select as x so the filters can use plain column names. The keyword matches the
        /// name or code as a substring.
        /// </summary>
        public PagedResult<WorkerListItem> GetList(WorkerQuery q) => Paged<WorkerListItem>("SELECT *",
            "FROM (" + Select + @") x WHERE (@Keyword IS NULL OR Name LIKE CONCAT('%', @Keyword, '%') OR Code LIKE CONCAT('%', @Keyword, '%'))
              AND (@IsEnabled IS NULL OR IsEnabled = @IsEnabled)", "Id DESC", q, q.Page, q.PageSize);

        public WorkerDetailResponse GetById(int id) => First<WorkerDetailResponse>(Select + " WHERE k.Id = @id", new { id });

        public WorkerListItem GetByCode(string code) => First<WorkerListItem>(Select + " WHERE k.Code = @code", new { code });

        public int Create(CreateWorkerRequest r) => Insert("INSERT INTO Worker SET " + Columns, r);

        public int Update(int id, CreateWorkerRequest r) => Execute($"UPDATE Worker SET {Columns} WHERE Id = @Id", WithId(r, id));

        public int Delete(IEnumerable<int> ids) => DeleteByIds("Worker", ids);

        public int Toggle(int id) => ToggleEnabled("Worker", id);

        /// <summary>
        /// Today's segments for this worker on any machine, read from the same database.
        /// </summary>
        public List<ProductionSegmentItem> GetTodaySegments(int workerId) =>
            new ProductionSegmentRepository(_connectionString).GetToday(null, workerId);

        /// <summary>
        /// Trend for this worker alone, with a null machine filter and one entry per day.
        /// </summary>
        public List<ProductionTrendItem> GetTrend(int workerId, int days) =>
            new DailyProductionRepository(_connectionString).GetTrend(null, workerId, days);
    }

    public class WorkerMachineRepository : DbHelper
    {
        public WorkerMachineRepository(string connectionString) : base(connectionString) { }

        /// <summary>The worker a machine is bound to, or null.</summary>
        public int? GetWorkerId(int machineId) =>
            Scalar<int?>("SELECT WorkerId FROM WorkerMachine WHERE MachineId = @machineId", new { machineId });

        /// <summary>
        /// Workers bound to the machine. The inner JOIN leaves out bindings whose worker row is
        /// missing.
        /// </summary>
        public List<CncModels.Entity.Worker> GetWorkers(int machineId) => Query<CncModels.Entity.Worker>(
            "SELECT k.* FROM Worker k JOIN WorkerMachine wm ON wm.WorkerId = k.Id WHERE wm.MachineId = @machineId", new { machineId });

        public void Bind(int workerId, int machineId) =>
            Execute("INSERT INTO WorkerMachine (WorkerId, MachineId) VALUES (@workerId, @machineId)", new { workerId, machineId });

        public int Unbind(int workerId, int machineId) =>
            Execute("DELETE FROM WorkerMachine WHERE WorkerId = @workerId AND MachineId = @machineId", new { workerId, machineId });

        /// <summary>
        /// Removes every binding of any listed machine in one statement.
        /// </summary>
        public void DeleteByMachineIds(IEnumerable<int> ids) => Execute("DELETE FROM WorkerMachine WHERE MachineId IN @ids", new { ids });

        /// <summary>
        /// Removes every binding of any listed worker in one statement.
        /// </summary>
        public void DeleteByWorkerIds(IEnumerable<int> ids) => Execute("DELETE FROM WorkerMachine WHERE WorkerId IN @ids", new { ids });
    }
}
