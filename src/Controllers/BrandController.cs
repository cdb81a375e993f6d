/*
 * Exposes brand management under api/admin/brand behind the JWT filter and forwards each action to
 * the brand service with no logic of its own. Every reply is a success envelope in HTTP 200. Lists
 * are wrapped as a list field, and created or copied brands report only their new id.
 */
using System.Collections.Generic;
using System.Web.Http;
using CncModels.Dto;
using CncModels.Dto.Brand;
using CncService.Interface;
using CncWebApi.Infrastructure;

namespace CncWebApi.Controllers
{
    [RoutePrefix("api/admin/brand")]
    [JwtAuthFilter]
    public class BrandController : ApiController
    {
        private readonly IBrandService _brandService;

        public BrandController(IBrandService brandService)
        {
            _brandService = brandService;
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult GetList()
        {
            List<BrandListItem> list = _brandService.GetList();
            return Ok(ApiResponse<object>.Success(new { list }));
        }

        [HttpGet]
        [Route("{id:int}")]
        public IHttpActionResult GetById(int id)
        {
            BrandDetailResponse detail = _brandService.GetById(id);
            return Ok(ApiResponse<BrandDetailResponse>.Success(detail));
        }

        [HttpPost]
        [Route("")]
        public IHttpActionResult Create([FromBody] CreateBrandRequest request)
        {
            int newId = _brandService.Create(request);
            return Ok(ApiResponse<object>.Success(new { id = newId }));
        }

        [HttpPut]
        [Route("{id:int}")]
        public IHttpActionResult Update(int id, [FromBody] UpdateBrandRequest request)
        {
            _brandService.Update(id, request);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpDelete]
        [Route("{id:int}")]
        public IHttpActionResult Delete(int id)
        {
            _brandService.Delete(id);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpPost]
        [Route("{id:int}/copy")]
        public IHttpActionResult Copy(int id)
        {
            // The reply carries the id the service assigns to the copy, not the source id from the
            // route.
            int newId = _brandService.Copy(id);
            return Ok(ApiResponse<object>.Success(new { id = newId }));
        }

        [HttpPut]
        [Route("{id:int}/toggle")]
        public IHttpActionResult ToggleEnabled(int id)
        {
            // No body is taken; the route id alone is handed to the service's toggle.
            _brandService.ToggleEnabled(id);
            return Ok(ApiResponse<object>.Success());
        }

        [HttpGet]
        [Route("standard-fields")]
        public IHttpActionResult GetStandardFields()
        {
            // The standard fields come back under a list field, in the same shape as the brand
            // list.
            List<StandardFieldResponse> list = _brandService.GetStandardFields();
            return Ok(ApiResponse<object>.Success(new { list }));
        }
    }
}
