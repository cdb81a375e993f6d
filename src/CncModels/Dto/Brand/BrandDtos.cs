/*
 * Shapes for brand administration: list rows with counts, a detail that carries the field
 * mappings, create and update requests with their mappings, and the standard fields a mapping can
 * target.
 */
using System.Collections.Generic;
using CncModels.Entity;

namespace CncModels.Dto.Brand
{
    public class BrandListItem
    {
        public int Id { get; set; }
        public string BrandName { get; set; }
        public string Protocol { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Holds 1 or 0. BrandRepository.Toggle flips it.
        /// </summary>
        public int IsEnabled { get; set; }
        /// <summary>
        /// MappingCount and AddressCount are not stored columns. BrandRepository.GetList computes
        /// them per brand with subqueries over BrandFieldMapping and CollectAddress.
        /// </summary>
        public int MappingCount { get; set; }
        public int AddressCount { get; set; }
    }

    public class BrandDetailResponse
    {
        public int Id { get; set; }
        public string BrandName { get; set; }
        public string Protocol { get; set; }
        public string Description { get; set; }
        public int IsEnabled { get; set; }
        public List<BrandFieldMapping> Mappings { get; set; }
    }

    public class CreateBrandRequest
    {
        public string BrandName { get; set; }
        public string Protocol { get; set; }
        public string Description { get; set; }
        public List<BrandFieldMapping> Mappings { get; set; }
    }

    public class UpdateBrandRequest : CreateBrandRequest
    {
    }

    /// <summary>A field of the collector's analysis rows that a brand's source fields map to.</summary>
    public class StandardFieldResponse
    {
        public string Field { get; set; }
        public string Name { get; set; }
    }
}
