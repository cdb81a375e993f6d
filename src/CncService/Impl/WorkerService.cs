/*
 * Worker management over three repositories. Most methods first load the worker through Get, which
 * turns a missing row into BusinessException 40002, and only then read or write. Create and Update
 * pass through Validate, which requires a name and a code and rejects a code held by another
 * worker. Machine bindings live in their own repository, so deletes clear them before the workers,
 * and binding checks both the machine and its current owner.
 */
using System.Collections.Generic;
using CncModels.Dto;
using CncModels.Dto.Machine;
using CncModels.Dto.Production;
using CncModels.Dto.Worker;
using CncRepository.Impl;
using CncService.Interface;

namespace CncService.Impl
{
    public class WorkerService : IWorkerService
    {
        /// <summary>
        /// Number of days handed to the repository's trend query.
        /// </summary>
        private const int TrendDays = 7;
        private readonly WorkerRepository _workerRepository;
        private readonly WorkerMachineRepository _workerMachineRepository;
        private readonly MachineRepository _machineRepository;

        public WorkerService(WorkerRepository workerRepository, WorkerMachineRepository workerMachineRepository,
            MachineRepository machineRepository, SysConfigRepository sysConfigRepository)
        {
            _workerRepository = workerRepository;
            _workerMachineRepository = workerMachineRepository;
            _machineRepository = machineRepository;
        }

        public PagedResult<WorkerListItem> GetList(WorkerQuery query) => _workerRepository.GetList(query);

        public WorkerDetailResponse GetById(int id)
        {
            var detail = Get(id);
            detail.Machines = _machineRepository.GetByWorkerId(id);
            return detail;
        }

        /// <summary>
        /// Id 0 means any worker already holding this code is a duplicate. For example, if code "L"
        /// belongs to worker 5, creating another "L" fails with 40004.
        /// </summary>
        public int Create(CreateWorkerRequest request) => _workerRepository.Create(Validate(request, 0));

        public void Update(int id, UpdateWorkerRequest request)
        {
            // The existence check runs before Validate, so a missing worker with a blank body
            // reports 40002, not 40000. UpdateWorkerRequest has to convert implicitly to
            // CreateWorkerRequest for this call. Passing the worker's own id lets it keep its
            // code.
            Get(id);
            _workerRepository.Update(id, Validate(request, id));
        }

        public void Delete(int id)
        {
            // A single missing id fails with 40002, whereas BatchDelete passes over unknown ids.
            Get(id);
            BatchDelete(new List<int> { id });
        }

        /// <summary>Deletes the workers and their machine bindings; returns how many workers existed.</summary>
        public int BatchDelete(List<int> ids)
        {
            // A null or empty list returns 0 without touching either repository.
            if (ids == null || ids.Count == 0)
                return 0;
            _workerMachineRepository.DeleteByWorkerIds(ids);
            return _workerRepository.Delete(ids);
        }

        public void ToggleEnabled(int id)
        {
            // No Get here: an affected-row count of 0 is what reports a missing worker.
            if (_workerRepository.Toggle(id) == 0)
                throw NotFound();
        }

        /// <summary>A machine is bound to one worker at a time.</summary>
        public void BindMachine(int id, int machineId)
        {
            Get(id);
            if (_machineRepository.GetById(machineId) == null)
                throw new BusinessException(40002, "机床不存在");
            // Any current owner blocks the bind, the same worker included, so binding one machine
            // twice fails with 40003.
            if (_workerMachineRepository.GetWorkerId(machineId) != null)
                throw new BusinessException(40003, "机床已绑定工人");
            _workerMachineRepository.Bind(id, machineId);
        }

        public void UnbindMachine(int id, int machineId)
        {
            Get(id);
            // A count of 0 covers a machine that is unbound or bound to someone else.
            if (_workerMachineRepository.Unbind(id, machineId) == 0)
                throw new BusinessException(40002, "工人未绑定该机床");
        }

        public List<MachineListItem> GetMachines(int id)
        {
            // The check makes an unknown worker fail with 40002 instead of giving an empty list;
            // the two methods below do the same.
            Get(id);
            return _machineRepository.GetByWorkerId(id);
        }

        public List<ProductionSegmentItem> GetTodayProduction(int id)
        {
            Get(id);
            return _workerRepository.GetTodaySegments(id);
        }

        public List<ProductionTrendItem> GetProductionTrend(int id)
        {
            Get(id);
            return _workerRepository.GetTrend(id, TrendDays);
        }

        public List<MachineListItem> GetAvailableMachines() => _machineRepository.GetAvailable();

        private WorkerDetailResponse Get(int id) => _workerRepository.GetById(id) ?? throw NotFound();

        private static BusinessException NotFound() => new BusinessException(40002, "工人不存在");

        private CreateWorkerRequest Validate(CreateWorkerRequest request, int id)
        {
            // A null request fails here too, through the null-conditional. Whitespace-only values
            // count as blank, and values are stored untrimmed.
            if (string.IsNullOrWhiteSpace(request?.Name) || string.IsNullOrWhiteSpace(request.Code))
                throw new BusinessException(40000, "姓名和工号不能为空");
            var same = _workerRepository.GetByCode(request.Code);
            if (same != null && same.Id != id)
                throw new BusinessException(40004, "工号已存在");
            return request;
        }
    }
}
