/*
 * Serves dashboard statistics and controls a separate collector service. Chart and summary actions
 * pass their optional date range, top count and sort order to IDashboardService, and most wrap the
 * returned collection in an object with a single list field. The collector actions have routes
 * starting with ~/, so they ignore the class prefix and live under api/admin/collector while still
 * carrying the class's JwtAuthFilter. They post to a process on localhost port 5800 through
 * ForwardToCollector. Every action here returns HTTP 200, and failures are signalled only by the
 * code inside ApiResponse.Fail.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Dashboard;
using CncService.Interface;
using CncRepository.Interface;
using CncWebApi.Infrastructure;
using Newtonsoft.Json;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// 仪表盘数据控制器
    /// 提供首页核心统计数据等接口
    /// </summary>
    [RoutePrefix("api/admin/dashboard")]
    [JwtAuthFilter]
    public class DashboardController : ApiController
    {
        private readonly IDashboardService _dashboardService;
        private readonly ISysConfigRepository _sysConfigRepository;

        public DashboardController(
            IDashboardService dashboardService,
            ISysConfigRepository sysConfigRepository)
        {
            _dashboardService = dashboardService;
            _sysConfigRepository = sysConfigRepository;
        }

        /// <summary>
        /// 获取首页核心统计数据
        /// </summary>
        /// <returns>核心统计数据</returns>
        [HttpGet]
        [Route("summary")]
        public IHttpActionResult GetSummary()
        {
            var result = _dashboardService.GetSummary();
            return Ok(ApiResponse<DashboardSummaryResponse>.Success(result));
        }

        #region 统计图表

        [HttpGet]
        [Route("workshop-production")]
        public IHttpActionResult GetWorkshopProduction(
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null)
        {
            var result = _dashboardService.GetWorkshopProduction(startDate, endDate);
            // Wrapping the result in { list = result } gives the JSON data a single list field.
            // The ranking, trend, alert and program actions use the same shape.
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("machine-rank")]
        public IHttpActionResult GetMachineRank(
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] int top = 10,
            [FromUri] string sortOrder = "desc")
        {
            // top and sortOrder are forwarded unvalidated. With no query string this asks for the
            // top 10 in "desc" order, and any other sortOrder text is left to the service to
            // interpret.
            var result = _dashboardService.GetMachineRank(startDate, endDate, top, sortOrder);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("worker-rank")]
        public IHttpActionResult GetWorkerRank(
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] int top = 10,
            [FromUri] string sortOrder = "desc")
        {
            var result = _dashboardService.GetWorkerRank(startDate, endDate, top, sortOrder);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("trend")]
        public IHttpActionResult GetProductionTrend(
            [FromUri] int days = 7)
        {
            var result = _dashboardService.GetProductionTrend(days);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("machine-status-distribution")]
        public IHttpActionResult GetMachineStatusDistribution()
        {
            var result = _dashboardService.GetMachineStatusDistribution();
            // The distribution result is returned as is, not under a list field, so its shape
            // comes straight from the service.
            return Ok(ApiResponse<object>.Success(result));
        }

        [HttpGet]
        [Route("recent-alerts")]
        public IHttpActionResult GetRecentAlerts(
            [FromUri] int count = 5)
        {
            var result = _dashboardService.GetRecentAlerts(count);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("program-rank")]
        public IHttpActionResult GetProgramRank(
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] int top = 10,
            [FromUri] string sortOrder = "desc")
        {
            var result = _dashboardService.GetProgramRank(startDate, endDate, top, sortOrder);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        [HttpGet]
        [Route("program-distribution")]
        public IHttpActionResult GetProgramDistribution(
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] int top = 10)
        {
            var result = _dashboardService.GetProgramDistribution(startDate, endDate, top);
            return Ok(ApiResponse<object>.Success(new { list = result }));
        }

        #endregion

        #region 采集服务控制

        [HttpGet]
        [Route("~/api/admin/collector/status")]
        public IHttpActionResult GetCollectorStatus()
        {
            var result = _dashboardService.GetCollectorStatus();
            return Ok(ApiResponse<object>.Success(result));
        }

        [HttpPost]
        [Route("~/api/admin/collector/start")]
        public IHttpActionResult StartCollector()
        {
            // 先检查采集服务状态
            try
            {
                // The status is checked first so that known states get a specific failure code
                // instead of a call to the collector. Any exception thrown while checking is
                // swallowed, and the start request is then forwarded anyway.
                var statusResult = _dashboardService.GetCollectorStatus();
                string status = null;
                string serviceStatus = null;

                if (statusResult != null)
                {
                    // The as-string casts turn a non-string value into null, and a null value
                    // matches none of the checks below.
                    status = statusResult.status as string;
                    serviceStatus = statusResult.serviceStatus as string;
                }

                // 状态检查
                if (!string.IsNullOrEmpty(serviceStatus) && string.Equals(serviceStatus, "NotInstalled", StringComparison.OrdinalIgnoreCase))
                {
                    return Ok(ApiResponse<object>.Fail(40001, "采集服务未安装，请先在服务器上运行 install.ps1 安装服务"));
                }

                // 已经在运行中，无需启动
                if (status == "running")
                {
                    return Ok(ApiResponse<object>.Fail(40002, "采集服务已在运行中，无需再次启动"));
                }

                // 已停止，需手动启动Windows服务
                if (status == "stopped")
                {
                    // The status comparisons are exact and case-sensitive, unlike the
                    // OrdinalIgnoreCase serviceStatus check. A status of "Running", or a null
                    // status, therefore passes all three checks and is forwarded.
                    return Ok(ApiResponse<object>.Fail(40003, "采集服务已停止，请手动启动Windows服务"));
                }
            }
            catch
            {
                // 状态检查出错，继续尝试启动
            }

            return ForwardToCollector("/api/collector/start");
        }

        [HttpPost]
        [Route("~/api/admin/collector/stop")]
        public IHttpActionResult StopCollector()
        {
            return ForwardToCollector("/api/collector/stop");
        }

        [HttpPost]
        [Route("~/api/admin/collector/refresh")]
        public IHttpActionResult RefreshCollectorConfig()
        {
            return ForwardToCollector("/api/collector/refresh");
        }

        [HttpPost]
        [Route("~/api/admin/collector/daily-summary")]
        public IHttpActionResult RunDailySummary()
        {
            return ForwardToCollector("/api/collector/daily-summary");
        }

        /// <summary>
        /// The field is static, so one HttpClient serves every controller instance. The 10-second
        /// timeout bounds each forwarded call, and a timeout ends in ForwardToCollector's catch as
        /// code 50001.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };

        private IHttpActionResult ForwardToCollector(string path)
        {
            try
            {
                // The key is read through ISysConfigRepository on every call, so a changed
                // collector_api_key applies to the next request. A missing row or a null value
                // falls back to the literal below.
                string apiKey = _sysConfigRepository.GetByKey("collector_api_key")?.ConfigValue
                    ?? "YOUR_COLLECTOR_API_KEY";

                var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost:5800" + path);
                request.Headers.Add("X-Api-Key", apiKey);

                var response = _httpClient.SendAsync(request).Result;
                var content = response.Content.ReadAsStringAsync().Result;

                // A status other than 2xx (a refused key, a failed command) is a failure with the
                // collector's answer; otherwise its body is parsed as JSON and echoed back as the message.
                if (!response.IsSuccessStatusCode)
                    return Ok(ApiResponse<object>.Fail(50001, $"采集服务返回错误({(int)response.StatusCode}): {content}"));
                // The parsed JSON body is nested under message, so the client receives the
                // collector's reply as a structured value rather than as text.
                return Ok(ApiResponse<object>.Success(new
                {
                    success = true,
                    message = JsonConvert.DeserializeObject(content)
                }));
            }
            catch (Exception ex)
            {
                // Every failure comes back as HTTP 200 with code 50001. This includes a non-JSON
                // collector body on success, which makes DeserializeObject throw.
                return Ok(ApiResponse<object>.Fail(50001, "采集服务连接失败: " + ex.Message));
            }
        }
        #endregion
    }
}
