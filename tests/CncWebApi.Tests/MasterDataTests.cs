/*
 * Exercises the admin routes for brands with their field mappings, collect addresses, machines and
 * workers. It includes the refusals for bad input, missing rows, rows still in use and repeated
 * codes. Each fact creates its rows through the API with Create, then reads them back through
 * list, detail and filter routes. Rows the API does not write itself, such as raw collect records,
 * live tags, status and production, are inserted with direct SQL through Log or Business so the
 * read views can be checked. Several assertions use Single, so they pass only when the fact's own
 * rows are the only ones listed.
 */
using System;
using System.Linq;
using Xunit;

namespace CncWebApi.Tests
{
    public class MasterDataTests : Api
    {
        private static object Mapping(string field, string source) => new { standardField = field, sourceField = source };

        [Fact]
        public void Brands_keep_their_mappings_through_detail_update_and_copy()
        {
            // An unknown standard field name is refused with 40000.
            Fails(40000, Post("api/admin/brand", new { brandName = "X", mappings = new[] { Mapping("Nope", "n") } }));
            var id = Create("api/admin/brand", new { brandName = "FANUC-like", protocol = "http", mappings = new[] { Mapping("PartCount", "parts"), Mapping("Status", "run") } });
            // The update sends only brandName. The copy below still has both mappings, so leaving
            // mappings out of an update keeps them.
            Ok(Put($"api/admin/brand/{id}", new { brandName = "Renamed" }));
            var copy = Create($"api/admin/brand/{id}/copy", null);
            var detail = Ok(Get($"api/admin/brand/{copy}"));
            // The copy takes the brand's current, renamed name plus the suffix, and keeps the
            // mappings in their created order.
            Assert.Equal("Renamed-副本", (string)detail["brandName"]);
            Assert.Equal(new[] { "parts", "run" }, detail["mappings"].Select(m => (string)m["sourceField"]));
            Ok(Put($"api/admin/brand/{id}/toggle"));
            var row = Ok(Get("api/admin/brand"))["list"].Single(b => (int)b["id"] == id);
            // One toggle takes a new brand from enabled to 0. The original still counts its 2
            // mappings after being copied.
            Assert.Equal((0, 2), ((int)row["isEnabled"], (int)row["mappingCount"]));
            Assert.Equal(5, Ok(Get("api/admin/brand/standard-fields"))["list"].Count());
        }

        [Fact]
        public void Brand_in_use_and_missing_brand_are_refused()
        {
            var id = Create("api/admin/brand", new { brandName = "B" });
            // id + 1 names a brand that was not created, so the address is refused with 40002.
            Fails(40002, Post("api/admin/collect-address", new { name = "A", url = "u", brandId = id + 1 }));
            var address = Create("api/admin/collect-address", new { name = "A", url = "u", brandId = id });
            // The brand cannot be deleted while an address points at it. Deleting the address
            // first lets the brand go.
            Fails(40003, Delete($"api/admin/brand/{id}"));
            Ok(Delete($"api/admin/collect-address/{address}"));
            Ok(Delete($"api/admin/brand/{id}"));
            Fails(40002, Get($"api/admin/brand/{id}"));
        }

        [Fact]
        public void Collect_addresses_are_filtered_and_show_machines_records_and_raw_json()
        {
            var brand = Create("api/admin/brand", new { brandName = "B" });
            var a = Create("api/admin/collect-address", new { name = "Line A", url = "http://127.0.0.1:9101", brandId = brand });
            // Address b has no brand, so the brand filter below leaves it out.
            var b = Create("api/admin/collect-address", new { name = "Line B", url = "http://127.0.0.1:9102", collectInterval = 9 });
            Create("api/admin/machine", new { deviceCode = "M-A", collectAddressId = a });
            // pageSize=1 limits the items, but total counts every match of the brand filter. The
            // row carries the joined brand name and its machine count.
            var page = Ok(Get($"api/admin/collect-address?brandId={brand}&pageSize=1"));
            Assert.Equal((1, "Line A", "B", 1), ((int)page["total"], (string)page["items"][0]["name"], (string)page["items"][0]["brandName"], (int)page["items"][0]["machineCount"]));
            Ok(Put($"api/admin/collect-address/{b}", new { name = "Line B", url = "http://127.0.0.1:9103", collectInterval = 9 }));
            Ok(Put($"api/admin/collect-address/{b}/toggle"));
            var detail = Ok(Get($"api/admin/collect-address/{b}"));
            // The update changed only the url, and the toggle set isEnabled to 0.
            Assert.Equal(("http://127.0.0.1:9103", 9, 0), ((string)detail["url"], (int)detail["collectInterval"], (int)detail["isEnabled"]));
            Assert.Equal("M-A", (string)Ok(Get($"api/admin/collect-address/{a}/machines"))["list"].Single()["deviceCode"]);

            // CollectRaw rows are written by SQL, with older one minute earlier. The ids returned
            // are used as recordId below.
            var older = Log("INSERT INTO CollectRaw (CollectAddressId, CollectTime, RawJson) VALUES (@a, NOW() - INTERVAL 1 MINUTE, '{\"n\":1}')", new { a });
            Log("INSERT INTO CollectRaw (CollectAddressId, CollectTime, RawJson) VALUES (@a, NOW(), '{\"n\":2}')", new { a });
            var other = Log("INSERT INTO CollectRaw (CollectAddressId, CollectTime, RawJson) VALUES (@b, NOW(), '{}')", new { b });
            Assert.Equal(2, Ok(Get($"api/admin/collect-address/{a}/collect-records"))["list"].Count());
            // Without recordId, the newest record of the address is returned.
            Assert.Equal("{\"n\":2}", (string)Ok(Get($"api/admin/collect-address/{a}/raw-json"))["rawJson"]);
            Assert.Equal("{\"n\":1}", (string)Ok(Get($"api/admin/collect-address/{a}/raw-json?recordId={older}"))["rawJson"]);
            // A record id from address b is refused for address a, so the lookup is bound to the
            // address. An address that does not exist gives 40002 as well.
            Fails(40002, Get($"api/admin/collect-address/{a}/raw-json?recordId={other}"));
            Fails(40002, Get($"api/admin/collect-address/{b + 5}/raw-json"));
        }

        [Fact]
        public void Addresses_with_machines_are_kept_by_delete_and_batch_delete()
        {
            var used = Create("api/admin/collect-address", new { name = "U", url = "u" });
            var free = Create("api/admin/collect-address", new { name = "F", url = "f" });
            Create("api/admin/machine", new { deviceCode = "M", collectAddressId = used });
            // An address that still has a machine cannot be deleted on its own.
            Fails(40003, Delete($"api/admin/collect-address/{used}"));
            // Batch delete counts only what it removed. used is kept for its machine and free + 9
            // does not exist, so count is 1.
            Assert.Equal(1, (int)Ok(Post("api/admin/collect-address/batch-delete", new { ids = new[] { used, free, free + 9 } }))["count"]);
            Assert.Equal("U", (string)Ok(Get("api/admin/collect-address"))["items"].Single()["name"]);
        }

        [Fact]
        public void Machines_are_managed_and_show_status_tags_records_and_production()
        {
            var workshop = Create("api/admin/workshop", new { name = "W" });
            var id = Create("api/admin/machine", new { name = "Lathe 1", deviceCode = "DEV-1", workshopId = workshop });
            var second = Create("api/admin/machine", new { deviceCode = "DEV-2" });
            // The device code must be unique on both create and update, and it is required.
            Fails(40004, Post("api/admin/machine", new { deviceCode = "DEV-1" }));
            Fails(40004, Put($"api/admin/machine/{second}", new { deviceCode = "DEV-1" }));
            Fails(40000, Post("api/admin/machine", new { name = "no code" }));
            Assert.Equal(id, (int)Ok(Get($"api/admin/machine?workshopId={workshop}"))["items"].Single()["id"]);
            Assert.Equal(second, (int)Ok(Get("api/admin/machine?keyword=DEV-2"))["items"].Single()["id"]);

            // With no status row and no tags, the machine reads as offline.
            Assert.Equal("offline", (string)Ok(Get($"api/admin/machine/{id}/status"))["status"]);
            Business("INSERT INTO MachineStatus (MachineId, Status, UpdatedAt) VALUES (@id, 'idle', NOW())", new { id });
            Assert.Equal("idle", (string)Ok(Get($"api/admin/machine/{id}/status"))["status"]);
            // Once DEV-1 has live tags, its Status and PartCount tags win over the MachineStatus
            // row. Tags are matched by device code, so DEV-2's row is not counted.
            Log("INSERT INTO MachineLatestTag (DeviceCode, TagName, TagValue, UpdatedAt) VALUES ('DEV-1', 'Status', 'running', NOW()), ('DEV-1', 'PartCount', '42', NOW()), ('DEV-2', 'Status', 'alarm', NOW())");
            var status = Ok(Get($"api/admin/machine/{id}/status"));
            Assert.Equal(("running", "42"), ((string)status["status"], (string)status["partCount"]));
            Assert.Equal(2, Ok(Get($"api/admin/machine/{id}/latest-tags"))["list"].Count());

            Log("INSERT INTO CollectAnalysis (RawLogId, DeviceCode, CollectTime, Status, PartCount) VALUES (1, 'DEV-1', NOW(), 'running', 3), (1, 'DEV-2', NOW(), 'idle', 1)");
            // Collect records are also matched by device code, leaving only DEV-1's row with
            // partCount 3.
            Assert.Equal(3, (int)Ok(Get($"api/admin/machine/{id}/collect-records"))["list"].Single()["partCount"]);

            Business("INSERT INTO DailyProduction (ProductionDate, MachineId, Quantity) VALUES (CURDATE(), @id, 7), (CURDATE() - INTERVAL 2 DAY, @id, 4)", new { id });
            Business("INSERT INTO ProductionSegment (ProductionDate, MachineId, ProgramName, StartTime, EndTime, Quantity) VALUES (CURDATE(), @id, 'O100', NOW(), NOW(), 7)", new { id });
            Assert.Equal("O100", (string)Ok(Get($"api/admin/machine/{id}/production/today"))["list"].Single()["programName"]);
            var trend = Ok(Get($"api/admin/machine/{id}/production/trend"))["list"];
            // The trend covers seven days, oldest first and today last, with zeros for days
            // without rows. Today is index 6 (7) and two days ago is index 4 (4).
            Assert.Equal(new long[] { 0, 0, 0, 0, 4, 0, 7 }, trend.Select(t => (long)t["quantity"]));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), (string)trend.Last()["date"]);

            Ok(Put($"api/admin/machine/{id}/toggle"));
            Assert.Equal(0, (int)Ok(Get($"api/admin/machine/{id}"))["isEnabled"]);
            Ok(Put($"api/admin/machine/{second}", new { name = "Mill", deviceCode = "DEV-2B" }));
            Assert.Equal("DEV-2B", (string)Ok(Get($"api/admin/machine/{second}"))["deviceCode"]);
            Ok(Delete($"api/admin/machine/{second}"));
            // second was already deleted, so only id counts toward successCount.
            Assert.Equal(1, (int)Ok(Post("api/admin/machine/batch-delete", new { ids = new[] { id, second } }))["successCount"]);
            Fails(40002, Get($"api/admin/machine/{id}"));
        }

        [Fact]
        public void Workers_bind_machines_one_worker_a_machine()
        {
            var li = Create("api/admin/worker", new { name = "Li", code = "W07" });
            var wang = Create("api/admin/worker", new { name = "Wang", code = "W08" });
            Fails(40004, Post("api/admin/worker", new { name = "Dup", code = "W07" }));
            var m1 = Create("api/admin/machine", new { deviceCode = "M1" });
            var m2 = Create("api/admin/machine", new { deviceCode = "M2" });
            Ok(Post($"api/admin/worker/{li}/bind", new { machineId = m1 }));
            // A machine holds one worker: binding m1 to Wang while Li holds it gives 40003, and
            // machine 999 gives 40002.
            Fails(40003, Post($"api/admin/worker/{wang}/bind", new { machineId = m1 }));
            Fails(40002, Post($"api/admin/worker/{wang}/bind", new { machineId = 999 }));
            // Only unbound machines are available, which here means m2.
            Assert.Equal(m2, (int)Ok(Get("api/admin/worker/available-machines"))["items"].Single()["id"]);
            Assert.Equal("M1", (string)Ok(Get($"api/admin/worker/{li}/machines"))["items"].Single()["deviceCode"]);
            Assert.Equal("Li", (string)Ok(Get($"api/admin/machine/{m1}"))["workers"].Single()["name"]);
            // Unbinding fails with 40002 when the machine is not bound to that worker.
            Fails(40002, Post($"api/admin/worker/{wang}/unbind", new { machineId = m1 }));
            Ok(Post($"api/admin/worker/{li}/unbind", new { machineId = m1 }));
            Assert.Equal(2, Ok(Get("api/admin/worker/available-machines"))["items"].Count());

            Ok(Put($"api/admin/worker/{wang}", new { name = "Wang Wu", code = "W08" }));
            Assert.Equal("Wang Wu", (string)Ok(Get($"api/admin/worker/{wang}"))["name"]);
            Ok(Put($"api/admin/worker/{wang}/toggle"));
            // The toggle disabled Wang, so isEnabled=1 leaves only Li. The keyword matches the
            // worker code.
            Assert.Equal(li, (int)Ok(Get("api/admin/worker?isEnabled=1"))["items"].Single()["id"]);
            Assert.Equal(wang, (int)Ok(Get("api/admin/worker?keyword=W08"))["items"].Single()["id"]);
            Business("INSERT INTO DailyProduction (ProductionDate, MachineId, WorkerId, Quantity) VALUES (CURDATE(), @m1, @li, 5)", new { m1, li });
            Business("INSERT INTO ProductionSegment (ProductionDate, MachineId, WorkerId, ProgramName, StartTime, EndTime, Quantity) VALUES (CURDATE(), @m1, @li, 'P', NOW(), NOW(), 5)", new { m1, li });
            // Trend items run oldest to newest, so the last item is today's 5.
            Assert.Equal(5, (long)Ok(Get($"api/admin/worker/{li}/production/trend"))["items"].Last()["quantity"]);
            Assert.Equal(5, (int)Ok(Get($"api/admin/worker/{li}/production/today"))["items"].Single()["quantity"]);

            Ok(Post($"api/admin/worker/{li}/bind", new { machineId = m2 }));
            // Deleting Li frees m2, so both machines are available again.
            Ok(Delete($"api/admin/worker/{li}"));
            Assert.Equal(2, Ok(Get("api/admin/worker/available-machines"))["items"].Count());
            // li is already gone, so only wang is counted.
            Assert.Equal(1, (int)Ok(Post("api/admin/worker/batch-delete", new { ids = new[] { li, wang } }))["deletedCount"]);
            Fails(40002, Get($"api/admin/worker/{wang}"));
        }
    }
}
