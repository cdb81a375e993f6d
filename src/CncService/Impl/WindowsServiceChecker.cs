using System;
using System.ServiceProcess;

namespace CncService.Impl
{
    /// <summary>
    /// Asks the Windows service manager for a service's state: "NotInstalled" when there is no such
    /// service, "Unknown" when the manager cannot be asked (as under Mono on Linux), else the state name.
    /// </summary>
    public class WindowsServiceChecker
    {
        public string GetStatus(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    return controller.Status.ToString();
                }
            }
            catch (InvalidOperationException)
            {
                return "NotInstalled";
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }
    }
}
