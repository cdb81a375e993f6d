/*
 * Base class for the integration tests. xUnit builds a new instance for each test, so every test
 * starts from emptied tables, a fresh in-memory pipeline and a bearer token from an admin login.
 * Tests run one at a time because of the assembly's CollectionBehavior, since every instance
 * truncates the same shared databases. The helpers send JSON through the in-memory client and
 * unwrap the code/data envelope, and Business and Log run raw SQL for seeding.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using CncWebApi.App_Start;
using Dapper;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CncWebApi.Tests
{
    /// <summary>
    /// The real pipeline (WebApiConfig.Register, ServiceResolver, services, repositories) on an in-memory
    /// HttpServer over the test databases, whose tables but SysConfig and ScreenConfig are emptied first.
    /// </summary>
    public abstract class Api
    {
        /// <summary>
        /// Five levels up from the test output directory; Web.config and the collector stub script
        /// are found from here.
        /// </summary>
        protected static readonly string RepoRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..");
        protected readonly HttpClient Client;
        protected string Token;

        static Api()
        {
            // The service's own log4net section, so that what it logs lands in the test log database.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(RepoRoot, "src/Web.config")));
        }

        protected Api()
        {
            // TRUNCATE also resets MySQL auto-increment counters, so ids start again at 1 in every
            // test.
            foreach (var table in new[] { "Workshop", "Brand", "BrandFieldMapping", "CollectAddress", "Machine", "Worker", "WorkerMachine",
                "MachineStatus", "Alert", "DailyProduction", "ProductionSegment", "ProductionAdjustment", "ScreenFilter" })
                Business($"TRUNCATE {table}");
            // The main_screen row is kept because tests look it up. SysConfig is not touched, so a
            // test that changes it must restore it itself.
            Business("DELETE FROM ScreenConfig WHERE ScreenKey <> 'main_screen'");
            foreach (var table in new[] { "CollectRaw", "CollectAnalysis", "CollectCycle", "CollectorHeartbeat", "MachineLatestTag", "SystemLog" })
                Log($"TRUNCATE {table}");
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            Client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
            // A failed login fails every test in the class.
            Token = (string)Ok(Send(HttpMethod.Post, "api/admin/login", new { username = "admin", password = "admin123" }))["token"];
        }

        protected static int Business(string sql, object param = null) => Run("BusinessConnection", sql, param);

        protected static int Log(string sql, object param = null) => Run("LogConnection", sql, param);

        private static int Run(string name, string sql, object param)
        {
            using (var conn = new MySqlConnection(ConfigurationManager.ConnectionStrings[name].ConnectionString))
                return conn.ExecuteScalar<int>(sql + "; SELECT LAST_INSERT_ID();", param);
        }

        protected HttpResponseMessage Raw(HttpMethod method, string url, object body = null, string token = "")
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // An empty token means the instance's Token, and null means no Authorization header.
            // Setting Token to null therefore makes the default calls anonymous.
            if ((token == "" ? Token : token) != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token == "" ? Token : token);
            return Client.SendAsync(request).Result;
        }

        protected JObject Send(HttpMethod method, string url, object body = null, string token = "") =>
            JObject.Parse(Raw(method, url, body, token).Content.ReadAsStringAsync().Result);

        protected JObject Get(string url) => Send(HttpMethod.Get, url);
        /// <summary>
        /// Post and Put always send a JSON body, {} when none is given; Get and Delete send none.
        /// </summary>
        protected JObject Post(string url, object body = null) => Send(HttpMethod.Post, url, body ?? new { });
        protected JObject Put(string url, object body = null) => Send(HttpMethod.Put, url, body ?? new { });
        protected JObject Delete(string url) => Send(HttpMethod.Delete, url);

        /// <summary>Asserts a success envelope and returns its data.</summary>
        protected static JToken Ok(JObject response)
        {
            // The whole response goes into the failure message so a wrong code shows its error
            // text.
            Assert.True((int)response["code"] == 200, response.ToString());
            return response["data"];
        }

        protected static void Fails(int code, JObject response) => Assert.True((int)response["code"] == code, response.ToString());

        /// <summary>
        /// Expects the created entity's id under data.id.
        /// </summary>
        protected int Create(string url, object body) => (int)Ok(Post(url, body))["id"];
    }
}
