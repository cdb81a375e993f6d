/*
 * Reads and writes machines in the business database. Every read reuses one SELECT that joins the
 * machine to its collect address, brand, workshop and current status, so rows carry display names.
 * The paged list wraps that SELECT as the derived table x, so its filters can name joined columns
 * without aliases. Create and Update share one SET list. Today's segments and the trend are
 * delegated to the production repositories on this same connection string.
 */
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Dto;
using CncModels.Dto.Machine;
using CncModels.Dto.Production;

namespace CncRepository.Impl
{
    public class MachineRepository : DbHelper
    {
        /// <summary>
        /// LEFT JOINs keep machines whose address, brand, workshop or status row is missing. A
        /// machine with no MachineStatus row reports 'offline'.
        /// </summary>
        private const string Select = @"SELECT m.*, a.Name AS CollectAddressName, b.BrandName, w.Name AS WorkshopName,
            COALESCE(s.Status, 'offline') AS Status FROM Machine m LEFT JOIN CollectAddress a ON a.Id = m.CollectAddressId
            LEFT JOIN Brand b ON b.Id = m.BrandId LEFT JOIN Workshop w ON w.Id = m.WorkshopId LEFT JOIN MachineStatus s ON s.MachineId = m.Id";
        /// <summary>
        /// SET list for writes. IsEnabled is not in it, so of the shown methods only Toggle changes
        /// that flag.
        /// </summary>
        private const string Columns = "Name = @Name, DeviceCode = @DeviceCode, Model = @Model, CollectAddressId = @CollectAddressId, BrandId = @BrandId, WorkshopId = @WorkshopId";

        public MachineRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Keyword matches the name or device code as a substring; for example, Keyword "A1"
        /// matches DeviceCode "CNC-A12". Each other filter applies only when it is set.
        /// </summary>
        public PagedResult<MachineListItem> GetList(MachineQuery q) => Paged<MachineListItem>("SELECT *",
            "FROM (" + Select + @") x WHERE (@Keyword IS NULL OR Name LIKE CONCAT('%', @Keyword, '%') OR DeviceCode LIKE CONCAT('%', @Keyword, '%'))
              AND (@WorkshopId IS NULL OR WorkshopId = @WorkshopId) AND (@BrandId IS NULL OR BrandId = @BrandId)
              AND (@CollectAddressId IS NULL OR CollectAddressId = @CollectAddressId) AND (@IsEnabled IS NULL OR IsEnabled = @IsEnabled)",
            "Id DESC", q, q.Page, q.PageSize);

        public MachineDetailResponse GetById(int id) => First<MachineDetailResponse>(Select + " WHERE m.Id = @id", new { id });

        public MachineListItem GetByDeviceCode(string deviceCode) =>
            First<MachineListItem>(Select + " WHERE m.DeviceCode = @deviceCode", new { deviceCode });

        public List<MachineListItem> GetByAddressId(int addressId) =>
            Query<MachineListItem>(Select + " WHERE m.CollectAddressId = @addressId ORDER BY m.Id", new { addressId });

        public List<MachineListItem> GetByWorkerId(int workerId) => Query<MachineListItem>(
            Select + " WHERE m.Id IN (SELECT MachineId FROM WorkerMachine WHERE WorkerId = @workerId) ORDER BY m.Id", new { workerId });

        /// <summary>Enabled machines that no worker is bound to.</summary>
        public List<MachineListItem> GetAvailable() => Query<MachineListItem>(
            Select + " WHERE m.IsEnabled = 1 AND m.Id NOT IN (SELECT MachineId FROM WorkerMachine) ORDER BY m.Id");

        public int Create(CreateMachineRequest r) => Insert("INSERT INTO Machine SET " + Columns, r);

        public int Update(int id, CreateMachineRequest r) => Execute($"UPDATE Machine SET {Columns} WHERE Id = @Id", WithId(r, id));

        public int Delete(IEnumerable<int> ids) => DeleteByIds("Machine", ids);

        public int Toggle(int id) => ToggleEnabled("Machine", id);

        /// <summary>
        /// Builds a ProductionSegmentRepository on this class's connection string, so segments are
        /// read from the same database as machines.
        /// </summary>
        public List<ProductionSegmentItem> GetTodaySegments(int machineId) =>
            new ProductionSegmentRepository(_connectionString).GetToday(machineId, null);

        /// <summary>
        /// Trend for this machine alone: the worker filter is null, and there is one entry per day
        /// for the last days days.
        /// </summary>
        public List<ProductionTrendItem> GetTrend(int machineId, int days) =>
            new DailyProductionRepository(_connectionString).GetTrend(machineId, null, days);
    }
}
