/*
 * Covers login, the system configuration, password change, workshop maintenance and the
 * value/label dropdown lists. Facts that change the refresh interval or the admin password restore
 * them in finally blocks, even when an assertion fails.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncWebApi.Tests
{
    public class SettingsTests : Api
    {
        /// <summary>
        /// Logs in as admin with no token attached.
        /// </summary>
        private JObject Login(string password) => Send(HttpMethod.Post, "api/admin/login", new { username = "admin", password }, null);

        [Fact]
        public void Login_refuses_wrong_or_empty_credentials()
        {
            Fails(40001, Login("wrong"));
            // A wrong user name gets the same 40001 as a wrong password.
            Fails(40001, Send(HttpMethod.Post, "api/admin/login", new { username = "root", password = "admin123" }, null));
            Fails(40000, Login(""));
            // A refused login carries no data.
            Assert.Null(Login("wrong")["data"]);
        }

        [Fact]
        public void Sys_config_is_listed_and_changed()
        {
            var item = Ok(Get("api/admin/sys-config"))["items"].Single(c => (string)c["configKey"] == "screen_refresh_interval");
            try
            {
                Ok(Put($"api/admin/sys-config/{item["id"]}", new { configValue = "15" }));
                Assert.Equal(15, (int)Ok(Get("api/screen/refresh-interval"))["interval"]);
                Ok(Put($"api/admin/sys-config/{item["id"]}", new { configValue = "abc" }));
                // A value that is not a number falls back to 30 rather than keeping the earlier
                // 15.
                Assert.Equal(30, (int)Ok(Get("api/screen/refresh-interval"))["interval"]);
            }
            finally
            {
                // The restoring Put is not passed to Ok, so its answer is not checked.
                Put($"api/admin/sys-config/{item["id"]}", new { configValue = "30" });
            }
        }

        [Fact]
        public void Changed_password_needs_the_old_one_and_works_at_next_login()
        {
            try
            {
                Fails(40001, Post("api/admin/change-password", new { oldPassword = "wrong", newPassword = "n3w-Pass" }));
                Ok(Post("api/admin/change-password", new { oldPassword = "admin123", newPassword = "n3w-Pass" }));
                Fails(40001, Login("admin123"));
                // Token is replaced with the one from the new-password login.
                Token = (string)Ok(Login("n3w-Pass"))["token"];
            }
            finally
            {
                // Restores the original password, giving the new one as the old.
                Ok(Post("api/admin/change-password", new { oldPassword = "n3w-Pass", newPassword = "admin123" }));
            }
        }

        [Fact]
        public void Workshops_are_created_searched_changed_toggled_and_deleted()
        {
            // A name made only of whitespace is refused.
            Fails(40000, Post("api/admin/workshop", new { name = " " }));
            var id = Create("api/admin/workshop", new { name = "机加一车间" });
            Create("api/admin/workshop", new { name = "装配车间" });
            // The keyword matches part of the name, so only the first workshop is found.
            Assert.Equal(id, (int)Ok(Get("api/admin/workshop?keyword=机加"))["items"].Single()["id"]);
            Ok(Put($"api/admin/workshop/{id}", new { name = "机加车间", description = "A区" }));
            Ok(Put($"api/admin/workshop/{id}/toggle"));
            var row = Ok(Get("api/admin/workshop?keyword=机加车间"))["items"].Single();
            Assert.Equal(("A区", 0), ((string)row["description"], (int)row["isEnabled"]));
            Ok(Delete($"api/admin/workshop/{id}"));
            // Once the workshop is deleted, both delete and toggle give 40002.
            Fails(40002, Delete($"api/admin/workshop/{id}"));
            Fails(40002, Put($"api/admin/workshop/{id}/toggle"));
        }

        [Fact]
        public void Dropdowns_list_the_rows_as_value_label_pairs()
        {
            var workshop = Create("api/admin/workshop", new { name = "W1" });
            var brand = Create("api/admin/brand", new { brandName = "B1" });
            var address = Create("api/admin/collect-address", new { name = "A1", url = "http://127.0.0.1:9101" });
            var machine = Create("api/admin/machine", new { deviceCode = "DEV-1" });
            var worker = Create("api/admin/worker", new { name = "Li", code = "W07" });
            foreach (var (url, id, label) in new[] { ("workshop", workshop, "W1"), ("brand", brand, "B1"), ("collect-address", address, "A1"),
                ("machine", machine, "DEV-1"), ("worker", worker, "Li(W07)") })
                Assert.Equal((id.ToString(), label), Ok(Get($"api/admin/{url}/list"))["list"].Select(o => ((string)o["value"], (string)o["label"])).Single());
        }
    }
}
