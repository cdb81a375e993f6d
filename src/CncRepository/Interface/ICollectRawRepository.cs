/*
 * Contract for paging and fetching raw collector payloads, implemented by CollectRawRepository.
 */
using CncModels.Dto;
using CncModels.Entity;

namespace CncRepository.Interface
{
    public interface ICollectRawRepository
    {
        PagedResult<CollectRaw> GetAll(int page, int pageSize);
        PagedResult<CollectRaw> GetByAddressId(int collectAddressId, int page, int pageSize);
        CollectRaw GetById(long id);
    }
}
