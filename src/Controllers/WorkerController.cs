/*
 * Admin endpoints for worker records, their machine bindings and their production figures. Each
 * action checks at most its query and otherwise passes straight to IWorkerService, so validation
 * and not-found handling live in the service. Results go out in ApiResponse. Collections are
 * wrapped as { items = ... }, while the paged list is returned as the payload itself.
 */
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Worker;
using CncService.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// Routes sit under api/admin/worker, and JwtAuthFilter runs before every action.
    /// </summary>
    [RoutePrefix("api/admin/worker")]
    [JwtAuthFilter]
    public class WorkerController : ApiController
    {
        private readonly IWorkerService _workerService;

        /// <summary>
        /// There is no parameterless constructor, so the controller depends on the ServiceResolver
        /// set in WebApiConfig.
        /// </summary>
        public WorkerController(IWorkerService workerService)
        {
            _workerService = workerService;
        }

        /// <summary>
        /// 获取工人列表（分页+搜索+状态筛选）
        /// </summary>
        [HttpGet]
        [Route("")]
        public IHttpActionResult GetList([FromUri] WorkerQuery query)
        {
            // [FromUri] binding can give null when no query values are sent. Substituting a new
            // WorkerQuery means the service never sees null and the type's default values apply.
            if (query == null)
                query = new WorkerQuery();

            var result = _workerService.GetList(query);
            // The PagedResult is the payload directly, typed as PagedResult<WorkerListItem>,
            // rather than being nested under items.
            return Ok(ApiResponse<PagedResult<WorkerListItem>>.Success(result));
        }

        /// <summary>
        /// 获取工人详情
        /// </summary>
        [HttpGet]
        [Route("{id:int}")]
        public IHttpActionResult GetById(int id)
        {
            var result = _workerService.GetById(id);
            return Ok(ApiResponse<WorkerDetailResponse>.Success(result));
        }

        /// <summary>
        /// 新增工人
        /// </summary>
        [HttpPost]
        [Route("")]
        public IHttpActionResult Create([FromBody] CreateWorkerRequest request)
        {
            // The body goes to the service without a null check, and the new id comes back as { id
            // }.
            int workerId = _workerService.Create(request);
            return Ok(ApiResponse<object>.Success(new { id = workerId }));
        }

        /// <summary>
        /// 编辑工人信息
        /// </summary>
        [HttpPut]
        [Route("{id:int}")]
        public IHttpActionResult Update(int id, [FromBody] UpdateWorkerRequest request)
        {
            _workerService.Update(id, request);
            return Ok(ApiResponse<object>.Success());
        }

        /// <summary>
        /// 删除工人
        /// </summary>
        [HttpDelete]
        [Route("{id:int}")]
        public IHttpActionResult Delete(int id)
        {
            _workerService.Delete(id);
            return Ok(ApiResponse<object>.Success());
        }

        /// <summary>
        /// 批量删除工人
        /// </summary>
        [HttpPost]
        [Route("batch-delete")]
        public IHttpActionResult BatchDelete([FromBody] BatchDeleteRequest request)
        {
            // request.Ids is read directly, so a missing body throws before the service is called.
            // The service's returned count is reported as deletedCount.
            int deletedCount = _workerService.BatchDelete(request.Ids);
            return Ok(ApiResponse<object>.Success(new { deletedCount }));
        }

        /// <summary>
        /// 启用/禁用切换
        /// </summary>
        [HttpPut]
        [Route("{id:int}/toggle")]
        public IHttpActionResult ToggleEnabled(int id)
        {
            _workerService.ToggleEnabled(id);
            return Ok(ApiResponse<object>.Success());
        }

        /// <summary>
        /// 绑定设备
        /// </summary>
        [HttpPost]
        [Route("{id:int}/bind")]
        public IHttpActionResult BindMachine(int id, [FromBody] BindMachineRequest request)
        {
            // The worker comes from the route and only MachineId comes from the body. A missing
            // body dereferences null here.
            _workerService.BindMachine(id, request.MachineId);
            return Ok(ApiResponse<object>.Success());
        }

        /// <summary>
        /// 解绑设备
        /// </summary>
        [HttpPost]
        [Route("{id:int}/unbind")]
        public IHttpActionResult UnbindMachine(int id, [FromBody] BindMachineRequest request)
        {
            // This uses the same request type as binding, with the same route id and body
            // MachineId pairing.
            _workerService.UnbindMachine(id, request.MachineId);
            return Ok(ApiResponse<object>.Success());
        }

        /// <summary>
        /// 获取工人已绑定的设备列表
        /// </summary>
        [HttpGet]
        [Route("{id:int}/machines")]
        public IHttpActionResult GetMachines(int id)
        {
            var result = _workerService.GetMachines(id);
            return Ok(ApiResponse<object>.Success(new { items = result }));
        }

        /// <summary>
        /// 获取工人今天的产量统计
        /// </summary>
        [HttpGet]
        [Route("{id:int}/production/today")]
        public IHttpActionResult GetTodayProduction(int id)
        {
            // What counts as today, and how the items are grouped, is decided by the service. This
            // action only wraps the result.
            var result = _workerService.GetTodayProduction(id);
            return Ok(ApiResponse<object>.Success(new { items = result }));
        }

        /// <summary>
        /// 获取工人产量趋势
        /// </summary>
        [HttpGet]
        [Route("{id:int}/production/trend")]
        public IHttpActionResult GetProductionTrend(int id)
        {
            var result = _workerService.GetProductionTrend(id);
            return Ok(ApiResponse<object>.Success(new { items = result }));
        }

        /// <summary>
        /// 获取可绑定的机床列表
        /// </summary>
        [HttpGet]
        [Route("available-machines")]
        public IHttpActionResult GetAvailableMachines()
        {
            // This is not tied to a worker id. The service decides which machines are still free
            // to bind.
            var result = _workerService.GetAvailableMachines();
            return Ok(ApiResponse<object>.Success(new { items = result }));
        }
    }

    /// <summary>绑定设备请求</summary>
    public class BindMachineRequest
    {
        /// <summary>
        /// A body without machineId binds as 0, because an int cannot be null.
        /// </summary>
        public int MachineId { get; set; }
    }
}
