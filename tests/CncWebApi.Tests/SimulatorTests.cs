/*
 * Drives the simulator routes against a Python simulator process that the fact starts itself.
 * Before the process runs, ping reports not connected and status fails with 50001. After starting
 * it, the fact waits for ping, then starts, configures, inspects and stops one address.
 */
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using Xunit;

namespace CncWebApi.Tests
{
    /// <summary>The simulator routes forward to the stand-in in stubs/, started here on the test gateway port (App.config).</summary>
    public class SimulatorTests : Api
    {
        [Fact]
        public void Simulator_routes_forward_to_the_gateway_and_the_addresses()
        {
            Assert.False((bool)Ok(Get("api/admin/simulator/ping"))["connected"]);
            Fails(50001, Get("api/admin/simulator/status"));
            var simulator = Process.Start(new ProcessStartInfo("python3", Path.Combine(RepoRoot, "stubs/simulator.py") + " 9600 9601") { UseShellExecute = false });
            try
            {
                // Polls ping at most 50 times, 100 ms apart, for about five seconds, before the
                // assertion below.
                for (var i = 0; i < 50 && !(bool)Ok(Get("api/admin/simulator/ping"))["connected"]; i++)
                    Thread.Sleep(100);
                Assert.True((bool)Ok(Get("api/admin/simulator/ping"))["connected"]);
                Ok(Post("api/admin/simulator/start", new { port = 9601 }));
                Assert.True((bool)Ok(Get("api/admin/simulator/address/9601/status"))["running"]);
                Ok(Post("api/admin/simulator/address/9601/interval", new { interval = 2 }));
                Ok(Post("api/admin/simulator/address/9601/add-device", new { deviceCode = "T-1" }));
                var status = Ok(Get("api/admin/simulator/address/9601/status"));
                // The status shows the new interval and three devices, counting the added T-1.
                Assert.Equal((2, 3), ((int)status["interval"], status["devices"].Count()));
                Ok(Post("api/admin/simulator/stop-all"));
                Assert.False((bool)Ok(Get("api/admin/simulator/addresses"))["addresses"][0]["running"]);
                // A port the simulator does not serve fails with 50001.
                Fails(50001, Get("api/admin/simulator/address/9699/status"));
            }
            finally
            {
                // Kills the process even when an assertion fails.
                simulator.Kill();
            }
        }
    }
}
