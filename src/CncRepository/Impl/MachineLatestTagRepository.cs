using System.Collections.Generic;
using CncModels.Db;
using CncModels.Entity;

namespace CncRepository.Impl
{
    /// <summary>
    /// Latest tag values the collector leaves per device in the log database; the machine's device
    /// code is read from the business database.
    /// </summary>
    public class MachineLatestTagRepository : DbHelper
    {
        private readonly MachineRepository _machineRepository;

        public MachineLatestTagRepository(string logConnectionString, string businessConnectionString) : base(logConnectionString)
        {
            _machineRepository = new MachineRepository(businessConnectionString);
        }

        public List<MachineLatestTag> GetByMachineId(int machineId)
        {
            var deviceCode = _machineRepository.GetById(machineId)?.DeviceCode;
            return Query<MachineLatestTag>("SELECT * FROM MachineLatestTag WHERE DeviceCode = @deviceCode ORDER BY TagName", new { deviceCode });
        }
    }
}
