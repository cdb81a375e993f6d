/*
 * Serves the login endpoint at api/admin/login. Unlike the admin controllers it carries no JWT
 * filter, so it is reachable without a token. It returns whatever the auth service builds from the
 * request inside a success envelope.
 */
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Login;
using CncService.Interface;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/admin")]
    public class AuthController : ApiController
    {
        private readonly IAuthService _authService;

        public AuthController(IAuthService authService)
        {
            _authService = authService;
        }

        [HttpPost]
        [Route("login")]
        public IHttpActionResult Login([FromBody] LoginRequest request)
        {
            var response = _authService.Login(request);
            return Ok(ApiResponse<LoginResponse>.Success(response));
        }
    }
}
