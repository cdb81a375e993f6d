/*
 * Dashboard, collector and wall-screen tests over one scene that the constructor builds through
 * the API and direct SQL. Collector tests check the status derived from heartbeat rows, and the
 * commands sent to a Python stub process. Screen tests check that the api/screen feeds answer
 * without a token, and that screen config and filter management works.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace CncWebApi.Tests
{
    public class DashboardTests : Api
    {
        private readonly int _m1, _m2, _m3, _li;

        /// <summary>Today m1 makes 10 (O1), m2 4 (O2), m3 nothing; yesterday m1 made 6; m1 runs and m2 is in alarm.</summary>
        public DashboardTests()
        {
            var w = Create("api/admin/workshop", new { name = "W" });
            _m1 = Create("api/admin/machine", new { name = "A", deviceCode = "A", workshopId = w });
            _m2 = Create("api/admin/machine", new { name = "B", deviceCode = "B", workshopId = w });
            _m3 = Create("api/admin/machine", new { name = "C", deviceCode = "C" });
            _li = Create("api/admin/worker", new { name = "Li", code = "L" });
            // m2's row has no worker, so the worker rank sees a single worker.
            Business(@"INSERT INTO DailyProduction (ProductionDate, MachineId, WorkshopId, WorkerId, Quantity) VALUES
                (CURDATE(), @_m1, @w, @_li, 10), (CURDATE(), @_m2, @w, NULL, 4), (CURDATE() - INTERVAL 1 DAY, @_m1, @w, @_li, 6)", new { _m1, _m2, w, _li });
            Business(@"INSERT INTO ProductionSegment (ProductionDate, MachineId, ProgramName, StartTime, EndTime, Quantity) VALUES
                (CURDATE(), @_m1, 'O1', NOW(), NOW(), 10), (CURDATE(), @_m2, 'O2', NOW(), NOW(), 4)", new { _m1, _m2 });
            // m3 gets no status row; the distribution test expects it counted as offline.
            Business("INSERT INTO MachineStatus (MachineId, Status, UpdatedAt) VALUES (@_m1, 'running', NOW()), (@_m2, 'alarm', NOW())", new { _m1, _m2 });
            // Two unresolved alerts on m2, one an hour older.
            Business("INSERT INTO Alert (MachineId, Message, AlertTime) VALUES (@_m2, 'old', NOW() - INTERVAL 1 HOUR), (@_m2, 'new', NOW())", new { _m2 });
        }

        [Fact]
        public void Dashboard_figures_come_from_the_production_status_and_alert_rows()
        {
            var summary = Ok(Get("api/admin/dashboard/summary"));
            // Today 10 + 4 = 14, yesterday 6, three machines, one running, two open alerts, one
            // worker, one workshop.
            Assert.Equal((14, 6, 3, 1, 2, 1, 1), ((int)summary["todayQuantity"], (int)summary["yesterdayQuantity"], (int)summary["machineCount"],
                (int)summary["runningCount"], (int)summary["unresolvedAlertCount"], (int)summary["workerCount"], (int)summary["workshopCount"]));
            // Both of today's rows belong to workshop W, so one entry with 14.
            Assert.Equal(14, (int)Ok(Get("api/admin/dashboard/workshop-production"))["list"].Single()["quantity"]);
            Assert.Equal(new[] { "A", "B" }, Ok(Get("api/admin/dashboard/machine-rank?top=2"))["list"].Select(r => (string)r["name"]));
            // Ascending without top puts m3, with nothing produced, first, so machines without
            // rows still rank.
            Assert.Equal(new[] { "C", "B", "A" }, Ok(Get("api/admin/dashboard/machine-rank?sortOrder=asc"))["list"].Select(r => (string)r["name"]));
            // With only a start date, yesterday's 6 and today's 10 both count: 16.
            Assert.Equal(16, (int)Ok(Get($"api/admin/dashboard/worker-rank?startDate={DateTime.Today.AddDays(-1):yyyy-MM-dd}"))["list"].Single()["quantity"]);
            Assert.Equal("O2", (string)Ok(Get("api/admin/dashboard/program-rank?sortOrder=asc&top=1"))["list"].Single()["name"]);
            var share = Ok(Get("api/admin/dashboard/program-distribution?top=1"))["list"].Single();
            // 10 / (10 + 4) = 71.428…, rounded to 71.43, so the share is taken over all programs,
            // not only the top one.
            Assert.Equal(("O1", 71.43m), ((string)share["name"], (decimal)share["percentage"]));
            // Oldest day first: yesterday 6, then today 14.
            Assert.Equal(new[] { 6L, 14L }, Ok(Get("api/admin/dashboard/trend?days=2"))["list"].Select(t => (long)t["quantity"]));
            var states = Ok(Get("api/admin/dashboard/machine-status-distribution")).ToDictionary(s => (string)s["status"], s => (int)s["count"]);
            Assert.Equal((1, 1, 1), (states["running"], states["alarm"], states["offline"]));
            // count=1 keeps only the newest alert.
            Assert.Equal(new[] { "new" }, Ok(Get("api/admin/dashboard/recent-alerts?count=1"))["list"].Select(a => (string)a["message"]));
        }

        [Fact]
        public void Collector_status_rests_on_heartbeats_and_start_follows_it()
        {
            var status = Ok(Get("api/admin/collector/status"));
            // With no heartbeat the status is unknown. The "Unknown" service status is what
            // WindowsServiceChecker gives when the service manager cannot be asked.
            Assert.Equal(("unknown", "Unknown"), ((string)status["status"], (string)status["serviceStatus"]));
            // A heartbeat ten minutes old is expected to read as offline.
            Log("INSERT INTO CollectorHeartbeat (HeartbeatTime, Status) VALUES (NOW() - INTERVAL 10 MINUTE, 'running')");
            Assert.Equal("offline", (string)Ok(Get("api/screen/collector-status"))["status"]);
            var forwarded = Post("api/admin/collector/start");
            // While offline, start is forwarded; the test accepts success or a connection-failure
            // message, since no collector may be listening.
            Assert.True((int)forwarded["code"] == 200 || ((string)forwarded["message"]).StartsWith("采集服务连接失败"), forwarded.ToString());
            Log("INSERT INTO CollectorHeartbeat (HeartbeatTime, Status) VALUES (NOW(), 'stopped')");
            Fails(40003, Post("api/admin/collector/start"));
            // One second ahead, so this row is the newest even within the same second; a running
            // collector refuses start with 40002.
            Log("INSERT INTO CollectorHeartbeat (HeartbeatTime, Status) VALUES (NOW() + INTERVAL 1 SECOND, 'running')");
            Fails(40002, Post("api/admin/collector/start"));
        }

        [Fact]
        public void Collector_commands_reach_the_collector_and_a_refusal_fails()
        {
            // Starts the stub on port 5800 with the key SysConfig holds; the sleep gives it time
            // to listen.
            var collector = System.Diagnostics.Process.Start("python3", System.IO.Path.Combine(RepoRoot, "stubs/collector.py") + " 5800 cnc-collector-local-key");
            try
            {
                System.Threading.Thread.Sleep(1000);
                Assert.True((bool)Ok(Post("api/admin/collector/refresh"))["message"]["success"]);
                Assert.Equal("daily summary done", (string)Ok(Post("api/admin/collector/daily-summary"))["message"]["message"]);
                Assert.False((bool)Ok(Post("api/admin/collector/stop"))["message"]["running"]);
                Business("UPDATE SysConfig SET ConfigValue = 'stale-key' WHERE ConfigKey = 'collector_api_key'");
                // The changed key makes the stub refuse, which surfaces as 50001.
                Fails(50001, Post("api/admin/collector/refresh"));
            }
            finally
            {
                // SysConfig is not reset between tests, so the key must be restored here even when
                // an assertion fails.
                Business("UPDATE SysConfig SET ConfigValue = 'cnc-collector-local-key' WHERE ConfigKey = 'collector_api_key'");
                collector.Kill();
            }
        }

        [Fact]
        public void Wall_screen_feeds_answer_without_a_token()
        {
            // Read while still authenticated, since screen-config is an admin endpoint.
            var title = (string)Ok(Get("api/admin/screen-config"))["list"].Single(c => (string)c["screenKey"] == "main_screen")["screenName"];
            Token = null;
            Assert.Equal(14, (int)Ok(Get("api/screen/workshop-production"))["list"].Single()["quantity"]);
            Assert.Equal("A", (string)Ok(Get("api/screen/machine-rank?top=1"))["list"].Single()["name"]);
            Assert.Equal("Li", (string)Ok(Get("api/screen/worker-rank"))["list"].Single()["name"]);
            // Without a days parameter the trend has seven entries.
            Assert.Equal(7, Ok(Get("api/screen/production-trend")).Count());
            Assert.Equal(3, Ok(Get("api/screen/machine-status"))["list"].Count());
            // Only the main_screen filter should count; the other key's row must be ignored.
            Business("INSERT INTO ScreenFilter (ScreenKey, FilterType, FilterValue) VALUES ('main_screen', 'workshop', '1'), ('other', 'x', 'y')");
            var summary = Ok(Get("api/screen/summary"));
            Assert.Equal((title, "W", 1), ((string)summary["title"], (string)summary["workshops"].Single(), (int)summary["filterCount"]));
            Assert.Equal(("1", "workshop"), Ok(Get("api/screen/filters"))["list"].Select(f => ((string)f["value"], (string)f["label"])).Single());
        }

        [Fact]
        public void Screen_configs_and_filters_are_managed_and_deleting_a_config_keeps_filters()
        {
            // Single holds because the base constructor deletes every other config.
            var main = (int)Ok(Get("api/admin/screen-config"))["list"].Single()["id"];
            Ok(Put($"api/admin/screen-config/{main}", new { screenName = "车间大屏", isEnabled = 1 }));
            // Toggle flips the isEnabled of 1 just set to 0.
            Ok(Put($"api/admin/screen-config/{main}/toggle"));
            var config = Ok(Get("api/admin/screen-config"))["list"].Single();
            Assert.Equal(("车间大屏", 0), ((string)config["screenName"], (int)config["isEnabled"]));
            Fails(40002, Put("api/admin/screen-config/999/toggle"));

            // A filter without a value is refused with 40000.
            Fails(40000, Post("api/admin/screen-filter", new { filterType = "workshop" }));
            var filter = Create("api/admin/screen-filter", new { filterType = "workshop", filterValue = "1" });
            Ok(Put($"api/admin/screen-filter/{filter}", new { filterType = "machine", filterValue = "7" }));
            var spare = Business("INSERT INTO ScreenConfig (ScreenKey, ScreenName) VALUES ('spare', 'Spare')");
            // This filter shares its Id with the spare config, so deleting that config must not
            // take the filter with it.
            Business("INSERT INTO ScreenFilter (Id, ScreenKey, FilterType, FilterValue) VALUES (@spare, 'main_screen', 'workshop', '2')", new { spare });
            Ok(Delete($"api/admin/screen-config/{spare}"));
            Fails(40002, Delete($"api/admin/screen-config/{spare}"));
            Assert.Equal(main, (int)Ok(Get("api/admin/screen-config"))["list"].Single()["id"]);
            // Both filters survive: the edited one and the one whose Id matched the deleted
            // config.
            Assert.Equal(new[] { "machine:7", "workshop:2" }, Ok(Get("api/admin/screen-filter"))["list"].Select(f => f["filterType"] + ":" + f["filterValue"]));
            Ok(Delete($"api/admin/screen-filter/{filter}"));
            Fails(40002, Delete($"api/admin/screen-filter/{filter}"));
        }
    }
}
