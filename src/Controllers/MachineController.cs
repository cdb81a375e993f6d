/*
 * Exposes create, read, update, delete and monitoring endpoints for machines under
 * api/admin/machine. Each action passes straight through to IMachineService and adds no checks of
 * its own. Routes with {id:int} match only integer ids, so a non-numeric segment never reaches
 * these actions. Update, Delete and ToggleEnabled return a success envelope with null data, and
 * Create returns the new id. The production, collect-record and tag actions wrap their results in
 * a list field, while the detail and status actions return theirs directly.
 */
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Machine;
using CncModels.Entity;
using CncService.Interface;
using CncRepository.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// 机床设备控制器
    /// </summary>
    [RoutePrefix("api/admin/machine")]
    [JwtAuthFilter]
    public class MachineController : ApiController
    {
        private readonly IMachineService _machineService;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="machineService">机床设备服务</param>
        public MachineController(IMachineService machineService)
        {
            _machineService = machineService;
        }

        /// <summary>
        /// 机床列表
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>分页机床列表</returns>
        [HttpGet]
        [Route("")]
        public IHttpActionResult GetList([FromUri] MachineQuery query)
        {
            // A query left null by binding is replaced with a default MachineQuery, so the service
            // never sees null.
            if (query == null)
            {
                query = new MachineQuery();
            }

            var result = _machineService.GetList(query);
            return Ok(ApiResponse<PagedResult<MachineListItem>>.Success(result));
        }

        /// <summary>
        /// 机床详情
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>机床详情</returns>
        [HttpGet]
        [Route("{id:int}")]
        public IHttpActionResult GetById(int id)
        {
            // The service result is wrapped as a success whatever it is, and this action has no
            // not-found branch.
            var result = _machineService.GetById(id);
            return Ok(ApiResponse<MachineDetailResponse>.Success(result));
        }

        /// <summary>
        /// 新建机床
        /// </summary>
        /// <param name="request">创建请求</param>
        /// <returns>创建结果</returns>
        [HttpPost]
        [Route("")]
        public IHttpActionResult Create([FromBody] CreateMachineRequest request)
        {
            // The bound request goes to the service as is. The int the service returns becomes the
            // id field of the response data.
            int id = _machineService.Create(request);

            return Ok(ApiResponse<object>.Success(new { id = id }));
        }

        /// <summary>
        /// 更新机床
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <param name="request">更新请求</param>
        /// <returns>更新结果</returns>
        [HttpPut]
        [Route("{id:int}")]
        public IHttpActionResult Update(int id, [FromBody] UpdateMachineRequest request)
        {
            _machineService.Update(id, request);
            return Ok(ApiResponse<object>.Success(null));
        }

        /// <summary>
        /// 删除机床
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>删除结果</returns>
        [HttpDelete]
        [Route("{id:int}")]
        public IHttpActionResult Delete(int id)
        {
            _machineService.Delete(id);
            return Ok(ApiResponse<object>.Success(null));
        }

        /// <summary>
        /// 批量删除机床
        /// </summary>
        /// <param name="request">批量删除请求</param>
        /// <returns>删除结果</returns>
        [HttpPost]
        [Route("batch-delete")]
        public IHttpActionResult BatchDelete([FromBody] BatchDeleteRequest request)
        {
            // request.Ids is read directly, so the body must bind to a non-null request.
            // successCount is whatever count the service returns.
            int result = _machineService.BatchDelete(request.Ids);
            return Ok(ApiResponse<object>.Success(new
            {
                successCount = result
            }));
        }

        /// <summary>
        /// 启用/禁用机床
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>操作结果</returns>
        [HttpPut]
        [Route("{id:int}/toggle")]
        public IHttpActionResult ToggleEnabled(int id)
        {
            // No request body is read; the resulting enabled state is determined entirely by the
            // service for this id.
            _machineService.ToggleEnabled(id);
            return Ok(ApiResponse<object>.Success(null));
        }

        /// <summary>
        /// 获取机床实时状态
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>机床状态</returns>
        [HttpGet]
        [Route("{id:int}/status")]
        public IHttpActionResult GetStatus(int id)
        {
            var result = _machineService.GetStatus(id);
            // The status response is returned directly rather than under a list field.
            return Ok(ApiResponse<MachineStatusResponse>.Success(result));
        }

        /// <summary>
        /// 获取今日生产数据
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>今日生产数据</returns>
        [HttpGet]
        [Route("{id:int}/production/today")]
        public IHttpActionResult GetTodayProduction(int id)
        {
            var result = _machineService.GetTodayProduction(id);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        /// <summary>
        /// 获取生产趋势
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>生产趋势数据</returns>
        [HttpGet]
        [Route("{id:int}/production/trend")]
        public IHttpActionResult GetProductionTrend(int id)
        {
            var result = _machineService.GetProductionTrend(id);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        /// <summary>
        /// 获取采集记录
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>采集记录列表</returns>
        [HttpGet]
        [Route("{id:int}/collect-records")]
        public IHttpActionResult GetCollectRecords(int id)
        {
            // The second argument is always null here, and this route gives clients no way to set
            // it.
            var result = _machineService.GetCollectRecords(id, null);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        /// <summary>
        /// 获取最新标签值
        /// </summary>
        /// <param name="id">机床ID</param>
        /// <returns>标签值列表</returns>
        [HttpGet]
        [Route("{id:int}/latest-tags")]
        public IHttpActionResult GetLatestTags(int id)
        {
            var result = _machineService.GetLatestTags(id);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }
    }
}
