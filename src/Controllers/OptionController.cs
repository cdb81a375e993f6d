/*
 * Serves dropdown option lists for the admin UI. Each GET action reads one kind of record from its
 * service and projects every row to a SimpleOption, with the id as a string in Value and a display
 * text in Label. The result is wrapped as { list } in a success ApiResponse. Workshops and brands
 * come from parameterless GetList calls, while machines, workers and collect addresses go through
 * paged queries fixed at page 1 with size 1000.
 */
using CncModels.Dto;
using CncModels.Dto.Common;
using CncService.Interface;
using System.Linq;
using System.Web.Http;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/admin")]
    [Infrastructure.JwtAuthFilter]
    public class OptionController : ApiController
    {
        private readonly IWorkshopService _workshopService;
        private readonly IBrandService _brandService;
        private readonly IMachineService _machineService;
        private readonly IWorkerService _workerService;
        private readonly ICollectAddressService _collectAddressService;

        public OptionController(IWorkshopService workshopService, IBrandService brandService,
            IMachineService machineService, IWorkerService workerService, ICollectAddressService collectAddressService)
        {
            _workshopService = workshopService;
            _brandService = brandService;
            _machineService = machineService;
            _workerService = workerService;
            _collectAddressService = collectAddressService;
        }

        [HttpGet]
        [Route("workshop/list")]
        public IHttpActionResult WorkshopList()
        {
            var list = _workshopService.GetList().Select(w => new SimpleOption { Value = w.Id.ToString(), Label = w.Name }).ToList();
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("brand/list")]
        public IHttpActionResult BrandList()
        {
            var list = _brandService.GetList().Select(b => new SimpleOption { Value = b.Id.ToString(), Label = b.BrandName }).ToList();
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("machine/list")]
        public IHttpActionResult MachineList()
        {
            // Only the first page of up to 1000 machines is requested, so any machines past that
            // page are not offered as options.
            var query = new CncModels.Dto.Machine.MachineQuery { Page = 1, PageSize = 1000 };
            // Label falls back to DeviceCode only when Name is null; an empty Name is kept as an
            // empty label.
            var list = _machineService.GetList(query).Items.Select(m => new SimpleOption { Value = m.Id.ToString(), Label = m.Name ?? m.DeviceCode }).ToList();
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("worker/list")]
        public IHttpActionResult WorkerList()
        {
            var query = new CncModels.Dto.Worker.WorkerQuery { Page = 1, PageSize = 1000 };
            // Label joins name and code, e.g. Name "Li" and Code "W01" give "Li(W01)"; a null Code
            // yields "Li()".
            var list = _workerService.GetList(query).Items.Select(w => new SimpleOption { Value = w.Id.ToString(), Label = w.Name + "(" + w.Code + ")" }).ToList();
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("collect-address/list")]
        public IHttpActionResult CollectAddressList()
        {
            // Uses the same fixed single page of 1000 as the machine and worker lists.
            var query = new CncModels.Dto.CollectAddress.CollectAddressQuery { Page = 1, PageSize = 1000 };
            var list = _collectAddressService.GetList(query).Items.Select(a => new SimpleOption { Value = a.Id.ToString(), Label = a.Name }).ToList();
            return Ok(ApiResponse<object>.Success(new { list }));
        }
    }
}
