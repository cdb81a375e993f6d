/*
 * Serves two read-only log views under api/admin/log. System operation logs come through
 * ISystemLogService, and production adjustment records are read directly from
 * IProductionAdjustmentRepository. The adjustment list and the adjustment export use the same
 * repository call with the same filters and differ only in paging, so any change to how GetList
 * filters affects both.
 */
using System;
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Log;
using CncModels.Entity;
using CncService.Interface;
using CncRepository.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// 操作日志接口，提供系统操作日志查询功能
    /// </summary>
    [RoutePrefix("api/admin/log")]
    [JwtAuthFilter]
    public class LogController : ApiController
    {
        private readonly ISystemLogService _systemLogService;
        private readonly IProductionAdjustmentRepository _adjustmentRepository;

        public LogController(
            ISystemLogService systemLogService,
            IProductionAdjustmentRepository adjustmentRepository)
        {
            _systemLogService = systemLogService;
            _adjustmentRepository = adjustmentRepository;
        }

        /// <summary>
        /// 搜索系统日志
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns>分页列表</returns>
        [HttpGet]
        [Route("system")]
        public IHttpActionResult GetSystemLog([FromUri] SystemLogQuery query)
        {
            // A query left null by binding is replaced with a default instance, so the service
            // always receives an object.
            if (query == null)
            {
                query = new SystemLogQuery();
            }

            var result = _systemLogService.GetList(query);
            return Ok(ApiResponse<PagedResult<SystemLogListItem>>.Success(result));
        }

        /// <summary>
        /// 获取封改记录列表
        /// </summary>
        /// <param name="targetTable">目标表</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="keyword">关键字</param>
        /// <param name="page">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <returns>分页列表</returns>
        [HttpGet]
        [Route("adjustment")]
        public IHttpActionResult GetAdjustmentLog(
            [FromUri] string targetTable = null,
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] string keyword = null,
            [FromUri] int page = 1,
            [FromUri] int pageSize = 20)
        {
            // All filters are optional and default to null, while page and pageSize default to 1
            // and 20. They are passed to the repository unchanged, and the repository decides how
            // null filters are treated.
            var result = _adjustmentRepository.GetList(targetTable, startDate, endDate, keyword, page, pageSize);
            return Ok(ApiResponse<PagedResult<ProductionAdjustment>>.Success(result));
        }

        /// <summary>
        /// 获取封改记录导出数据
        /// </summary>
        /// <param name="targetTable">目标表</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="keyword">关键字</param>
        /// <returns>导出数据</returns>
        [HttpGet]
        [Route("adjustment/export")]
        public IHttpActionResult ExportAdjustment(
            [FromUri] string targetTable = null,
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] string keyword = null)
        {
            // The rows the adjustment log selects with the same filters, all in one page.
            var result = _adjustmentRepository.GetList(targetTable, startDate, endDate, keyword, 1, int.MaxValue);
            // Only Items is returned, so the export body is { list: [...] } with no paging totals.
            // Because the page size is int.MaxValue, that one page holds every matching row.
            return Ok(ApiResponse<object>.Success(new { list = result.Items }));
        }
    }
}
