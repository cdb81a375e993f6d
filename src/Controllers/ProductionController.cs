/*
 * Exposes daily production records, their summaries and manual adjustments under
 * api/admin/production. Each action forwards its query values to IProductionService and wraps the
 * result in a success ApiResponse. Lists come back either as the service's PagedResult or as an
 * anonymous { list } object. The export action reuses the same GetList call as the daily list, so
 * both share the service's filtering.
 */
using CncModels.Dto;
using CncModels.Dto.Common;
using CncModels.Dto.Production;
using CncService.Interface;
using System;
using System.Web.Http;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/admin/production")]
    [Infrastructure.JwtAuthFilter]
    public class ProductionController : ApiController
    {
        private readonly IProductionService _productionService;

        public ProductionController(IProductionService productionService)
        {
            _productionService = productionService;
        }

        #region 查询列表

        [HttpGet]
        [Route("daily")]
        public IHttpActionResult GetList([FromUri] ProductionQuery query)
        {
            // A request without usable query values can bind to null, so a fresh ProductionQuery
            // is created and the service always receives a query object with its default values.
            if (query == null)
                query = new ProductionQuery();

            // The PagedResult is returned as is, so clients get both the items and the paging data
            // the service fills in.
            var result = _productionService.GetList(query);
            return Ok(ApiResponse<PagedResult<DailyProductionListItem>>.Success(result));
        }

        [HttpGet]
        [Route("daily-summary")]
        public IHttpActionResult GetSummary(
            DateTime? startDate = null,
            DateTime? endDate = null,
            int? workshopId = null,
            int? machineId = null,
            int? workerId = null)
        {
            // All five filters are optional and passed through unchanged; a null value means the
            // service gets no value for that filter.
            var result = _productionService.GetSummary(startDate, endDate, workshopId, machineId, workerId);
            return Ok(ApiResponse<DailySummaryResponse>.Success(result));
        }

        #endregion

        #region 生产调整

        [HttpPost]
        [Route("adjust")]
        public IHttpActionResult Adjust([FromBody] ProductionAdjustRequest request)
        {
            // The body is passed on as bound, with no null check in this action.
            _productionService.Adjust(request);
            return Ok(ApiResponse<object>.Success());
        }

        /// <summary>
        /// The :int constraint means a non-integer segment does not match this route, so recordId
        /// is always a parsed integer.
        /// </summary>
        [HttpGet]
        [Route("{recordId:int}/adjustment-history")]
        public IHttpActionResult GetAdjustmentHistory(int recordId)
        {
            var list = _productionService.GetAdjustmentHistory(recordId);
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        #endregion

        #region 导出

        [HttpGet]
        [Route("export")]
        public IHttpActionResult Export(
            DateTime? startDate = null,
            DateTime? endDate = null,
            int? workshopId = null)
        {
            // The rows the daily list selects with the same filters, all in one page.
            var result = _productionService.GetList(new ProductionQuery { StartDate = startDate, EndDate = endDate, WorkshopId = workshopId, PageSize = int.MaxValue });
            // Only the Items of the result are sent, as { list }; the paging fields that the daily
            // endpoint returns are left out.
            return Ok(ApiResponse<object>.Success(new { list = result.Items }));
        }

        #endregion

        #region 维度统计

        [HttpGet]
        [Route("machine/summary")]
        public IHttpActionResult GetMachineSummary(
            DateTime? startDate = null,
            DateTime? endDate = null,
            int? workshopId = null)
        {
            // The machine summary filters by date and workshop; the machine list at the next route
            // also accepts a single machineId.
            var result = _productionService.GetMachineSummary(startDate, endDate, workshopId);
            return Ok(ApiResponse<MachineProductionSummaryResponse>.Success(result));
        }

        [HttpGet]
        [Route("machine/list")]
        public IHttpActionResult GetMachineList(
            DateTime? startDate = null,
            DateTime? endDate = null,
            int? workshopId = null,
            int? machineId = null)
        {
            var list = _productionService.GetMachineList(startDate, endDate, workshopId, machineId);
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("worker/summary")]
        public IHttpActionResult GetWorkerSummary(
            DateTime? startDate = null,
            DateTime? endDate = null)
        {
            // The worker summary takes only a date range, with no workshop filter, while the
            // worker list adds an optional workerId.
            var result = _productionService.GetWorkerSummary(startDate, endDate);
            return Ok(ApiResponse<WorkerProductionSummaryResponse>.Success(result));
        }

        [HttpGet]
        [Route("worker/list")]
        public IHttpActionResult GetWorkerList(
            DateTime? startDate = null,
            DateTime? endDate = null,
            int? workerId = null)
        {
            var list = _productionService.GetWorkerList(startDate, endDate, workerId);
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("program/summary")]
        public IHttpActionResult GetProgramSummary(
            DateTime? startDate = null,
            DateTime? endDate = null,
            int? workshopId = null)
        {
            var result = _productionService.GetProgramSummary(startDate, endDate, workshopId);
            return Ok(ApiResponse<ProgramProductionSummaryResponse>.Success(result));
        }

        [HttpGet]
        [Route("program/list")]
        public IHttpActionResult GetProgramList(
            DateTime? startDate = null,
            DateTime? endDate = null,
            string programName = null)
        {
            // programName is passed as a string filter, and null leaves it unset for the service.
            var list = _productionService.GetProgramList(startDate, endDate, programName);
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        #endregion
    }
}
