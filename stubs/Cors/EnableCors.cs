// Stand-in for the Microsoft.AspNet.WebApi.Cors package, which the package registry here does not
// serve: only the members this project calls (the attribute's constructor and EnableCors). It adds the
// Access-Control-Allow-* headers to answers for cross-origin requests and answers OPTIONS preflights.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    /// <summary>The allowed origins, headers and methods, each "*" or a comma-separated list.</summary>
    public class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }

        internal string Origins { get; }
        internal string Headers { get; }
        internal string Methods { get; }
    }

    internal class CorsMessageHandler : DelegatingHandler
    {
        private readonly EnableCorsAttribute _policy;

        public CorsMessageHandler(EnableCorsAttribute policy)
        {
            _policy = policy;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var origin = request.Headers.TryGetValues("Origin", out var origins) ? origins.First() : null;
            var allowedOrigin = origin == null ? null
                : _policy.Origins == "*" ? "*"
                : _policy.Origins.Split(',').Select(o => o.Trim()).FirstOrDefault(o => string.Equals(o, origin, StringComparison.OrdinalIgnoreCase));
            if (request.Method == HttpMethod.Options && origin != null && request.Headers.TryGetValues("Access-Control-Request-Method", out var method))
            {
                var preflight = request.CreateResponse(allowedOrigin == null ? HttpStatusCode.BadRequest : HttpStatusCode.OK);
                if (allowedOrigin != null)
                {
                    preflight.Headers.Add("Access-Control-Allow-Origin", allowedOrigin);
                    preflight.Headers.Add("Access-Control-Allow-Methods", _policy.Methods == "*" ? method.First() : _policy.Methods);
                    var requested = request.Headers.TryGetValues("Access-Control-Request-Headers", out var headers) ? string.Join(",", headers) : null;
                    if (!string.IsNullOrEmpty(requested))
                        preflight.Headers.Add("Access-Control-Allow-Headers", _policy.Headers == "*" ? requested : _policy.Headers);
                }
                return preflight;
            }

            var response = await base.SendAsync(request, cancellationToken);
            if (allowedOrigin != null)
                response.Headers.Add("Access-Control-Allow-Origin", allowedOrigin);
            return response;
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        /// <summary>
        /// Every request goes through this one handler with this single policy. The package's
        /// EnableCors also honours [EnableCors] and [DisableCors] placed on controllers and
        /// actions, which this stub never looks at.
        /// </summary>
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicyProvider)
        {
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(defaultPolicyProvider));
        }
    }
}
