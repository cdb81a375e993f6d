/*
 * Checks the production, statistics, adjustment and alert routes against a fixed set of daily and
 * segment rows. The constructor creates a workshop, two machines and a worker through the API,
 * then seeds DailyProduction and ProductionSegment by SQL. xUnit builds a new instance for each
 * fact, so every fact starts from these rows. Expected totals are sums of the seeded quantities.
 */
using System;
using System.Linq;
using Xunit;

namespace CncWebApi.Tests
{
    public class ProductionTests : Api
    {
        /// <summary>
        /// _today is the id of m1's row for today, which is the row the adjustment fact changes.
        /// </summary>
        private readonly int _w1, _m1, _m2, _li, _today;

        /// <summary>Daily rows as the replay leaves them: m1 (workshop 1, Li) today 10 and 4 days ago 6, m2 today 3.</summary>
        public ProductionTests()
        {
            _w1 = Create("api/admin/workshop", new { name = "W1" });
            _m1 = Create("api/admin/machine", new { name = "Lathe", deviceCode = "M1", workshopId = _w1 });
            _m2 = Create("api/admin/machine", new { deviceCode = "M2" });
            _li = Create("api/admin/worker", new { name = "Li", code = "W1" });
            _today = Business("INSERT INTO DailyProduction (ProductionDate, MachineId, WorkshopId, WorkerId, Quantity) VALUES (CURDATE(), @_m1, @_w1, @_li, 10)", new { _m1, _w1, _li });
            Business("INSERT INTO DailyProduction (ProductionDate, MachineId, WorkshopId, WorkerId, Quantity) VALUES (CURDATE() - INTERVAL 4 DAY, @_m1, @_w1, @_li, 6), (CURDATE(), @_m2, NULL, NULL, 3)", new { _m1, _w1, _li, _m2 });
            // In these segments, m1 runs O100 for 8 and O200 for 2 in workshop W1, and m2 runs
            // O100 for 3 with no workshop.
            Business(@"INSERT INTO ProductionSegment (ProductionDate, MachineId, WorkshopId, ProgramName, StartTime, EndTime, Quantity) VALUES
                (CURDATE(), @_m1, @_w1, 'O100', NOW(), NOW(), 8), (CURDATE(), @_m1, @_w1, 'O200', NOW(), NOW(), 2), (CURDATE(), @_m2, NULL, 'O100', NOW(), NOW(), 3)", new { _m1, _w1, _m2 });
        }

        /// <summary>
        /// Gives today's date in the yyyy-MM-dd form used in the query strings.
        /// </summary>
        private static string Today => DateTime.Today.ToString("yyyy-MM-dd");

        [Fact]
        public void Daily_list_and_summary_follow_the_filters()
        {
            var page = Ok(Get($"api/admin/production/daily?startDate={Today}&pageSize=1"));
            // Today has two rows, m1's 10 and m2's 3. pageSize=1 returns one item while total
            // stays 2.
            Assert.Equal((2, 1), ((int)page["total"], page["items"].Count()));
            var mine = Ok(Get($"api/admin/production/daily?workerId={_li}"))["items"];
            // Li's rows come newest first: today's 10, then the 6 from four days ago.
            Assert.Equal(new[] { 10, 6 }, mine.Select(r => (int)r["quantity"]));
            Assert.Equal(("Lathe", "W1", "Li"), ((string)mine[0]["machineName"], (string)mine[0]["workshopName"], (string)mine[0]["workerName"]));
            var summary = Ok(Get($"api/admin/production/daily-summary?machineId={_m1}"));
            // For m1, 10 + 6 = 16 over 2 records on 2 days. Today alone gives 10 + 3 = 13.
            Assert.Equal((16, 2, 1, 2), ((int)summary["totalQuantity"], (int)summary["recordCount"], (int)summary["machineCount"], (int)summary["dayCount"]));
            Assert.Equal(13, (int)Ok(Get($"api/admin/production/daily-summary?startDate={Today}&endDate={Today}"))["totalQuantity"]);
            // Export order is not asserted, so the quantities are sorted before comparing.
            Assert.Equal(new[] { 10, 3 }, Ok(Get($"api/admin/production/export?startDate={Today}"))["list"].Select(r => (int)r["quantity"]).OrderByDescending(q => q));
        }

        [Fact]
        public void Adjusting_a_record_keeps_its_history_and_fills_the_adjustment_log()
        {
            Fails(40002, Post("api/admin/production/adjust", new { recordId = 999, newQuantity = 1, reason = "x" }));
            // A negative quantity and a missing reason are both refused with 40000.
            Fails(40000, Post("api/admin/production/adjust", new { recordId = _today, newQuantity = -1, reason = "x" }));
            Fails(40000, Post("api/admin/production/adjust", new { recordId = _today, newQuantity = 1 }));
            Ok(Post("api/admin/production/adjust", new { recordId = _today, newQuantity = 12, reason = "recount" }));
            Ok(Post("api/admin/production/adjust", new { recordId = _today, newQuantity = 11, reason = "typo fixed" }));
            Assert.Equal(11, (int)Ok(Get($"api/admin/production/daily?machineId={_m1}&startDate={Today}"))["items"].Single()["quantity"]);
            var history = Ok(Get($"api/admin/production/{_today}/adjustment-history"))["list"];
            // History lists newest first: 12 to 11, then 10 to 12.
            Assert.Equal(new[] { (12, 11), (10, 12) }, history.Select(h => ((int)h["oldValue"], (int)h["newValue"])));
            // The keyword matches the reason, so only the "typo fixed" entry is found.
            var log = Ok(Get($"api/admin/log/adjustment?targetTable=DailyProduction&keyword=typo&startDate={Today}&endDate={Today}"));
            Assert.Equal((1, _today), ((int)log["total"], (int)log["items"].Single()["targetId"]));
            Assert.Equal(2, Ok(Get("api/admin/log/adjustment/export?targetTable=DailyProduction"))["list"].Count());
            // A start date of tomorrow excludes both entries.
            Assert.Empty(Ok(Get($"api/admin/log/adjustment?startDate={DateTime.Today.AddDays(1):yyyy-MM-dd}"))["items"]);
        }

        [Fact]
        public void Machine_worker_and_program_statistics_add_up_the_rows()
        {
            var machines = Ok(Get($"api/admin/production/machine/summary?startDate={Today}"));
            // For today, 10 + 3 = 13 over 2 machines gives an average of 13 / 2 = 6.5.
            Assert.Equal((13, 2, 6.5m), ((long)machines["totalQuantity"], (int)machines["machineCount"], (decimal)machines["avgQuantity"]));
            var list = Ok(Get($"api/admin/production/machine/list?workshopId={_w1}"))["list"].Single();
            // Workshop W1 holds only m1, giving 10 + 6 = 16 on 2 days.
            Assert.Equal((16, 2), ((long)list["quantity"], (int)list["dayCount"]));
            // m2's rows have no worker, so the worker totals hold only Li's 16.
            Assert.Equal((16, 1), ((long)Ok(Get("api/admin/production/worker/summary"))["totalQuantity"], (int)Ok(Get("api/admin/production/worker/summary"))["workerCount"]));
            Assert.Equal("Li", (string)Ok(Get($"api/admin/production/worker/list?workerId={_li}"))["list"].Single()["workerName"]);
            var programs = Ok(Get($"api/admin/production/program/summary?workshopId={_w1}"));
            // In W1, O100's 8 + O200's 2 = 10, from 2 programs and 2 segments.
            Assert.Equal((10, 2, 2), ((long)programs["totalQuantity"], (int)programs["programCount"], (int)programs["segmentCount"]));
            var o100 = Ok(Get("api/admin/production/program/list?programName=O1"))["list"].Single();
            // O100 adds m1's 8 and m2's 3 for 11 across 2 machines. O200 does not match O1.
            Assert.Equal((11, 2), ((long)o100["quantity"], (int)o100["machineCount"]));
        }

        [Fact]
        public void Alerts_are_listed_counted_and_resolved()
        {
            var a1 = Business("INSERT INTO Alert (MachineId, AlarmCode, Message, Level, AlertTime) VALUES (@_m1, 'E1', 'spindle overload', 'error', NOW())", new { _m1 });
            var a2 = Business("INSERT INTO Alert (MachineId, AlarmCode, Message, Level, AlertTime) VALUES (@_m2, 'W2', 'door open', 'warning', NOW() - INTERVAL 2 DAY)", new { _m2 });
            var a3 = Business("INSERT INTO Alert (MachineId, AlarmCode, Message, Level, AlertTime, IsResolved) VALUES (@_m2, 'W3', 'coolant low', 'warning', NOW(), 1)", new { _m2 });
            var errors = Ok(Get("api/admin/alert?level=error"));
            Assert.Equal((1, "Lathe"), ((int)errors["total"], (string)errors["items"].Single()["machineName"]));
            Assert.Equal(a2, (int)Ok(Get("api/admin/alert?keyword=door"))["items"].Single()["id"]);
            var stats = Ok(Get("api/admin/alert/statistics"));
            // a1 and a2 are unresolved and a3 is resolved. a1 and a3 fall today, while a2 is two
            // days back.
            Assert.Equal((3, 2, 1, 2), ((int)stats["total"], (int)stats["unresolved"], (int)stats["resolved"], (int)stats["today"]));
            Ok(Put($"api/admin/alert/{a1}/resolve"));
            Fails(40002, Put("api/admin/alert/999/resolve"));
            // After a1 was resolved, only a2 changes, so count is 1.
            Assert.Equal(1, (int)Ok(Post("api/admin/alert/batch-resolve", new { ids = new[] { a1, a2, a3 } }))["count"]);
            Assert.Equal(0, (int)Ok(Get("api/admin/alert/statistics"))["unresolved"]);
        }
    }
}
