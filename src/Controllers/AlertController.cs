/*
 * Exposes alert endpoints under api/admin/alert, all guarded by the JWT filter on the class, and
 * hands each call straight to the injected alert service. Results come back in an ApiResponse
 * envelope inside HTTP 200, so clients read the envelope, not the status code.
 */
using System.Linq;
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Alert;
using CncService.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/admin/alert")]
    [JwtAuthFilter]
    public class AlertController : ApiController
    {
        private readonly IAlertService _alertService;

        public AlertController(IAlertService alertService)
        {
            _alertService = alertService;
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult GetList([FromUri] AlertQuery query)
        {
            // A missing query is replaced by a default AlertQuery so the service never receives
            // null.
            if (query == null)
                query = new AlertQuery();

            var page = _alertService.GetList(query);
            return Ok(ApiResponse<PagedResult<AlertListItem>>.Success(page));
        }

        [HttpGet]
        [Route("statistics")]
        public IHttpActionResult GetStatistics()
        {
            var statistics = _alertService.GetStatistics();
            return Ok(ApiResponse<AlertStatisticsResponse>.Success(statistics));
        }

        [HttpPut]
        [Route("{id:long}/resolve")]
        public IHttpActionResult Resolve(long id)
        {
            _alertService.Resolve(id);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpPost]
        [Route("batch-resolve")]
        public IHttpActionResult BatchResolve([FromBody] BatchResolveRequest request)
        {
            // The ids are materialized into a list before the service call, and the number the
            // service reports comes back as a count field.
            var ids = request.Ids.ToList();
            var count = _alertService.BatchResolve(ids);
            return Ok(ApiResponse<object>.Success(new { count }));
        }
    }
}
