/*
 * Covers behaviour shared by all routes rather than one resource: the health check without a
 * token, CORS headers, token checks on admin routes, and the answer and log entry for an unhandled
 * error. The token cases sign their own HS256 tokens with Sign, so the expiry can be chosen
 * freely.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace CncWebApi.Tests
{
    public class FrameTests : Api
    {
        [Fact]
        public void Health_answers_without_a_token() =>
            Assert.Equal("healthy", (string)Send(HttpMethod.Get, "api/health", token: null)["status"]);

        [Fact]
        public void Cors_answers_preflight_and_marks_cross_origin_answers()
        {
            var preflight = new HttpRequestMessage(HttpMethod.Options, "api/admin/login");
            preflight.Headers.Add("Origin", "http://console.example");
            preflight.Headers.Add("Access-Control-Request-Method", "POST");
            preflight.Headers.Add("Access-Control-Request-Headers", "content-type,authorization");
            var answer = Client.SendAsync(preflight).Result;
            // The preflight must echo the requested method and header list exactly and allow any
            // origin.
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal("*", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("POST", answer.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.Equal("content-type,authorization", answer.Headers.GetValues("Access-Control-Allow-Headers").Single());

            var get = new HttpRequestMessage(HttpMethod.Get, "api/health");
            get.Headers.Add("Origin", "http://console.example");
            Assert.Equal("*", Client.SendAsync(get).Result.Headers.GetValues("Access-Control-Allow-Origin").Single());
            // A GET with no Origin header carries no Allow-Origin header.
            Assert.False(Client.GetAsync("api/health").Result.Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void Admin_routes_reject_missing_tampered_and_expired_tokens()
        {
            Fails(40101, Send(HttpMethod.Get, "api/admin/workshop", token: null));
            // Replacing the last two characters changes the signature part of an otherwise valid
            // token.
            Fails(40101, Send(HttpMethod.Get, "api/admin/workshop", token: Token.Substring(0, Token.Length - 2) + "xx"));
            // An exp five seconds in the past is refused. The next line's exp, 60 seconds ahead,
            // is accepted only if the server checks signatures with the key Sign uses.
            Fails(40101, Send(HttpMethod.Get, "api/admin/workshop", token: Sign("{\"sub\":\"admin\",\"exp\":" + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5) + "}")));
            Ok(Send(HttpMethod.Get, "api/admin/workshop", token: Sign("{\"sub\":\"admin\",\"exp\":" + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60) + "}")));
        }

        [Fact]
        public void Unhandled_error_is_50001_and_lands_in_the_system_log()
        {
            // Posting batch-delete with no body makes the server throw. Single below needs exactly
            // one ERROR entry in the system log afterwards.
            var answer = Raw(HttpMethod.Post, "api/admin/machine/batch-delete");
            Assert.Equal(HttpStatusCode.InternalServerError, answer.StatusCode);
            Assert.Contains("50001", answer.Content.ReadAsStringAsync().Result);
            var logged = Ok(Get("api/admin/log/system?level=ERROR"))["items"].Single();
            Assert.Contains("machine/batch-delete", (string)logged["message"]);
            Assert.Contains("NullReferenceException", (string)logged["exception"]);
        }

        /// <summary>
        /// Returns header.payload.signature, each part base64url-encoded without padding. The
        /// signature is an HMAC-SHA256 over the first two parts joined by a dot.
        /// </summary>
        private static string Sign(string payload)
        {
            string B64(byte[] b) => Convert.ToBase64String(b).Replace("+", "-").Replace("/", "_").TrimEnd('=');
            var head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(payload));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("test-secret-for-the-in-memory-server")))
                return head + "." + B64(hmac.ComputeHash(Encoding.UTF8.GetBytes(head)));
        }
    }
}
