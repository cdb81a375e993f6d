/*
 * Checks a bearer token for the controllers it decorates. The token needs three dot-separated
 * parts and an HMAC-SHA256 signature matching the JwtSecret app setting; when the payload has an
 * exp claim, that time must not have passed. The checks run in order, and the first failure sets
 * the response, which stops the action. If none fails, the response stays unset and the request
 * proceeds. Any exception raised while checking becomes a generic rejection.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http.Filters;
using CncModels.Dto;

namespace CncWebApi.Infrastructure
{
    public class JwtAuthFilter : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            var authHeader = actionContext.Request.Headers.Authorization;

            if (authHeader == null || !string.Equals(authHeader.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase))
            {
                Reject(actionContext, "Token缺失");
                return;
            }

            var token = authHeader.Parameter;
            if (string.IsNullOrWhiteSpace(token))
            {
                Reject(actionContext, "Token为空");
                return;
            }

            try
            {
                var parts = token.Split('.');
                if (parts.Length != 3)
                {
                    Reject(actionContext, "Token格式无效");
                    return;
                }

                // The secret is read from app settings on every request, and an empty or missing
                // value rejects all tokens.
                var secret = ConfigurationManager.AppSettings["JwtSecret"];
                if (string.IsNullOrEmpty(secret))
                {
                    Reject(actionContext, "服务端配置错误");
                    return;
                }

                // 验证签名
                using (var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(secret)))
                {
                    var signatureInput = $"{parts[0]}.{parts[1]}";
                    // The signature is recomputed over header and payload text exactly as
                    // received, re-encoded as base64url without padding, and compared in constant
                    // time, so the time taken tells nothing of how much of it matched.
                    var expectedSignature = Base64UrlEncode(hmac.ComputeHash(Encoding.UTF8.GetBytes(signatureInput)));

                    if (!FixedTimeEquals(expectedSignature, parts[2]))
                    {
                        Reject(actionContext, "Token签名无效");
                        return;
                    }
                }

                // 验证过期时间
                var payloadBytes = Base64UrlDecode(parts[1]);
                var payloadJson = Encoding.UTF8.GetString(payloadBytes);

                // The regex needs the exact text "exp": followed directly by digits. A payload
                // without that match skips the expiry check.
                var expMatch = Regex.Match(payloadJson, @"""exp"":(\d+)");
                if (expMatch.Success)
                {
                    // An exp too large for a long throws here and ends in the generic rejection
                    // below.
                    var exp = long.Parse(expMatch.Groups[1].Value);
                    var nowSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    // Expiry is strict: with exp 1000 a token is still accepted at second 1000 and
                    // rejected from 1001.
                    if (nowSeconds > exp)
                    {
                        Reject(actionContext, "Token已过期");
                        return;
                    }
                }
            }
            catch (Exception)
            {
                Reject(actionContext, "Token验证失败");
                return;
            }
        }

        private void Reject(System.Web.Http.Controllers.HttpActionContext actionContext, string message)
        {
            var response = ApiResponse<object>.Fail(40101, message);
            // Rejections answer HTTP 200 with code 40101 in the envelope, so clients must read the
            // code, not the status.
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.OK, response);
        }

        private static bool FixedTimeEquals(string a, string b)
        {
            // Lengths are folded into the difference so unequal strings fail. For example, "ab"
            // against "abc" gives 2 xor 3 = 1, and OR-ing over two chars cannot clear it.
            var diff = a.Length ^ b.Length;
            for (var i = 0; i < a.Length && i < b.Length; i++)
                diff |= a[i] ^ b[i];
            return diff == 0;
        }

        private static string Base64UrlEncode(byte[] input)
        {
            return Convert.ToBase64String(input)
                .Replace("+", "-")
                .Replace("/", "_")
                .TrimEnd('=');
        }

        private static byte[] Base64UrlDecode(string input)
        {
            var base64 = input.Replace("-", "+").Replace("_", "/");
            // Padding is restored from the remainder: 2 needs two '=' and 3 needs one. A remainder
            // of 1 is left as is and makes FromBase64String throw, which the caller turns into a
            // rejection.
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Convert.FromBase64String(base64);
        }
    }
}
