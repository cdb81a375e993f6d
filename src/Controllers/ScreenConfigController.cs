/*
 * Provides admin create, update and delete actions for screen display configs and screen filter
 * entries, each delegating to IScreenService and answering with a success ApiResponse. An empty
 * body is rejected by throwing BusinessException with code 40000, and update routes take the id
 * from the URL. Toggling reads the whole config list, flips one entry's IsEnabled and writes it
 * back through the same UpdateConfig call that the PUT route uses.
 */
using CncModels.Dto;
using CncModels.Entity;
using CncService.Interface;
using System.Linq;
using System.Web.Http;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/admin")]
    [Infrastructure.JwtAuthFilter]
    public class ScreenConfigController : ApiController
    {
        private readonly IScreenService _screenService;

        public ScreenConfigController(IScreenService screenService)
        {
            _screenService = screenService;
        }

        #region 大屏配置

        [HttpGet]
        [Route("screen-config")]
        public IHttpActionResult GetConfigs()
        {
            var list = _screenService.GetConfigs();
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpPut]
        [Route("screen-config/{id:int}")]
        public IHttpActionResult UpdateConfig(int id, [FromBody] ScreenConfig entity)
        {
            if (entity == null)
                throw new CncService.BusinessException(40000, "请求参数不能为空");

            // The route id overwrites any id in the body, so a PUT always updates the record named
            // in the URL.
            entity.Id = id;
            _screenService.UpdateConfig(entity);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpDelete]
        [Route("screen-config/{id:int}")]
        public IHttpActionResult DeleteConfig(int id)
        {
            _screenService.DeleteConfig(id);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpPut]
        [Route("screen-config/{id:int}/toggle")]
        public IHttpActionResult ToggleConfig(int id)
        {
            // No single-config lookup is used; the full list is fetched and searched by id, and a
            // missing id throws code 40002.
            var configs = _screenService.GetConfigs();
            var entity = configs.FirstOrDefault(c => c.Id == id);
            if (entity == null)
                throw new CncService.BusinessException(40002, "配置不存在");

            // An IsEnabled of 1 becomes 0 and every other value becomes 1, e.g. 0 becomes 1 and 2
            // becomes 1.
            entity.IsEnabled = entity.IsEnabled == 1 ? 0 : 1;
            _screenService.UpdateConfig(entity);
            return Ok(ApiResponse<object>.Success());
        }

        #endregion

        #region 筛选项

        [HttpGet]
        [Route("screen-filter")]
        public IHttpActionResult GetFilters(string screenKey = null)
        {
            // Only a null screenKey falls back to "main_screen"; the full filter entities are
            // returned here.
            var list = _screenService.GetFilters(screenKey ?? "main_screen");
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpPost]
        [Route("screen-filter")]
        public IHttpActionResult CreateFilter([FromBody] ScreenFilter entity)
        {
            if (entity == null)
                throw new CncService.BusinessException(40000, "请求参数不能为空");

            // The id the service returns for the new filter is sent back as { id }.
            var id = _screenService.CreateFilter(entity);
            return Ok(ApiResponse<object>.Success(new { id }));
        }

        [HttpPut]
        [Route("screen-filter/{id:int}")]
        public IHttpActionResult UpdateFilter(int id, [FromBody] ScreenFilter entity)
        {
            if (entity == null)
                throw new CncService.BusinessException(40000, "请求参数不能为空");

            entity.Id = id;
            _screenService.UpdateFilter(entity);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpDelete]
        [Route("screen-filter/{id:int}")]
        public IHttpActionResult DeleteFilter(int id)
        {
            _screenService.DeleteFilter(id);
            return Ok(ApiResponse<object>.Success());
        }

        #endregion
    }
}
