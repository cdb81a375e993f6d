/*
 * Exposes collect address management under api/admin/collect-address behind the JWT filter,
 * passing each action to the collect address service. Besides paged listing, create, update,
 * delete and toggle, it reads the machines and collect records tied to an address and the raw JSON
 * of a record. Replies are success envelopes in HTTP 200; lists are wrapped as a list field and
 * creations report the new id.
 */
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.CollectAddress;
using CncService.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/admin/collect-address")]
    [JwtAuthFilter]
    public class CollectAddressController : ApiController
    {
        private readonly ICollectAddressService _collectAddressService;

        public CollectAddressController(ICollectAddressService collectAddressService)
        {
            _collectAddressService = collectAddressService;
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult GetList([FromUri] CollectAddressQuery query)
        {
            // A default query stands in when none is bound, so the service is never handed null.
            if (query == null)
                query = new CollectAddressQuery();

            PagedResult<CollectAddressListItem> page = _collectAddressService.GetList(query);
            return Ok(ApiResponse<PagedResult<CollectAddressListItem>>.Success(page));
        }

        [HttpGet]
        [Route("{id:int}")]
        public IHttpActionResult GetById(int id)
        {
            CollectAddressDetailResponse detail = _collectAddressService.GetById(id);
            return Ok(ApiResponse<CollectAddressDetailResponse>.Success(detail));
        }

        [HttpPost]
        [Route("")]
        public IHttpActionResult Create([FromBody] CreateCollectAddressRequest request)
        {
            int newId = _collectAddressService.Create(request);
            return Ok(ApiResponse<object>.Success(new { id = newId }));
        }

        [HttpPut]
        [Route("{id:int}")]
        public IHttpActionResult Update(int id, [FromBody] UpdateCollectAddressRequest request)
        {
            _collectAddressService.Update(id, request);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpDelete]
        [Route("{id:int}")]
        public IHttpActionResult Delete(int id)
        {
            _collectAddressService.Delete(id);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpPost]
        [Route("batch-delete")]
        public IHttpActionResult BatchDelete([FromBody] BatchDeleteRequest request)
        {
            // Unlike the alert batch call, the ids go to the service as received, and the reply
            // carries the count the service returns.
            int count = _collectAddressService.BatchDelete(request.Ids);
            return Ok(ApiResponse<object>.Success(new { count }));
        }

        [HttpPut]
        [Route("{id:int}/toggle")]
        public IHttpActionResult ToggleEnabled(int id)
        {
            _collectAddressService.ToggleEnabled(id);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpGet]
        [Route("{id:int}/machines")]
        public IHttpActionResult GetMachines(int id)
        {
            // Machines are looked up by the collect address id from the route and returned under a
            // list field.
            var list = _collectAddressService.GetMachines(id);
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("{id:int}/collect-records")]
        public IHttpActionResult GetCollectRecords(int id)
        {
            var list = _collectAddressService.GetCollectRecords(id);
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("{id:int}/raw-json")]
        public IHttpActionResult GetRawJson(int id, string recordId = null)
        {
            var detail = _collectAddressService.GetRawJson(id, recordId);
            return Ok(ApiResponse<CollectAddressRawJsonResponse>.Success(detail));
        }
    }
}
