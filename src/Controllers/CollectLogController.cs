/*
 * Exposes read-only HTTP GET endpoints under api/admin/collect-log for collection analysis
 * records, collection cycle logs and raw collection data. Analysis and cycle requests go to
 * ICollectLogService, while raw-data requests go straight to ICollectRawRepository, so the two
 * sources are queried independently and share no state beyond the injected dependencies. The
 * JwtAuthFilter attribute on the class covers every action. Each action wraps its result in
 * ApiResponse.Success, except a raw-detail lookup that finds nothing, which returns a plain 404.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using CncModels.Dto;
using CncModels.Dto.CollectLog;
using CncModels.Entity;
using CncService.Interface;
using CncRepository.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// 采集日志接口，提供采集日志查询功能
    /// </summary>
    [RoutePrefix("api/admin/collect-log")]
    [JwtAuthFilter]
    public class CollectLogController : ApiController
    {
        private readonly ICollectLogService _collectLogService;
        private readonly ICollectRawRepository _rawRepository;

        /// <summary>
        /// Both dependencies are required: a null argument throws ArgumentNullException during
        /// construction, so no action has to guard against a missing service or repository.
        /// </summary>
        public CollectLogController(
            ICollectLogService collectLogService,
            ICollectRawRepository rawRepository)
        {
            _collectLogService = collectLogService ?? throw new ArgumentNullException(nameof(collectLogService));
            _rawRepository = rawRepository ?? throw new ArgumentNullException(nameof(rawRepository));
        }

        /// <summary>
        /// 采集分析记录结果搜索列表
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns>分页列表</returns>
        [HttpGet]
        [Route("analysis")]
        [ResponseType(typeof(ApiResponse<PagedResult<CollectAnalysisListItem>>))]
        public IHttpActionResult GetAnalysisList([FromUri] CollectAnalysisQuery query)
        {
            // Model binding can leave a [FromUri] complex parameter null, for example when no
            // query-string values are supplied. A default query is substituted so the service
            // never receives null and applies whatever defaults CollectAnalysisQuery starts with.
            if (query == null)
            {
                query = new CollectAnalysisQuery();
            }

            var result = _collectLogService.GetAnalysisList(query);
            return Ok(ApiResponse<PagedResult<CollectAnalysisListItem>>.Success(result));
        }

        /// <summary>
        /// 获取采集分析记录详情
        /// </summary>
        /// <param name="id">分析记录ID</param>
        /// <returns>详情</returns>
        [HttpGet]
        [Route("analysis/{id:long}")]
        [ResponseType(typeof(ApiResponse<CollectAnalysisDetail>))]
        public IHttpActionResult GetAnalysisDetail(long id)
        {
            // Whatever the service returns for this id is wrapped as a success, and this action
            // has no not-found branch. The {id:long} route constraint means a non-numeric segment
            // never reaches it.
            var result = _collectLogService.GetAnalysisDetail(id);
            return Ok(ApiResponse<CollectAnalysisDetail>.Success(result));
        }

        /// <summary>
        /// 根据原始数据日志ID获取关联的分析记录列表
        /// </summary>
        /// <param name="rawLogId">原始数据日志ID</param>
        /// <returns>分析记录列表</returns>
        [HttpGet]
        [Route("analysis/by-raw/{rawLogId:long}")]
        [ResponseType(typeof(ApiResponse<System.Collections.Generic.List<CollectAnalysisListItem>>))]
        public IHttpActionResult GetAnalysisByRawLogId(long rawLogId)
        {
            var result = _collectLogService.GetAnalysisByRawLogId(rawLogId);
            return Ok(ApiResponse<System.Collections.Generic.List<CollectAnalysisListItem>>.Success(result));
        }

        /// <summary>
        /// 采集周期日志列表
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns>分页列表</returns>
        [HttpGet]
        [Route("cycle")]
        [ResponseType(typeof(ApiResponse<PagedResult<CollectCycleListItem>>))]
        public IHttpActionResult GetCycleList([FromUri] CollectCycleQuery query)
        {
            if (query == null)
            {
                query = new CollectCycleQuery();
            }

            var result = _collectLogService.GetCycleList(query);
            return Ok(ApiResponse<PagedResult<CollectCycleListItem>>.Success(result));
        }

        /// <summary>
        /// 采集原始数据日志列表
        /// </summary>
        /// <param name="collectAddressId">采集地址ID可选</param>
        /// <param name="page">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <returns>分页列表</returns>
        [HttpGet]
        [Route("raw")]
        [ResponseType(typeof(ApiResponse<PagedResult<CollectRaw>>))]
        public IHttpActionResult GetRawList([FromUri] int? collectAddressId = null, [FromUri] int page = 1, [FromUri] int pageSize = 20)
        {
            PagedResult<CollectRaw> result;
            // With an address id, only that address's raw records are paged. Without one, all raw
            // records are paged. page and pageSize default to 1 and 20 and reach the repository
            // unchecked.
            if (collectAddressId.HasValue)
            {
                result = _rawRepository.GetByAddressId(collectAddressId.Value, page, pageSize);
            }
            else
            {
                result = _rawRepository.GetAll(page, pageSize);
            }
            return Ok(ApiResponse<PagedResult<CollectRaw>>.Success(result));
        }

        /// <summary>
        /// 获取采集原始数据日志详情
        /// </summary>
        /// <param name="id">原始数据日志ID</param>
        /// <returns>详情</returns>
        [HttpGet]
        [Route("raw/{id:long}")]
        [ResponseType(typeof(ApiResponse<CollectRaw>))]
        public IHttpActionResult GetRawDetail(long id)
        {
            var entity = _rawRepository.GetById(id);
            // A missing raw record yields a bare 404 with no ApiResponse envelope, so callers of
            // this route must handle two response shapes.
            if (entity == null)
            {
                return NotFound();
            }
            return Ok(ApiResponse<CollectRaw>.Success(entity));
        }
    }
}
