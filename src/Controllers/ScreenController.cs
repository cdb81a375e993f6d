/*
 * Feeds the public display screen under api/screen with read-only GET actions. They pull the
 * summary, collector status, production, rankings and machine status from the dashboard and screen
 * services, and also return the screen's filters and refresh interval. Unlike the admin
 * controllers, the class carries no JwtAuthFilter attribute. List results are wrapped as { list }
 * in a success ApiResponse, while summary, collector status and trend results are sent as
 * returned.
 */
using CncModels.Dto;
using CncModels.Dto.Common;
using CncRepository.Interface;
using CncService.Interface;
using System.Linq;
using System.Web.Http;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/screen")]
    public class ScreenController : ApiController
    {
        private readonly IDashboardService _dashboardService;
        private readonly IScreenService _screenService;
        private readonly ISysConfigRepository _sysConfigRepository;

        public ScreenController(IDashboardService dashboardService, IScreenService screenService, ISysConfigRepository sysConfigRepository)
        {
            _dashboardService = dashboardService;
            _screenService = screenService;
            _sysConfigRepository = sysConfigRepository;
        }

        [HttpGet]
        [Route("summary")]
        public IHttpActionResult GetSummary()
        {
            var result = _screenService.GetSummary();
            return Ok(ApiResponse<CncModels.Dto.Screen.ScreenSummaryResponse>.Success(result));
        }

        [HttpGet]
        [Route("collector-status")]
        public IHttpActionResult GetCollectorStatus()
        {
            var result = _dashboardService.GetCollectorStatus();
            return Ok(ApiResponse<object>.Success(result));
        }

        [HttpGet]
        [Route("workshop-production")]
        public IHttpActionResult GetWorkshopProduction()
        {
            // Both arguments are passed as null, and the action exposes no parameters to set them.
            var result = _dashboardService.GetWorkshopProduction(null, null);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("production-trend")]
        public IHttpActionResult GetProductionTrend(int days = 7)
        {
            // days comes from the query string with a default of 7 and is passed through without a
            // range check.
            var result = _dashboardService.GetProductionTrend(days);
            return Ok(ApiResponse<object>.Success(result));
        }

        [HttpGet]
        [Route("machine-rank")]
        public IHttpActionResult GetMachineRank(int top = 10)
        {
            // top defaults to 10 and is passed with null for the other two arguments, as in the
            // worker rank.
            var result = _dashboardService.GetMachineRank(null, null, top);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("worker-rank")]
        public IHttpActionResult GetWorkerRank(int top = 10)
        {
            var result = _dashboardService.GetWorkerRank(null, null, top);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("machine-status")]
        public IHttpActionResult GetMachineStatus()
        {
            var result = _dashboardService.GetMachineStatusDistribution();
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("filters")]
        public IHttpActionResult GetFilters(string screenKey = "main_screen")
        {
            // Unlike the admin screen-filter route, only two fields are sent: FilterValue as Value
            // and FilterType as Label.
            var filters = _screenService.GetFilters(screenKey)
                .Select(f => new SimpleOption { Value = f.FilterValue, Label = f.FilterType })
                .ToList();
            return Ok(ApiResponse<object>.Success(new { list = filters }));
        }

        [HttpGet]
        [Route("refresh-interval")]
        public IHttpActionResult GetRefreshInterval()
        {
            var config = _sysConfigRepository.GetByKey("screen_refresh_interval");
            // A missing key or a value that is not an integer gives 30, e.g. "15" gives 15 and
            // "abc" gives 30; any parsed integer, including zero or a negative number, is used as
            // is.
            var interval = config != null && int.TryParse(config.ConfigValue, out var v) ? v : 30;
            return Ok(ApiResponse<object>.Success(new { interval = interval }));
        }
    }
}
