/*
 * Serves production reports from the daily production and production segment tables, and lets a
 * daily quantity be corrected with an audit row. Date arguments are cut to their date part before
 * they reach a repository: through Filter for daily queries and directly for segment queries.
 * Summary methods fetch the matching list and total it here as a sum, a count and a rounded
 * average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CncModels.Dto;
using CncModels.Dto.Production;
using CncModels.Entity;
using CncRepository.Impl;
using CncService.Interface;

namespace CncService.Impl
{
    /// <summary>Reads the DailyProduction and ProductionSegment tables the replay builds; an absent date or id filter is no filter.</summary>
    public class ProductionService : IProductionService
    {
        /// <summary>
        /// Table name stored on each adjustment row and used again to read a record's history.
        /// Adjust and GetAdjustmentHistory must use the same value to find each other's rows.
        /// </summary>
        private const string DailyTable = "DailyProduction";
        private readonly DailyProductionRepository _dailyRepository;
        private readonly ProductionSegmentRepository _segmentRepository;
        private readonly ProductionAdjustmentRepository _adjustmentRepository;

        public ProductionService(DailyProductionRepository dailyRepository, ProductionSegmentRepository segmentRepository,
            ProductionAdjustmentRepository adjustmentRepository)
        {
            _dailyRepository = dailyRepository;
            _segmentRepository = segmentRepository;
            _adjustmentRepository = adjustmentRepository;
        }

        public PagedResult<DailyProductionListItem> GetList(ProductionQuery query)
        {
            // Times of day are dropped in place, so the caller's query object is changed too.
            query.StartDate = query.StartDate?.Date;
            query.EndDate = query.EndDate?.Date;
            return _dailyRepository.GetList(query);
        }

        public DailySummaryResponse GetSummary(DateTime? startDate, DateTime? endDate, int? workshopId, int? machineId, int? workerId) =>
            _dailyRepository.GetSummary(Filter(startDate, endDate, workshopId, machineId, workerId));

        /// <summary>Sets a daily record's quantity and keeps the old and new value with the reason.</summary>
        public void Adjust(ProductionAdjustRequest request)
        {
            // Zero is accepted. A null request or a null or negative quantity is rejected with
            // 40000 before the reason is checked.
            if (request?.NewQuantity == null || request.NewQuantity < 0)
                throw new BusinessException(40000, "调整后的产量无效");
            if (string.IsNullOrWhiteSpace(request.Reason))
                throw new BusinessException(40000, "调整原因不能为空");
            var record = _dailyRepository.GetById(request.RecordId) ?? throw new BusinessException(40002, "生产记录不存在");
            // The record read above still holds the old quantity, and that is what gets logged as
            // OldValue after the update.
            _dailyRepository.UpdateQuantity(record.Id, request.NewQuantity.Value);
            _adjustmentRepository.Create(new ProductionAdjustment
            {
                TargetTable = DailyTable,
                TargetId = record.Id,
                OldValue = record.Quantity,
                NewValue = request.NewQuantity.Value,
                Reason = request.Reason.Trim()
            });
        }

        public List<ProductionAdjustment> GetAdjustmentHistory(int recordId) => _adjustmentRepository.GetByTarget(DailyTable, recordId);

        public MachineProductionSummaryResponse GetMachineSummary(DateTime? startDate, DateTime? endDate, int? workshopId)
        {
            // No machine filter is passed, so the summary covers every machine the range and
            // workshop allow.
            var list = GetMachineList(startDate, endDate, workshopId, null);
            var total = list.Sum(m => m.Quantity);
            return new MachineProductionSummaryResponse { TotalQuantity = total, MachineCount = list.Count, AvgQuantity = Average(total, list.Count) };
        }

        public List<MachineProductionItem> GetMachineList(DateTime? startDate, DateTime? endDate, int? workshopId, int? machineId) =>
            _dailyRepository.GetMachineList(Filter(startDate, endDate, workshopId, machineId, null));

        public WorkerProductionSummaryResponse GetWorkerSummary(DateTime? startDate, DateTime? endDate)
        {
            var list = GetWorkerList(startDate, endDate, null);
            var total = list.Sum(w => w.Quantity);
            return new WorkerProductionSummaryResponse { TotalQuantity = total, WorkerCount = list.Count, AvgQuantity = Average(total, list.Count) };
        }

        public List<WorkerProductionItem> GetWorkerList(DateTime? startDate, DateTime? endDate, int? workerId) =>
            _dailyRepository.GetWorkerList(Filter(startDate, endDate, null, null, workerId));

        public ProgramProductionSummaryResponse GetProgramSummary(DateTime? startDate, DateTime? endDate, int? workshopId)
        {
            // ProgramCount is the number of list entries, and the totals add up each entry's
            // Quantity and SegmentCount.
            var list = _segmentRepository.GetProgramList(startDate?.Date, endDate?.Date, workshopId, null);
            return new ProgramProductionSummaryResponse
            {
                TotalQuantity = list.Sum(p => p.Quantity),
                ProgramCount = list.Count,
                SegmentCount = list.Sum(p => p.SegmentCount)
            };
        }

        /// <summary>
        /// A blank program name means no name filter; any other name is trimmed before matching.
        /// </summary>
        public List<ProgramProductionItem> GetProgramList(DateTime? startDate, DateTime? endDate, string programName) =>
            _segmentRepository.GetProgramList(startDate?.Date, endDate?.Date, null, string.IsNullOrWhiteSpace(programName) ? null : programName.Trim());

        private static ProductionQuery Filter(DateTime? startDate, DateTime? endDate, int? workshopId, int? machineId, int? workerId) =>
            new ProductionQuery { StartDate = startDate?.Date, EndDate = endDate?.Date, WorkshopId = workshopId, MachineId = machineId, WorkerId = workerId };

        /// <summary>
        /// Rounded to two decimals, with 0 for an empty list; a total of 10 over 3 gives 3.33.
        /// </summary>
        private static decimal Average(long total, int count) => count == 0 ? 0 : Math.Round((decimal)total / count, 2);
    }
}
