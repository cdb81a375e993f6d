/*
 * Contracts of the service layer, one interface per admin area. WorkshopService and WorkerService
 * implement IWorkshopService and IWorkerService. The entity areas (workshop, brand, collect
 * address, machine, worker) share a Create/Update/Delete/ToggleEnabled shape in which Create
 * returns an int. Lists come back either whole or as a PagedResult driven by a query object.
 */
using System;
using System.Collections.Generic;
using CncModels.Dto;
using CncModels.Dto.Alert;
using CncModels.Dto.Brand;
using CncModels.Dto.CollectAddress;
using CncModels.Dto.CollectLog;
using CncModels.Dto.Dashboard;
using CncModels.Dto.Log;
using CncModels.Dto.Login;
using CncModels.Dto.Machine;
using CncModels.Dto.Production;
using CncModels.Dto.Screen;
using CncModels.Dto.Settings;
using CncModels.Dto.Worker;
using CncModels.Entity;

namespace CncService.Interface
{
    public interface IAuthService
    {
        LoginResponse Login(LoginRequest request);
    }

    public interface IWorkshopService
    {
        /// <summary>
        /// WorkshopService treats a null or blank keyword as no filter.
        /// </summary>
        List<Workshop> GetList(string keyword = null);
        /// <summary>
        /// WorkshopService returns the repository's result for the new row.
        /// </summary>
        int Create(CreateWorkshopRequest request);
        void Update(int id, UpdateWorkshopRequest request);
        /// <summary>
        /// WorkshopService reports a missing id as BusinessException 40002; WorkerService does the
        /// same for its Delete.
        /// </summary>
        void Delete(int id);
        void ToggleEnabled(int id);
    }

    public interface IBrandService
    {
        List<BrandListItem> GetList();
        BrandDetailResponse GetById(int id);
        int Create(CreateBrandRequest request);
        void Update(int id, UpdateBrandRequest request);
        void Delete(int id);
        int Copy(int id);
        void ToggleEnabled(int id);
        List<StandardFieldResponse> GetStandardFields();
    }

    public interface ICollectAddressService
    {
        PagedResult<CollectAddressListItem> GetList(CollectAddressQuery query);
        CollectAddressDetailResponse GetById(int id);
        int Create(CreateCollectAddressRequest request);
        void Update(int id, UpdateCollectAddressRequest request);
        void Delete(int id);
        int BatchDelete(List<int> ids);
        void ToggleEnabled(int id);
        List<MachineListItem> GetMachines(int id);
        List<CollectRaw> GetCollectRecords(int id);
        CollectAddressRawJsonResponse GetRawJson(int id, string recordId);
    }

    public interface IMachineService
    {
        PagedResult<MachineListItem> GetList(MachineQuery query);
        MachineDetailResponse GetById(int id);
        int Create(CreateMachineRequest request);
        void Update(int id, UpdateMachineRequest request);
        void Delete(int id);
        int BatchDelete(List<int> ids);
        void ToggleEnabled(int id);
        MachineStatusResponse GetStatus(int id);
        List<ProductionSegmentItem> GetTodayProduction(int id);
        List<ProductionTrendItem> GetProductionTrend(int id);
        List<CollectAnalysisListItem> GetCollectRecords(int id, DateTime? date);
        List<MachineLatestTag> GetLatestTags(int id);
    }

    public interface IWorkerService
    {
        PagedResult<WorkerListItem> GetList(WorkerQuery query);
        WorkerDetailResponse GetById(int id);
        int Create(CreateWorkerRequest request);
        void Update(int id, UpdateWorkerRequest request);
        void Delete(int id);
        /// <summary>
        /// WorkerService returns the count its repository deleted, and 0 for a null or empty list,
        /// without checking each id.
        /// </summary>
        int BatchDelete(List<int> ids);
        void ToggleEnabled(int id);
        /// <summary>
        /// WorkerService refuses a machine that is already bound to any worker.
        /// </summary>
        void BindMachine(int id, int machineId);
        void UnbindMachine(int id, int machineId);
        List<MachineListItem> GetMachines(int id);
        List<ProductionSegmentItem> GetTodayProduction(int id);
        List<ProductionTrendItem> GetProductionTrend(int id);
        /// <summary>
        /// Takes no worker id; the list is not tied to one worker.
        /// </summary>
        List<MachineListItem> GetAvailableMachines();
    }

    public interface IProductionService
    {
        PagedResult<DailyProductionListItem> GetList(ProductionQuery query);
        /// <summary>
        /// Every filter is nullable, so any mix of them can be left out.
        /// </summary>
        DailySummaryResponse GetSummary(DateTime? startDate, DateTime? endDate, int? workshopId, int? machineId, int? workerId);
        void Adjust(ProductionAdjustRequest request);
        List<ProductionAdjustment> GetAdjustmentHistory(int recordId);
        MachineProductionSummaryResponse GetMachineSummary(DateTime? startDate, DateTime? endDate, int? workshopId);
        List<MachineProductionItem> GetMachineList(DateTime? startDate, DateTime? endDate, int? workshopId, int? machineId);
        WorkerProductionSummaryResponse GetWorkerSummary(DateTime? startDate, DateTime? endDate);
        List<WorkerProductionItem> GetWorkerList(DateTime? startDate, DateTime? endDate, int? workerId);
        ProgramProductionSummaryResponse GetProgramSummary(DateTime? startDate, DateTime? endDate, int? workshopId);
        List<ProgramProductionItem> GetProgramList(DateTime? startDate, DateTime? endDate, string programName);
    }

    public interface IAlertService
    {
        PagedResult<AlertListItem> GetList(AlertQuery query);
        AlertStatisticsResponse GetStatistics();
        /// <summary>
        /// Alert ids are long here, unlike the int ids of the entity areas; the batch form returns
        /// a count.
        /// </summary>
        void Resolve(long id);
        int BatchResolve(List<long> ids);
    }

    public interface ISystemLogService
    {
        PagedResult<SystemLogListItem> GetList(SystemLogQuery query);
    }

    public interface ICollectLogService
    {
        PagedResult<CollectAnalysisListItem> GetAnalysisList(CollectAnalysisQuery query);
        /// <summary>
        /// Analysis rows are keyed by long, like the raw log id they point back to.
        /// </summary>
        CollectAnalysisDetail GetAnalysisDetail(long id);
        List<CollectAnalysisListItem> GetAnalysisByRawLogId(long rawLogId);
        PagedResult<CollectCycleListItem> GetCycleList(CollectCycleQuery query);
    }

    public interface IReplayService
    {
        ReplayPreview PreviewReplay(DateTime date);
        /// <summary>
        /// Takes the same date as PreviewReplay.
        /// </summary>
        ReplayResult ExecuteReplay(DateTime date);
    }

    public interface IDashboardService
    {
        DashboardSummaryResponse GetSummary();
        List<RankItem> GetWorkshopProduction(DateTime? startDate, DateTime? endDate);
        /// <summary>
        /// sortOrder defaults to "desc" here and in the two rank methods below.
        /// </summary>
        List<RankItem> GetMachineRank(DateTime? startDate, DateTime? endDate, int top, string sortOrder = "desc");
        List<RankItem> GetWorkerRank(DateTime? startDate, DateTime? endDate, int top, string sortOrder = "desc");
        List<RankItem> GetProgramRank(DateTime? startDate, DateTime? endDate, int top, string sortOrder = "desc");
        List<RankItem> GetProgramDistribution(DateTime? startDate, DateTime? endDate, int top);
        List<ProductionTrendItem> GetProductionTrend(int days);
        List<StatusCountItem> GetMachineStatusDistribution();
        /// <summary>
        /// count is passed straight through, with no default here.
        /// </summary>
        List<AlertListItem> GetRecentAlerts(int count);
        /// <summary>status (running, stopped, offline, unknown) and serviceStatus, read dynamically by StartCollector.</summary>
        dynamic GetCollectorStatus();
    }

    public interface IScreenService
    {
        ScreenSummaryResponse GetSummary();
        List<ScreenConfig> GetConfigs();
        /// <summary>
        /// Takes the whole entity, its id included, rather than an id and a request as the entity
        /// areas do.
        /// </summary>
        void UpdateConfig(ScreenConfig entity);
        void DeleteConfig(int id);
        /// <summary>
        /// screenKey picks the filters of one screen.
        /// </summary>
        List<ScreenFilter> GetFilters(string screenKey);
        int CreateFilter(ScreenFilter entity);
        void UpdateFilter(ScreenFilter entity);
        void DeleteFilter(int id);
    }
}
