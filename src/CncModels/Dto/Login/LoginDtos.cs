/*
 * Credentials sent to log in, and the reply carrying a token, the username and the token's expiry
 * time.
 */
using System;

namespace CncModels.Dto.Login
{
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class LoginResponse
    {
        public string Token { get; set; }
        public string Username { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}
