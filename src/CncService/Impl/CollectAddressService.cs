/*
 * Manages collection addresses: listing, lookup, create, update, delete, enable toggling, and
 * reading the machines and raw records tied to an address. Most methods call GetById first, so an
 * unknown id becomes business error 40002 before any other work. Create and Update pass the
 * request through Validate. Validate checks the required fields and any referenced brand or
 * workshop, and fills in a default collect interval.
 */
using System.Collections.Generic;
using System.Linq;
using CncModels.Dto;
using CncModels.Dto.CollectAddress;
using CncModels.Dto.Machine;
using CncModels.Entity;
using CncRepository.Impl;
using CncRepository.Impl.Log;
using CncService.Interface;

namespace CncService.Impl
{
    public class CollectAddressService : ICollectAddressService
    {
        /// <summary>
        /// Page size for GetCollectRecords: only the first page, of up to 50 raw records, is
        /// returned.
        /// </summary>
        private const int RecordCount = 50;
        private readonly CollectAddressRepository _collectAddressRepository;
        private readonly MachineRepository _machineRepository;
        private readonly BrandRepository _brandRepository;
        private readonly WorkshopRepository _workshopRepository;
        private readonly CollectRawRepository _collectRawRepository;

        public CollectAddressService(CollectAddressRepository collectAddressRepository, MachineRepository machineRepository,
            BrandRepository brandRepository, WorkshopRepository workshopRepository, CollectRawRepository collectRawRepository,
            SysConfigRepository sysConfigRepository)
        {
            _collectAddressRepository = collectAddressRepository;
            _machineRepository = machineRepository;
            _brandRepository = brandRepository;
            _workshopRepository = workshopRepository;
            _collectRawRepository = collectRawRepository;
        }

        public PagedResult<CollectAddressListItem> GetList(CollectAddressQuery query) => _collectAddressRepository.GetList(query);

        /// <summary>
        /// The repository gives null for an unknown id, and that becomes error 40002. Other methods
        /// call this purely as an existence check.
        /// </summary>
        public CollectAddressDetailResponse GetById(int id) =>
            _collectAddressRepository.GetById(id) ?? throw new BusinessException(40002, "采集地址不存在");

        public int Create(CreateCollectAddressRequest request) => _collectAddressRepository.Create(Validate(request));

        public void Update(int id, UpdateCollectAddressRequest request)
        {
            // Validation runs before the existence check, so a blank name on a missing id reports
            // 40000, not 40002. Validate also rewrites CollectInterval on the request before it is
            // saved.
            Validate(request);
            GetById(id);
            _collectAddressRepository.Update(id, request);
        }

        public void Delete(int id)
        {
            // This check comes first because DeleteUnused also returns 0 for a missing id. With it
            // in place, a zero result can only mean machines still use the address.
            GetById(id);
            if (_collectAddressRepository.DeleteUnused(new[] { id }) == 0)
                throw new BusinessException(40003, "采集地址下还有机床，不能删除");
        }

        /// <summary>Addresses that machines still use are left in place and not counted.</summary>
        public int BatchDelete(List<int> ids) => ids == null || ids.Count == 0 ? 0 : _collectAddressRepository.DeleteUnused(ids);

        public void ToggleEnabled(int id)
        {
            // Toggle reports affected rows, so 0 means no such address; no separate lookup is
            // made.
            if (_collectAddressRepository.Toggle(id) == 0)
                throw new BusinessException(40002, "采集地址不存在");
        }

        public List<MachineListItem> GetMachines(int id)
        {
            GetById(id);
            return _machineRepository.GetByAddressId(id);
        }

        public List<CollectRaw> GetCollectRecords(int id)
        {
            GetById(id);
            return _collectRawRepository.GetByAddressId(id, 1, RecordCount).Items;
        }

        /// <summary>The address's newest raw record, or the one <paramref name="recordId"/> names if it belongs to the address.</summary>
        public CollectAddressRawJsonResponse GetRawJson(int id, string recordId)
        {
            GetById(id);
            CollectRaw raw;
            // An empty recordId reads page 1, size 1, of the address's records. A non-numeric id
            // is rejected with 40000 rather than treated as missing.
            if (string.IsNullOrEmpty(recordId))
                raw = _collectRawRepository.GetByAddressId(id, 1, 1).Items.FirstOrDefault();
            else if (long.TryParse(recordId, out var rawId))
                raw = _collectRawRepository.GetById(rawId);
            else
                throw new BusinessException(40000, "记录ID无效");
            // The lookup by record id does not filter by address, so this ownership check keeps
            // another address's record from being returned. Both cases give the same 40002.
            if (raw == null || raw.CollectAddressId != id)
                throw new BusinessException(40002, "采集记录不存在");
            return new CollectAddressRawJsonResponse { RecordId = raw.Id, CollectAddressId = id, CollectTime = raw.CollectTime, RawJson = raw.RawJson };
        }

        private CreateCollectAddressRequest Validate(CreateCollectAddressRequest request)
        {
            // The ?. makes a null request fail here with 40000 instead of a null reference.
            if (string.IsNullOrWhiteSpace(request?.Name) || string.IsNullOrWhiteSpace(request.Url))
                throw new BusinessException(40000, "名称和地址不能为空");
            if (request.BrandId.HasValue && _brandRepository.GetById(request.BrandId.Value) == null)
                throw new BusinessException(40002, "品牌不存在");
            if (request.WorkshopId.HasValue && _workshopRepository.GetById(request.WorkshopId.Value) == null)
                throw new BusinessException(40002, "车间不存在");
            // Null, zero or negative intervals become 5: 0 gives 5, -3 gives 5, and 10 stays 10.
            // The request object itself is changed and returned.
            if (request.CollectInterval == null || request.CollectInterval <= 0)
                request.CollectInterval = 5;
            return request;
        }
    }
}
