/*
 * Holds two thin read-only services. SystemLogService pages system log entries, and
 * CollectLogService reads collect analysis records and collect cycles. Each call passes straight
 * to its repository.
 */
using System.Collections.Generic;
using CncModels.Dto;
using CncModels.Dto.CollectLog;
using CncModels.Dto.Log;
using CncRepository.Impl;
using CncRepository.Impl.Log;
using CncService.Interface;

namespace CncService.Impl
{
    public class SystemLogService : ISystemLogService
    {
        private readonly SystemLogRepository _systemLogRepository;

        public SystemLogService(SystemLogRepository systemLogRepository)
        {
            _systemLogRepository = systemLogRepository;
        }

        public PagedResult<SystemLogListItem> GetList(SystemLogQuery query) => _systemLogRepository.GetList(query);
    }

    public class CollectLogService : ICollectLogService
    {
        private readonly CollectAnalysisRepository _analysisRepository;
        private readonly CollectCycleRepository _cycleRepository;

        public CollectLogService(CollectAnalysisRepository analysisRepository, CollectCycleRepository cycleRepository)
        {
            _analysisRepository = analysisRepository;
            _cycleRepository = cycleRepository;
        }

        public PagedResult<CollectAnalysisListItem> GetAnalysisList(CollectAnalysisQuery query) => _analysisRepository.GetList(query);

        /// <summary>
        /// A missing analysis record becomes business error 40002. The list methods return whatever
        /// the repository gives, with no such check.
        /// </summary>
        public CollectAnalysisDetail GetAnalysisDetail(long id) =>
            _analysisRepository.GetById(id) ?? throw new BusinessException(40002, "分析记录不存在");

        /// <summary>
        /// Rows are matched on rawLogId, and an unknown id is not reported as an error.
        /// </summary>
        public List<CollectAnalysisListItem> GetAnalysisByRawLogId(long rawLogId) => _analysisRepository.GetByRawLogId(rawLogId);

        public PagedResult<CollectCycleListItem> GetCycleList(CollectCycleQuery query) => _cycleRepository.GetList(query);
    }
}
