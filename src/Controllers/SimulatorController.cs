using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using CncModels.Dto;
using CncWebApi.Infrastructure;
using Newtonsoft.Json;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// Routes sit under api/admin/simulator, and JwtAuthFilter runs before every action.
    /// </summary>
    [RoutePrefix("api/admin/simulator")]
    [JwtAuthFilter]
    public class SimulatorController : ApiController
    {
        /// <summary>
        /// One static client serves every request and every target. The 10-second timeout turns a
        /// stalled simulator into an exception, which the relay methods report as a connection
        /// failure.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };

        /// <summary>
        /// This is read once, on first use of the class, so changing the setting needs an
        /// application restart. Paths that start with / are appended directly, so the value should
        /// not end with a slash.
        /// </summary>
        private static readonly string _gatewayUrl =
            ConfigurationManager.AppSettings["SimulatorGatewayUrl"] ?? "http://localhost:9000";

        /// <summary>
        /// Ping模拟器网关，检查连接状态
        /// </summary>
        [HttpGet]
        [Route("ping")]
        public IHttpActionResult Ping()
        {
            // Only the status code matters and the body is never read. A success status gives
            // connected true, and a non-success status gives false. A timeout or refused
            // connection lands in the catch and also gives false, so Ping never returns Fail.
            try
            {
                var response = _httpClient.GetAsync($"{_gatewayUrl}/admin/api/status").Result;
                return Ok(ApiResponse<object>.Success(new { connected = response.IsSuccessStatusCode }));
            }
            catch
            {
                return Ok(ApiResponse<object>.Success(new { connected = false }));
            }
        }

        /// <summary>
        /// 获取所有模拟DB端口地址列表
        /// </summary>
        [HttpGet]
        [Route("addresses")]
        public IHttpActionResult GetAddresses()
        {
            return ForwardToGateway("/admin/api/db-addresses");
        }

        /// <summary>
        /// 获取所有模拟地址运行状态
        /// </summary>
        [HttpGet]
        [Route("status")]
        public IHttpActionResult GetStatus()
        {
            // This targets the same gateway path that Ping probes, but here the simulator's body
            // is returned.
            return ForwardToGateway("/admin/api/status");
        }

        /// <summary>
        /// 启动指定模拟DB端口
        /// </summary>
        [HttpPost]
        [Route("start")]
        public IHttpActionResult Start()
        {
            // The caller's JSON body is relayed untouched, and this controller neither reads nor
            // validates it.
            return ForwardToGatewayPost("/admin/api/start-address");
        }

        /// <summary>
        /// 停止指定模拟DB端口
        /// </summary>
        [HttpPost]
        [Route("stop")]
        public IHttpActionResult Stop()
        {
            return ForwardToGatewayPost("/admin/api/stop-address");
        }

        /// <summary>
        /// 启动全部模拟DB端口
        /// </summary>
        [HttpPost]
        [Route("start-all")]
        public IHttpActionResult StartAll()
        {
            return ForwardToGatewayPost("/admin/api/start-all");
        }

        /// <summary>
        /// 停止全部模拟DB端口
        /// </summary>
        [HttpPost]
        [Route("stop-all")]
        public IHttpActionResult StopAll()
        {
            return ForwardToGatewayPost("/admin/api/stop-all");
        }

        /// <summary>
        /// 从数据库重新加载端口配置
        /// </summary>
        [HttpPost]
        [Route("reload")]
        public IHttpActionResult Reload()
        {
            return ForwardToGatewayPost("/admin/api/reload-db");
        }

        /// <summary>
        /// 获取指定端口地址的设备状态
        /// </summary>
        [HttpGet]
        [Route("address/{port}/status")]
        public IHttpActionResult GetAddressStatus(int port)
        {
            // For address routes the route port is the only input, and it targets localhost
            // directly, bypassing the gateway URL.
            return ForwardToAddress(port, "/admin/api/status");
        }

        /// <summary>
        /// 启动单个DB地址的数据生成
        /// </summary>
        [HttpPost]
        [Route("address/{port}/start")]
        public IHttpActionResult StartAddress(int port)
        {
            // Address-level POSTs send the body to that port's own listener, not to the gateway.
            return ForwardToAddressPost(port, "/admin/api/start");
        }

        /// <summary>
        /// 停止单个DB地址的数据生成
        /// </summary>
        [HttpPost]
        [Route("address/{port}/stop")]
        public IHttpActionResult StopAddress(int port)
        {
            return ForwardToAddressPost(port, "/admin/api/stop");
        }

        /// <summary>
        /// 手动触发事件
        /// </summary>
        [HttpPost]
        [Route("address/{port}/event")]
        public IHttpActionResult TriggerEvent(int port)
        {
            return ForwardToAddressPost(port, "/admin/api/event");
        }

        /// <summary>
        /// 设置写入间隔
        /// </summary>
        [HttpPost]
        [Route("address/{port}/interval")]
        public IHttpActionResult SetInterval(int port)
        {
            // Any interval value exists only in the relayed body, and nothing here checks its
            // range.
            return ForwardToAddressPost(port, "/admin/api/interval");
        }

        /// <summary>
        /// 模拟网络开关
        /// </summary>
        [HttpPost]
        [Route("address/{port}/network")]
        public IHttpActionResult SetNetwork(int port)
        {
            return ForwardToAddressPost(port, "/admin/api/network");
        }

        /// <summary>
        /// 模式切换
        /// </summary>
        [HttpPost]
        [Route("address/{port}/mode")]
        public IHttpActionResult SetMode(int port)
        {
            return ForwardToAddressPost(port, "/admin/api/mode");
        }

        /// <summary>
        /// 获取指定端口的操作日志
        /// </summary>
        [HttpGet]
        [Route("address/{port}/logs")]
        public IHttpActionResult GetLogs(int port)
        {
            // Logs, stats, history and summaries are all plain GET relays. Their shape is whatever
            // the address returns.
            return ForwardToAddress(port, "/admin/api/logs");
        }

        /// <summary>
        /// 获取指定端口的统计数据
        /// </summary>
        [HttpGet]
        [Route("address/{port}/stats")]
        public IHttpActionResult GetStats(int port)
        {
            return ForwardToAddress(port, "/admin/api/stats");
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        [HttpPost]
        [Route("address/{port}/add-device")]
        public IHttpActionResult AddDevice(int port)
        {
            return ForwardToAddressPost(port, "/admin/api/add-device");
        }

        /// <summary>
        /// 移除设备
        /// </summary>
        [HttpPost]
        [Route("address/{port}/remove-device")]
        public IHttpActionResult RemoveDevice(int port)
        {
            return ForwardToAddressPost(port, "/admin/api/remove-device");
        }

        /// <summary>
        /// 获取事件历史记录
        /// </summary>
        [HttpGet]
        [Route("address/{port}/event-history")]
        public IHttpActionResult GetEventHistory(int port)
        {
            return ForwardToAddress(port, "/admin/api/event-history");
        }

        /// <summary>
        /// 获取设备完整摘要
        /// </summary>
        [HttpGet]
        [Route("address/{port}/full-summary")]
        public IHttpActionResult GetFullSummary(int port)
        {
            return ForwardToAddress(port, "/admin/api/full-summary");
        }

        /// <summary>
        /// 获取指定端口的错误日志
        /// </summary>
        [HttpGet]
        [Route("address/{port}/error-log")]
        public IHttpActionResult GetErrorLog(int port)
        {
            return ForwardToAddress(port, "/admin/api/error-log");
        }

        #region 内部转发方法

        /// <summary>
        /// The body is read as text even when the status is a failure, so the simulator's own error
        /// text goes into the message. For example, a 404 becomes "模拟器返回错误(404): " followed by that
        /// text.
        /// </summary>
        private IHttpActionResult ForwardToGateway(string path)
        {
            try
            {
                var response = _httpClient.GetAsync($"{_gatewayUrl}{path}").Result;
                var content = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                    return Ok(ApiResponse<object>.Fail(50001, $"模拟器返回错误({(int)response.StatusCode}): {content}"));
                // DeserializeObject without a type yields a JToken tree, or null for an empty
                // body. JToken keys are written back as received, not camelCased. A success body
                // that is not JSON throws and is reported by the catch as a connection failure.
                var result = JsonConvert.DeserializeObject(content);
                return Ok(ApiResponse<object>.Success(result));
            }
            catch (Exception ex)
            {
                // Because the call blocks on .Result, errors arrive wrapped in AggregateException.
                // ex.Message is therefore usually the wrapper's generic text, not the inner error.
                return Ok(ApiResponse<object>.Fail(50001, $"模拟器连接失败: {ex.Message}"));
            }
        }

        /// <summary>
        /// None of the actions binds a body parameter, so Request.Content is still unread here and
        /// can be copied verbatim.
        /// </summary>
        private IHttpActionResult ForwardToGatewayPost(string path)
        {
            try
            {
                var body = Request.Content.ReadAsStringAsync().Result;
                // The content type is always set to application/json, whatever the caller sent. An
                // empty body is forwarded as empty JSON-typed content.
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                var request = new HttpRequestMessage(HttpMethod.Post, $"{_gatewayUrl}{path}") { Content = content };
                var response = _httpClient.SendAsync(request).Result;
                var responseContent = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                    return Ok(ApiResponse<object>.Fail(50001, $"模拟器返回错误({(int)response.StatusCode}): {responseContent}"));
                var result = JsonConvert.DeserializeObject(responseContent);
                return Ok(ApiResponse<object>.Success(result));
            }
            catch (Exception ex)
            {
                return Ok(ApiResponse<object>.Fail(50001, $"模拟器连接失败: {ex.Message}"));
            }
        }

        private IHttpActionResult ForwardToAddress(int port, string path)
        {
            try
            {
                // The port's range is not checked. A value such as 70000 makes the URI invalid,
                // and that exception is caught and reported as a connection failure for that port.
                var response = _httpClient.GetAsync($"http://localhost:{port}{path}").Result;
                var content = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                    return Ok(ApiResponse<object>.Fail(50001, $"模拟地址(端口{port})返回错误({(int)response.StatusCode}): {content}"));
                var result = JsonConvert.DeserializeObject(content);
                return Ok(ApiResponse<object>.Success(result));
            }
            catch (Exception ex)
            {
                return Ok(ApiResponse<object>.Fail(50001, $"模拟地址(端口{port})连接失败: {ex.Message}"));
            }
        }

        /// <summary>
        /// This combines the body relay of ForwardToGatewayPost with the per-port target of
        /// ForwardToAddress, so both failure messages name the port.
        /// </summary>
        private IHttpActionResult ForwardToAddressPost(int port, string path)
        {
            try
            {
                var body = Request.Content.ReadAsStringAsync().Result;
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                var request = new HttpRequestMessage(HttpMethod.Post, $"http://localhost:{port}{path}") { Content = content };
                var response = _httpClient.SendAsync(request).Result;
                var responseContent = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                    return Ok(ApiResponse<object>.Fail(50001, $"模拟地址(端口{port})返回错误({(int)response.StatusCode}): {responseContent}"));
                var result = JsonConvert.DeserializeObject(responseContent);
                return Ok(ApiResponse<object>.Success(result));
            }
            catch (Exception ex)
            {
                return Ok(ApiResponse<object>.Fail(50001, $"模拟地址(端口{port})连接失败: {ex.Message}"));
            }
        }

        #endregion
    }
}
