/*
 * Validates a login request, compares it with the admin name and BCrypt hash stored under two sys
 * config keys, and on success builds a signed JWT by hand. The header and a payload carrying sub,
 * iat and exp are each base64url-encoded and joined with a dot. That text is signed with
 * HMAC-SHA256, keyed by the UTF-8 bytes of the configured secret, and the three parts together
 * form the token. The token lives 24 hours, and the response reports the expiry in local time.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using CncModels.Dto.Login;
using CncRepository.Interface;
using CncService.Interface;
using Newtonsoft.Json;

namespace CncService.Impl
{
    /// <summary>
    /// Checks the admin user name and BCrypt password hash kept in sys config and issues an HS256
    /// JWT in the form JwtAuthFilter verifies: base64url segments without padding and an "exp" claim.
    /// </summary>
    public class AuthService : IAuthService
    {
        private const int TokenHours = 24;
        private readonly ISysConfigRepository _sysConfigRepository;
        private readonly string _jwtSecret;

        public AuthService(ISysConfigRepository sysConfigRepository, string jwtSecret)
        {
            _sysConfigRepository = sysConfigRepository;
            _jwtSecret = jwtSecret;
        }

        public LoginResponse Login(LoginRequest request)
        {
            // The username must contain non-whitespace text, but the password only has to be
            // non-empty, so a password made of spaces still goes to the hash check.
            if (string.IsNullOrWhiteSpace(request?.Username) || string.IsNullOrEmpty(request.Password))
                throw new BusinessException(40000, "用户名和密码不能为空");

            var username = _sysConfigRepository.GetByKey("admin_username")?.ConfigValue;
            var hash = _sysConfigRepository.GetByKey("admin_password_hash")?.ConfigValue;
            // A missing config key, a wrong name and a wrong password all give the same 40001 and
            // message. The name comparison is exact and case-sensitive.
            if (username == null || hash == null || request.Username != username || !BCrypt.Net.BCrypt.Verify(request.Password, hash))
                throw new BusinessException(40001, "用户名或密码错误");

            // One UtcNow read serves both exp and the response. iat reads the clock again a moment
            // later.
            var expiresAt = DateTimeOffset.UtcNow.AddHours(TokenHours);
            var header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = Base64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                sub = username,
                iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                exp = expiresAt.ToUnixTimeSeconds()
            })));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_jwtSecret)))
            {
                // The signature covers the encoded header and payload exactly as they appear in
                // the token.
                var signature = Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(header + "." + payload)));
                return new LoginResponse { Token = $"{header}.{payload}.{signature}", Username = username, ExpiresAt = expiresAt.LocalDateTime };
            }
        }

        /// <summary>
        /// Turns standard base64 into base64url: '+' becomes '-', '/' becomes '_', and padding is
        /// removed. For example, "ab+/cw==" becomes "ab-_cw".
        /// </summary>
        private static string Base64Url(byte[] input) =>
            Convert.ToBase64String(input).Replace("+", "-").Replace("/", "_").TrimEnd('=');
    }
}
