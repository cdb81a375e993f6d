/*
 * Manages CNC machines: paged listing, details with bound workers, create, update, delete and
 * enable toggling. It also gives per-machine views of live tag status, production and collected
 * analysis rows. Nearly every method goes through the private Get, which turns a missing machine
 * into error 40002 before anything else runs. Create and Update share Validate, which also keeps
 * device codes unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CncModels.Dto;
using CncModels.Dto.CollectLog;
using CncModels.Dto.Machine;
using CncModels.Dto.Production;
using CncModels.Entity;
using CncRepository.Impl;
using CncRepository.Impl.Log;
using CncService.Interface;

namespace CncService.Impl
{
    public class MachineService : IMachineService
    {
        /// <summary>
        /// Number of days of trend that GetProductionTrend asks for.
        /// </summary>
        private const int TrendDays = 7;
        /// <summary>
        /// Maximum number of analysis rows GetCollectRecords returns.
        /// </summary>
        private const int RecordCount = 50;
        private readonly MachineRepository _machineRepository;
        private readonly CollectAddressRepository _collectAddressRepository;
        private readonly WorkerMachineRepository _workerMachineRepository;
        private readonly BrandRepository _brandRepository;
        private readonly MachineLatestTagRepository _latestTagRepository;
        private readonly CollectAnalysisRepository _collectAnalysisRepository;

        public MachineService(MachineRepository machineRepository, CollectAddressRepository collectAddressRepository,
            WorkerMachineRepository workerMachineRepository, BrandRepository brandRepository,
            MachineLatestTagRepository latestTagRepository, CollectAnalysisRepository collectAnalysisRepository)
        {
            _machineRepository = machineRepository;
            _collectAddressRepository = collectAddressRepository;
            _workerMachineRepository = workerMachineRepository;
            _brandRepository = brandRepository;
            _latestTagRepository = latestTagRepository;
            _collectAnalysisRepository = collectAnalysisRepository;
        }

        public PagedResult<MachineListItem> GetList(MachineQuery query) => _machineRepository.GetList(query);

        public MachineDetailResponse GetById(int id)
        {
            var detail = Get(id);
            detail.Workers = _workerMachineRepository.GetWorkers(id);
            return detail;
        }

        public int Create(CreateMachineRequest request) => _machineRepository.Create(Validate(request, 0));

        public void Update(int id, UpdateMachineRequest request)
        {
            // Here existence is checked before validation, so a missing id reports 40002 even for
            // an invalid request.
            Get(id);
            _machineRepository.Update(id, Validate(request, id));
        }

        public void Delete(int id)
        {
            // This check makes deleting a missing id an error; BatchDelete alone would just return
            // 0.
            Get(id);
            BatchDelete(new List<int> { id });
        }

        /// <summary>Deletes the machines and their worker bindings; returns how many machines existed.</summary>
        public int BatchDelete(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return 0;
            // Worker bindings are removed before the machines they point to. The returned count
            // comes from the machine delete alone.
            _workerMachineRepository.DeleteByMachineIds(ids);
            return _machineRepository.Delete(ids);
        }

        public void ToggleEnabled(int id)
        {
            if (_machineRepository.Toggle(id) == 0)
                throw NotFound();
        }

        /// <summary>Live status from the latest tags the collector left for the device; without a Status tag, the machine's current state.</summary>
        public MachineStatusResponse GetStatus(int id)
        {
            var machine = Get(id);
            // Tag names match ignoring case, so "status" and "Status" are the same key. The
            // latest-tag list must not hold two names that are equal in this sense, or
            // ToDictionary throws.
            var tags = _latestTagRepository.GetByMachineId(id).ToDictionary(t => t.TagName, StringComparer.OrdinalIgnoreCase);
            string Tag(string name) => tags.TryGetValue(name, out var tag) ? tag.TagValue : null;
            // Only Status falls back to the stored machine state; the other tag fields are null
            // when their tag is absent. UpdatedAt is the newest tag time and is null with no tags.
            return new MachineStatusResponse
            {
                MachineId = id,
                DeviceCode = machine.DeviceCode,
                Status = Tag("Status") ?? machine.Status,
                ProgramName = Tag("ProgramName"),
                PartCount = Tag("PartCount"),
                AlarmCode = Tag("AlarmCode"),
                AlarmMessage = Tag("AlarmMessage"),
                UpdatedAt = tags.Count == 0 ? null : tags.Values.Max(t => t.UpdatedAt)
            };
        }

        public List<ProductionSegmentItem> GetTodayProduction(int id)
        {
            Get(id);
            return _machineRepository.GetTodaySegments(id);
        }

        public List<ProductionTrendItem> GetProductionTrend(int id)
        {
            Get(id);
            return _machineRepository.GetTrend(id, TrendDays);
        }

        /// <summary>The device's newest analysis rows, of one day when a date is given.</summary>
        public List<CollectAnalysisListItem> GetCollectRecords(int id, DateTime? date) =>
            _collectAnalysisRepository.GetByDeviceCode(Get(id).DeviceCode, date, RecordCount);

        public List<MachineLatestTag> GetLatestTags(int id)
        {
            Get(id);
            return _latestTagRepository.GetByMachineId(id);
        }

        private MachineDetailResponse Get(int id) => _machineRepository.GetById(id) ?? throw NotFound();

        private static BusinessException NotFound() => new BusinessException(40002, "机床不存在");

        private CreateMachineRequest Validate(CreateMachineRequest request, int id)
        {
            // A null request fails here with 40000 because of the ?. operator.
            if (string.IsNullOrWhiteSpace(request?.DeviceCode))
                throw new BusinessException(40000, "设备编码不能为空");
            // Create passes id 0, so any stored machine with this code counts as a duplicate.
            // Update passes its own id, so it may keep the machine's current code, but taking
            // another machine's code gives 40004.
            var same = _machineRepository.GetByDeviceCode(request.DeviceCode);
            if (same != null && same.Id != id)
                throw new BusinessException(40004, "设备编码已存在");
            // Referenced address and brand are checked only when given; null ids pass unchecked.
            if (request.CollectAddressId.HasValue && _collectAddressRepository.GetById(request.CollectAddressId.Value) == null)
                throw new BusinessException(40002, "采集地址不存在");
            if (request.BrandId.HasValue && _brandRepository.GetById(request.BrandId.Value) == null)
                throw new BusinessException(40002, "品牌不存在");
            return request;
        }
    }
}
