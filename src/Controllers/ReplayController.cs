/*
 * Lets an admin preview and then run a replay for one date. Both POST actions take a ReplayRequest
 * body and answer a missing body with 400. They pass only its Date to IReplayService and return
 * the service's ReplayPreview or ReplayResult in a success ApiResponse.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using CncModels.Dto;
using CncModels.Dto.CollectLog;
using CncService.Interface;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// 重传控制器
    /// </summary>
    [RoutePrefix("api/admin/replay")]
    [Infrastructure.JwtAuthFilter]
    public class ReplayController : ApiController
    {
        private readonly IReplayService _replayService;

        public ReplayController(IReplayService replayService)
        {
            // Fails at construction if the service is null, rather than on the first request.
            _replayService = replayService ?? throw new ArgumentNullException(nameof(replayService));
        }

        /// <summary>
        /// 重传预览
        /// </summary>
        [HttpPost]
        [Route("preview")]
        [ResponseType(typeof(ApiResponse<ReplayPreview>))]
        public IHttpActionResult Preview([FromBody] ReplayRequest request)
        {
            if (request == null)
                return BadRequest("请求参数错误");

            var preview = _replayService.PreviewReplay(request.Date);
            return Ok(ApiResponse<ReplayPreview>.Success(preview));
        }

        /// <summary>
        /// 执行重传
        /// </summary>
        [HttpPost]
        [Route("execute")]
        [ResponseType(typeof(ApiResponse<ReplayResult>))]
        public IHttpActionResult Execute([FromBody] ReplayRequest request)
        {
            if (request == null)
                return BadRequest("请求参数错误");

            // Uses the same body and null check as Preview; only the service call differs.
            var result = _replayService.ExecuteReplay(request.Date);
            return Ok(ApiResponse<ReplayResult>.Success(result));
        }
    }
}
