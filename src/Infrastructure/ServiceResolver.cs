/*
 * Builds the Web API controllers by hand, giving each new services and repositories on every call.
 * Connection strings for the business and log databases and the JWT secret are read once, when the
 * type is first used, and shared by everything it builds. BeginScope returns the resolver itself
 * and Dispose does nothing, so a request scope holds no instances of its own. Unrecognised types
 * get null, which lets Web API fall back to its default creation.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using CncModels.Db;
using CncRepository.Impl;
using CncRepository.Impl.Dashboard;
using CncService.Impl;
using CncService.Interface;
using CncWebApi.Controllers;

namespace CncWebApi.Infrastructure
{
    public class ServiceResolver : IDependencyResolver
    {
        /// <summary>
        /// A missing connection string yields null through the null-conditional, and that null is
        /// passed on to the repositories rather than failing here.
        /// </summary>
        private static readonly string _businessConn = ConfigurationManager.ConnectionStrings["BusinessConnection"]?.ConnectionString;
        private static readonly string _logConn = ConfigurationManager.ConnectionStrings["LogConnection"]?.ConnectionString;
        /// <summary>
        /// This copy of the secret is handed to the auth service; the JWT filter reads the same
        /// setting on its own, per request.
        /// </summary>
        private static readonly string _jwtSecret = ConfigurationManager.AppSettings["JwtSecret"];

        /// <summary>
        /// Returning the same resolver means request scopes resolve exactly as the root does. Since
        /// each call constructs new objects, no state is shared across requests beyond the static
        /// settings.
        /// </summary>
        public IDependencyScope BeginScope() => this;

        /// <summary>
        /// Resolution is a chain of type comparisons, so a new controller needs its own branch here
        /// or it reaches the null at the end.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // AuthController
            if (serviceType == typeof(AuthController))
                return new AuthController(ResolveAuthService());

            // DashboardController
            if (serviceType == typeof(DashboardController))
                return new DashboardController(ResolveDashboardService(), ResolveSysConfigRepository());

            // MachineController
            if (serviceType == typeof(MachineController))
                return new MachineController(ResolveMachineService());

            // BrandController
            if (serviceType == typeof(BrandController))
                return new BrandController(ResolveBrandService());

            // CollectAddressController
            if (serviceType == typeof(CollectAddressController))
                return new CollectAddressController(ResolveCollectAddressService());

            // WorkerController
            if (serviceType == typeof(WorkerController))
                return new WorkerController(ResolveWorkerService());

            // ProductionController
            if (serviceType == typeof(ProductionController))
                return new ProductionController(ResolveProductionService());

            // AlertController
            if (serviceType == typeof(AlertController))
                return new AlertController(ResolveAlertService());

            // SettingsController
            if (serviceType == typeof(SettingsController))
            {
                // Settings gets its repository built inline, while other controllers reach the
                // same repository type through helpers; either way a new instance is made per
                // call.
                var sysConfigRepo = new SysConfigRepository(_businessConn);
                return new SettingsController(sysConfigRepo, ResolveWorkshopService());
            }

            // LogController
            if (serviceType == typeof(LogController))
                return new LogController(ResolveSystemLogService(), ResolveProductionAdjustmentRepository());

            // ReplayController
            if (serviceType == typeof(ReplayController))
                return new ReplayController(ResolveReplayService());

            // ScreenConfigController
            if (serviceType == typeof(ScreenConfigController))
                return new ScreenConfigController(ResolveScreenService());

            // ScreenController
            if (serviceType == typeof(ScreenController))
                return new ScreenController(ResolveDashboardService(), ResolveScreenService(), new SysConfigRepository(_businessConn));

            // OptionController
            if (serviceType == typeof(OptionController))
                return new OptionController(
                    ResolveWorkshopService(),
                    ResolveBrandService(),
                    ResolveMachineService(),
                    ResolveWorkerService(),
                    ResolveCollectAddressService()
                );

            // HealthController
            if (serviceType == typeof(HealthController))
                return new HealthController();

            // CollectLogController
            if (serviceType == typeof(CollectLogController))
                return new CollectLogController(ResolveCollectLogService(), new CncRepository.Impl.Log.CollectRawRepository(_logConn));

            // SimulatorController
            if (serviceType == typeof(SimulatorController))
                return new SimulatorController();

            // Null tells Web API this resolver has no instance for the type. Web API then uses its
            // own activation, which builds an unlisted controller only if it has a parameterless
            // constructor.
            return null;
        }

        /// <summary>
        /// An empty sequence adds nothing to the services Web API already holds for multi-instance
        /// lookups.
        /// </summary>
        public IEnumerable<object> GetServices(Type serviceType) => Enumerable.Empty<object>();

        /// <summary>
        /// Nothing is held for disposal, so the repositories and services created here are left to
        /// the garbage collector.
        /// </summary>
        public void Dispose() { }

        private IAuthService ResolveAuthService()
        {
            var repo = new SysConfigRepository(_businessConn);
            return new AuthService(repo, _jwtSecret);
        }

        private IDashboardService ResolveDashboardService()
        {
            // The dashboard service spans both databases: dashboard data and system config come
            // from the business connection, and collector heartbeats from the log connection.
            var dashboardRepo = new DashboardRepository(_businessConn);
            var heartbeatRepo = new CncRepository.Impl.Log.CollectorHeartbeatRepository(_logConn);
            var sysConfigRepo = new SysConfigRepository(_businessConn);

            var serviceChecker = new WindowsServiceChecker();
            return new DashboardService(dashboardRepo, heartbeatRepo, sysConfigRepo, serviceChecker);
        }

        private IMachineService ResolveMachineService()
        {
            // Every repository here uses the business connection except two: the latest-tag
            // repository takes both connections, and the collect analysis repository uses the log
            // connection.
            return new MachineService(
                new CncRepository.Impl.MachineRepository(_businessConn),
                new CncRepository.Impl.CollectAddressRepository(_businessConn),
                new CncRepository.Impl.WorkerMachineRepository(_businessConn),
                new CncRepository.Impl.BrandRepository(_businessConn),
                new CncRepository.Impl.MachineLatestTagRepository(_logConn, _businessConn),
                new CncRepository.Impl.Log.CollectAnalysisRepository(_logConn)
            );
        }

        private IBrandService ResolveBrandService()
        {
            return new BrandService(
                new CncRepository.Impl.BrandRepository(_businessConn),
                new CncRepository.Impl.BrandFieldMappingRepository(_businessConn),
                new CncRepository.Impl.CollectAddressRepository(_businessConn)
            );
        }

        private ICollectAddressService ResolveCollectAddressService()
        {
            // Raw collect data comes from the log connection; every other repository here uses the
            // business connection.
            return new CollectAddressService(
                new CncRepository.Impl.CollectAddressRepository(_businessConn),
                new CncRepository.Impl.MachineRepository(_businessConn),
                new CncRepository.Impl.BrandRepository(_businessConn),
                new CncRepository.Impl.WorkshopRepository(_businessConn),
                new CncRepository.Impl.Log.CollectRawRepository(_logConn),
                new CncRepository.Impl.SysConfigRepository(_businessConn)
            );
        }

        private IWorkerService ResolveWorkerService()
        {
            return new WorkerService(
                new CncRepository.Impl.WorkerRepository(_businessConn),
                new CncRepository.Impl.WorkerMachineRepository(_businessConn),
                new CncRepository.Impl.MachineRepository(_businessConn),
                new CncRepository.Impl.SysConfigRepository(_businessConn)
            );
        }

        private IProductionService ResolveProductionService()
        {
            return new ProductionService(
                new CncRepository.Impl.DailyProductionRepository(_businessConn),
                new CncRepository.Impl.ProductionSegmentRepository(_businessConn),
                new CncRepository.Impl.ProductionAdjustmentRepository(_businessConn)
            );
        }

        private IAlertService ResolveAlertService()
        {
            return new AlertService(new CncRepository.Impl.AlertRepository(_businessConn));
        }

        private IWorkshopService ResolveWorkshopService()
        {
            return new WorkshopService(new CncRepository.Impl.WorkshopRepository(_businessConn));
        }

        private IScreenService ResolveScreenService()
        {
            return new ScreenService(
                new CncRepository.Impl.ScreenConfigRepository(_businessConn),
                new CncRepository.Impl.ScreenFilterRepository(_businessConn),
                new CncRepository.Impl.WorkshopRepository(_businessConn)
            );
        }

        private ISystemLogService ResolveSystemLogService()
        {
            // System logs use the log connection, while the adjustment repository handed alongside
            // to LogController uses the business connection.
            return new SystemLogService(new SystemLogRepository(_logConn));
        }

        private CncRepository.Interface.IProductionAdjustmentRepository ResolveProductionAdjustmentRepository()
        {
            return new CncRepository.Impl.ProductionAdjustmentRepository(_businessConn);
        }

        private ICollectLogService ResolveCollectLogService()
        {
            return new CollectLogService(
                new CncRepository.Impl.Log.CollectAnalysisRepository(_logConn),
                new CncRepository.Impl.Log.CollectCycleRepository(_logConn)
            );
        }

        private CncRepository.Interface.ISysConfigRepository ResolveSysConfigRepository()
        {
            return new CncRepository.Impl.SysConfigRepository(_businessConn);
        }

        private IReplayService ResolveReplayService()
        {
            // The replay service takes both raw connection strings instead of repositories, so its
            // data access is set up inside it.
            return new ReplayService(_businessConn, _logConn);
        }
    }
}
