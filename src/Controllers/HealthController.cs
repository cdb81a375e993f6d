/*
 * Reports liveness at api/health with a fixed status and the server's local time, and carries no
 * JwtAuthFilter attribute, unlike the admin controllers.
 */
using System;
using System.Web.Http;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// 健康检查控制器
    /// </summary>
    [RoutePrefix("api")]
    public class HealthController : ApiController
    {
        /// <summary>
        /// 健康检查
        /// </summary>
        [HttpGet]
        [Route("health")]
        public IHttpActionResult Check()
        {
            return Ok(new { status = "healthy", time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }
    }
}
