/*
 * Manages brands and their field mappings, which map a brand's source fields onto the fixed
 * standard fields listed here. Writes validate the request first. They then check that the brand
 * exists through Get, which turns a missing row into error 40002, and only after that touch the
 * brand and mapping repositories. Mapping rows are always written through Replace, whether on
 * create, update, copy or delete. Deletion is refused with 40003 while any collect address still
 * uses the brand.
 */
using System.Collections.Generic;
using System.Linq;
using CncModels.Dto.Brand;
using CncModels.Entity;
using CncRepository.Impl;
using CncService.Interface;

namespace CncService.Impl
{
    public class BrandService : IBrandService
    {
        /// <summary>The fields of the collector's analysis rows that a brand's source fields can map to.</summary>
        private static readonly List<StandardFieldResponse> StandardFields = new List<StandardFieldResponse>
        {
            new StandardFieldResponse { Field = "Status", Name = "运行状态" },
            new StandardFieldResponse { Field = "ProgramName", Name = "程序名" },
            new StandardFieldResponse { Field = "PartCount", Name = "工件计数" },
            new StandardFieldResponse { Field = "AlarmCode", Name = "报警代码" },
            new StandardFieldResponse { Field = "AlarmMessage", Name = "报警信息" }
        };

        private readonly BrandRepository _brandRepository;
        private readonly BrandFieldMappingRepository _mappingRepository;
        private readonly CollectAddressRepository _collectAddressRepository;

        public BrandService(BrandRepository brandRepository, BrandFieldMappingRepository mappingRepository, CollectAddressRepository collectAddressRepository)
        {
            _brandRepository = brandRepository;
            _mappingRepository = mappingRepository;
            _collectAddressRepository = collectAddressRepository;
        }

        public List<BrandListItem> GetList() => _brandRepository.GetList();

        public BrandDetailResponse GetById(int id)
        {
            // Throws 40002 when the brand is missing, before the mappings are read.
            var brand = Get(id);
            return new BrandDetailResponse
            {
                Id = brand.Id,
                BrandName = brand.BrandName,
                Protocol = brand.Protocol,
                Description = brand.Description,
                IsEnabled = brand.IsEnabled,
                Mappings = _mappingRepository.GetByBrandId(id)
            };
        }

        public int Create(CreateBrandRequest request)
        {
            Validate(request);
            // Only the name is trimmed; Protocol and Description are stored as sent.
            var id = _brandRepository.Create(new Brand { BrandName = request.BrandName.Trim(), Protocol = request.Protocol, Description = request.Description });
            // The mappings are written after the brand insert because they need its new id.
            _mappingRepository.Replace(id, request.Mappings);
            return id;
        }

        /// <summary>Mappings are replaced only when the request carries a list.</summary>
        public void Update(int id, UpdateBrandRequest request)
        {
            // Validation runs before the existence check, so an invalid request for a missing
            // brand reports 40000, not 40002.
            Validate(request);
            // Called only for its not-found throw.
            Get(id);
            _brandRepository.Update(new Brand { Id = id, BrandName = request.BrandName.Trim(), Protocol = request.Protocol, Description = request.Description });
            if (request.Mappings != null)
                _mappingRepository.Replace(id, request.Mappings);
        }

        public void Delete(int id)
        {
            Get(id);
            // Refused while any collect address still references the brand.
            if (_collectAddressRepository.CountByBrandId(id) > 0)
                throw new BusinessException(40003, "品牌已被采集地址使用，不能删除");
            // The mappings are passed to Replace with null before the brand row itself is deleted.
            _mappingRepository.Replace(id, null);
            _brandRepository.Delete(id);
        }

        public int Copy(int id)
        {
            // The loaded brand is reinserted under its name plus "-副本"; brand "A" copies as
            // "A-副本". Create's result is the copy's id.
            var brand = Get(id);
            brand.BrandName += "-副本";
            var newId = _brandRepository.Create(brand);
            // Mappings are read from the source brand and written against the copy's id.
            _mappingRepository.Replace(newId, _mappingRepository.GetByBrandId(id));
            return newId;
        }

        public void ToggleEnabled(int id)
        {
            // A zero result from Toggle is read as "no such brand".
            if (_brandRepository.Toggle(id) == 0)
                throw NotFound();
        }

        /// <summary>
        /// Returns the shared static list, so every caller receives the same instance.
        /// </summary>
        public List<StandardFieldResponse> GetStandardFields() => StandardFields;

        /// <summary>
        /// Single point for existence checks: a null from the repository becomes 40002.
        /// </summary>
        private Brand Get(int id) => _brandRepository.GetById(id) ?? throw NotFound();

        private static BusinessException NotFound() => new BusinessException(40002, "品牌不存在");

        private static void Validate(CreateBrandRequest request)
        {
            // The name must contain non-whitespace text. The null-conditional also rejects a null
            // request here.
            if (string.IsNullOrWhiteSpace(request?.BrandName))
                throw new BusinessException(40000, "品牌名称不能为空");
            // A mapping is invalid if it is null, has a blank source field, or names a standard
            // field not in StandardFields; that comparison is exact and case-sensitive. A null
            // Mappings list passes.
            if (request.Mappings != null && request.Mappings.Any(m => string.IsNullOrWhiteSpace(m?.SourceField)
                    || StandardFields.All(f => f.Field != m.StandardField)))
                throw new BusinessException(40000, "字段映射无效");
        }
    }
}
