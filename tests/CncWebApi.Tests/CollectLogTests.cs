/*
 * Tests of the log and replay views. Rows are written straight into the log database as the
 * collector would write them, then the admin endpoints for analysis, cycle, raw and system logs
 * are checked against them. The replay test also creates machines, a workshop and a bound worker
 * through the API so the rebuilt production can carry them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace CncWebApi.Tests
{
    public class CollectLogTests : Api
    {
        /// <summary>
        /// Gives a yyyy-MM-dd date relative to today, for query strings.
        /// </summary>
        private static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");

        [Fact]
        public void Collect_logs_list_and_show_what_the_collector_wrote()
        {
            // raw is the new row's id, through Run's LAST_INSERT_ID.
            var raw = Log("INSERT INTO CollectRaw (CollectAddressId, CollectTime, RawJson) VALUES (3, NOW(), '{\"d\":[1]}')");
            Log("INSERT INTO CollectRaw (CollectAddressId, CollectTime, RawJson) VALUES (4, NOW(), '{}')");
            var row = Log("INSERT INTO CollectAnalysis (RawLogId, CollectAddressId, DeviceCode, CollectTime, Status, ProgramName, PartCount, AlarmMessage) VALUES (@raw, 3, 'D1', NOW(), 'alarm', 'O1', 5, 'overheat')", new { raw });
            // This row is dated yesterday and idle, so the startTime filter below counts only the
            // first row, while by-raw returns both.
            Log("INSERT INTO CollectAnalysis (RawLogId, CollectAddressId, DeviceCode, CollectTime, Status) VALUES (@raw, 3, 'D2', NOW() - INTERVAL 1 DAY, 'idle')", new { raw });
            // One cycle now and one two days old, so a start of yesterday keeps one.
            Log("INSERT INTO CollectCycle (StartTime, EndTime, AddressCount, SuccessCount, FailCount) VALUES (NOW(), NOW(), 2, 1, 1), (NOW() - INTERVAL 2 DAY, NULL, 1, 1, 0)");

            Assert.Equal(row, (int)Ok(Get("api/admin/collect-log/analysis?status=alarm"))["items"].Single()["id"]);
            Assert.Equal(1, (int)Ok(Get($"api/admin/collect-log/analysis?startTime={Day(0)}"))["total"]);
            var detail = Ok(Get($"api/admin/collect-log/analysis/{row}"));
            Assert.Equal(("overheat", "{\"d\":[1]}"), ((string)detail["alarmMessage"], (string)detail["rawJson"]));
            // A missing analysis id gives envelope code 40002, while a missing raw id gives HTTP
            // 404.
            Fails(40002, Get("api/admin/collect-log/analysis/999"));
            Assert.Equal(2, Ok(Get($"api/admin/collect-log/analysis/by-raw/{raw}")).Count());
            Assert.Equal(1, (int)Ok(Get($"api/admin/collect-log/cycle?startTime={Day(-1)}"))["total"]);
            Assert.Equal(2, (int)Ok(Get("api/admin/collect-log/raw"))["total"]);
            Assert.Equal(raw, (int)Ok(Get("api/admin/collect-log/raw?collectAddressId=3"))["items"].Single()["id"]);
            Assert.Equal("{\"d\":[1]}", (string)Ok(Get($"api/admin/collect-log/raw/{raw}"))["rawJson"]);
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, "api/admin/collect-log/raw/999").StatusCode);
        }

        [Fact]
        public void System_log_lists_what_the_service_logged_by_level_and_keyword()
        {
            // The unknown machine is expected to produce the only WARN entry, holding the
            // machine-not-found message.
            Fails(40002, Get("api/admin/machine/4242"));
            // A body-less batch delete whose path the log keyword search below must find exactly
            // once.
            Raw(HttpMethod.Post, "api/admin/worker/batch-delete");
            var warn = Ok(Get("api/admin/log/system?level=WARN"))["items"].Single();
            Assert.Contains("机床不存在", (string)warn["message"]);
            Assert.Equal(1, (int)Ok(Get("api/admin/log/system?keyword=worker/batch-delete"))["total"]);
            // A start of tomorrow excludes everything.
            Assert.Equal(0, (int)Ok(Get($"api/admin/log/system?startDate={Day(1)}"))["total"]);
        }

        [Fact]
        public void Replay_rebuilds_a_days_production_and_segments_from_analysis_rows()
        {
            var workshop = Create("api/admin/workshop", new { name = "W" });
            var m1 = Create("api/admin/machine", new { deviceCode = "D1", workshopId = workshop });
            var m2 = Create("api/admin/machine", new { deviceCode = "D2" });
            var li = Create("api/admin/worker", new { name = "Li", code = "L" });
            Ok(Post($"api/admin/worker/{li}/bind", new { machineId = m1 }));
            // D1: O1 counts 10 -> 12 -> 15, a reset to 0 then 2 under O2, back to O1 at 4; D2: 5 -> 6; UNKNOWN has no machine.
            var day = DateTime.Today.AddDays(-1);
            foreach (var (device, minute, program, count) in new[] { ("D1", 0, "O1", 10), ("D1", 1, "O1", 12), ("D1", 2, "O1", 15), ("D1", 3, "O2", 0),
                ("D1", 4, "O2", 2), ("D1", 5, "O1", 4), ("D2", 0, "P9", 5), ("D2", 1, "P9", 6), ("UNKNOWN", 0, "X", 1), ("UNKNOWN", 1, "X", 50) })
                Log("INSERT INTO CollectAnalysis (RawLogId, DeviceCode, CollectTime, ProgramName, PartCount) VALUES (1, @device, @time, @program, @count)",
                    new { device, time = day.AddHours(8).AddMinutes(minute), program, count });
            // This reading falls on the next day and must stay out of the replay.
            Log("INSERT INTO CollectAnalysis (RawLogId, DeviceCode, CollectTime, ProgramName, PartCount) VALUES (1, 'D1', @t, 'O1', 99)", new { t = day.AddDays(1).AddHours(1) });
            // A stale daily row the replay is expected to replace.
            Business("INSERT INTO DailyProduction (ProductionDate, MachineId, Quantity) VALUES (@day, @m2, 500)", new { day, m2 });

            var preview = Ok(Post("api/admin/replay/preview", new { date = day }));
            // The 10 analysis rows of the day include UNKNOWN's but not the next-day row. Only D1
            // and D2 map to machines, and one daily row already exists.
            Assert.Equal((10, 2, 1, 0), ((int)preview["analysisCount"], (int)preview["machineCount"], (int)preview["existingDailyCount"], (int)preview["existingSegmentCount"]));
            Assert.Equal(500, (int)Ok(Get($"api/admin/production/daily-summary?startDate={Day(-1)}&endDate={Day(-1)}"))["totalQuantity"]);

            // Running twice with identical results shows the day is rebuilt, not added to; the
            // seeded 500 is gone from the total of 10.
            for (var i = 0; i < 2; i++)
            {
                var result = Ok(Post("api/admin/replay/execute", new { date = day }));
                Assert.Equal((2, 4, 10), ((int)result["dailyCount"], (int)result["segmentCount"], (int)result["totalQuantity"]));
            }
            var d1 = Ok(Get($"api/admin/production/daily?machineId={m1}"))["items"].Single();
            // The workshop comes from the machine and the worker from the binding made above.
            Assert.Equal((9, workshop, li), ((int)d1["quantity"], (int)d1["workshopId"], (int)d1["workerId"]));
            var programs = Ok(Get($"api/admin/production/program/list?startDate={Day(-1)}&endDate={Day(-1)}"))["list"];
            Assert.Equal(new[] { ("O1", 7, 2), ("O2", 2, 1), ("P9", 1, 1) }, programs.Select(p => ((string)p["programName"], (int)p["quantity"], (int)p["segmentCount"])));
            Assert.Equal(9, (int)Ok(Get($"api/admin/dashboard/machine-rank?startDate={Day(-1)}&endDate={Day(-1)}"))["list"][0]["quantity"]);
            // With no body there is no date, and the request is refused with HTTP 400.
            Assert.Equal(HttpStatusCode.BadRequest, Raw(HttpMethod.Post, "api/admin/replay/execute").StatusCode);
        }
    }
}
