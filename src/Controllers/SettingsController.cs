/*
 * Admin endpoints for reading and editing system configuration rows, changing the admin password
 * and managing workshops. Config and password work goes straight to the config repository, and
 * workshop calls pass unchanged to the workshop service. Each success is wrapped in
 * ApiResponse.Success. Bad input is raised as a BusinessException with a numeric code rather than
 * returned as a failed response.
 */
using System;
using System.Linq;
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Settings;
using CncModels.Entity;
using CncRepository.Interface;
using CncService;
using CncService.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    /// <summary>
    /// Routes sit under api/admin, and JwtAuthFilter runs before every action.
    /// </summary>
    [RoutePrefix("api/admin")]
    [JwtAuthFilter]
    public class SettingsController : ApiController
    {
        private readonly ISysConfigRepository _sysConfigRepository;
        private readonly IWorkshopService _workshopService;

        /// <summary>
        /// 构造函数，通过依赖注入获取系统配置和车间服务实例
        /// </summary>
        public SettingsController(ISysConfigRepository sysConfigRepository, IWorkshopService workshopService)
        {
            // There is no parameterless constructor, so instances must come from the
            // ServiceResolver installed in WebApiConfig.
            _sysConfigRepository = sysConfigRepository;
            _workshopService = workshopService;
        }

        /// <summary>
        /// 获取系统配置列表
        /// </summary>
        [HttpGet]
        [Route("sys-config")]
        public IHttpActionResult GetSysConfigList()
        {
            // Every config row is mapped to a list item and sent as { items: [...] }. With the
            // camelCase resolver, ConfigKey appears in the JSON as configKey.
            var configs = _sysConfigRepository.GetAll()
                .Select(c => new SysConfigListItem
                {
                    Id = c.Id,
                    ConfigKey = c.ConfigKey,
                    ConfigValue = c.ConfigValue,
                    ValueType = c.ValueType,
                    Description = c.Description
                }).ToList();

            return Ok(ApiResponse<object>.Success(new { items = configs }));
        }

        /// <summary>
        /// 更新系统配置值
        /// </summary>
        [HttpPut]
        [Route("sys-config/{id:int}")]
        public IHttpActionResult UpdateSysConfig(int id, [FromBody] UpdateSysConfigRequest request)
        {
            // A missing or unparseable body binds to null. Stopping here with code 40000 avoids
            // dereferencing request.ConfigValue.
            if (request == null)
            {
                throw new BusinessException(40000, "请求参数不能为空");
            }

            // The value is stored exactly as sent. This method does not check it against the row's
            // ValueType or confirm that the id exists.
            _sysConfigRepository.UpdateValue(id, request.ConfigValue);

            return Ok(ApiResponse<object>.Success(null));
        }

        /// <summary>
        /// 修改管理员密码
        /// </summary>
        [HttpPost]
        [Route("change-password")]
        public IHttpActionResult ChangePassword([FromBody] ChangePasswordRequest request)
        {
            if (request == null)
            {
                throw new BusinessException(40000, "请求参数不能为空");
            }

            // 使用BCrypt.Net-Next加密新密码
            string newPasswordHash = BCrypt.Net.BCrypt.HashPassword(request.NewPassword);

            // 从SysConfig表查找key为admin_password_hash的配置
            var passwordConfig = _sysConfigRepository.GetByKey("admin_password_hash");
            // The current admin password hash is stored as an ordinary config row under the key
            // admin_password_hash. Without that row there is nothing to verify against, so the
            // request fails with 40002.
            if (passwordConfig == null)
            {
                throw new BusinessException(40002, "密码配置未找到");
            }

            // 先校验原密码
            if (!BCrypt.Net.BCrypt.Verify(request.OldPassword ?? "", passwordConfig.ConfigValue))
            {
                // A null old password is checked as an empty string, so Verify never receives
                // null. A mismatch stops the request with 40001 before the stored hash is
                // overwritten.
                throw new BusinessException(40001, "原密码错误");
            }

            // 更新密码哈希
            _sysConfigRepository.UpdateValue(passwordConfig.Id, newPasswordHash);

            return Ok(ApiResponse<object>.Success(null));
        }

        #region 车间管理

        /// <summary>
        /// 获取车间列表，支持按关键字搜索
        /// </summary>
        [HttpGet]
        [Route("workshop")]
        public IHttpActionResult GetWorkshopList(string keyword = null)
        {
            // keyword is null when the query string leaves it out, and any filtering is done by
            // the service.
            var list = _workshopService.GetList(keyword);
            return Ok(ApiResponse<object>.Success(new { items = list }));
        }

        /// <summary>
        /// 新增车间
        /// </summary>
        [HttpPost]
        [Route("workshop")]
        public IHttpActionResult CreateWorkshop([FromBody] CreateWorkshopRequest request)
        {
            // The body is passed on without a null check here. The service returns the new
            // workshop's id, which is sent back as { id }.
            int id = _workshopService.Create(request);
            return Ok(ApiResponse<object>.Success(new { id }));
        }

        /// <summary>
        /// 更新车间信息
        /// </summary>
        [HttpPut]
        [Route("workshop/{id:int}")]
        public IHttpActionResult UpdateWorkshop(int id, [FromBody] UpdateWorkshopRequest request)
        {
            _workshopService.Update(id, request);
            return Ok(ApiResponse<object>.Success(null));
        }

        /// <summary>
        /// 删除车间
        /// </summary>
        [HttpDelete]
        [Route("workshop/{id:int}")]
        public IHttpActionResult DeleteWorkshop(int id)
        {
            _workshopService.Delete(id);
            return Ok(ApiResponse<object>.Success(null));
        }

        /// <summary>
        /// 启用/禁用车间
        /// </summary>
        [HttpPut]
        [Route("workshop/{id:int}/toggle")]
        public IHttpActionResult ToggleWorkshop(int id)
        {
            // This takes no body. The service decides the new enabled state from the stored one.
            _workshopService.ToggleEnabled(id);
            return Ok(ApiResponse<object>.Success(null));
        }

        #endregion
    }
}
