using System.Collections.Generic;
using System.Linq;
using CncModels.Dto;
using CncModels.Dto.Alert;
using CncRepository.Impl;
using CncService.Interface;

namespace CncService.Impl
{
    public class AlertService : IAlertService
    {
        private readonly AlertRepository _alertRepository;

        public AlertService(AlertRepository alertRepository)
        {
            _alertRepository = alertRepository;
        }

        public PagedResult<AlertListItem> GetList(AlertQuery query) => _alertRepository.GetList(query);

        public AlertStatisticsResponse GetStatistics() => _alertRepository.GetStatistics();

        /// <summary>Resolving an alert that is already resolved changes nothing.</summary>
        public void Resolve(long id)
        {
            if (_alertRepository.GetById(id) == null)
                throw new BusinessException(40002, "告警不存在");
            _alertRepository.Resolve(new[] { id });
        }

        /// <summary>Returns how many of the ids were unresolved and are now resolved.</summary>
        public int BatchResolve(List<long> ids) => ids == null || !ids.Any() ? 0 : _alertRepository.Resolve(ids);
    }
}
