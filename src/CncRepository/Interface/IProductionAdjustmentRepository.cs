/*
 * Contract for paging production adjustments with optional filters, implemented by
 * ProductionAdjustmentRepository.
 */
using System;
using CncModels.Dto;
using CncModels.Entity;

namespace CncRepository.Interface
{
    public interface IProductionAdjustmentRepository
    {
        PagedResult<ProductionAdjustment> GetList(string targetTable, DateTime? startDate, DateTime? endDate, string keyword, int page, int pageSize);
    }
}
