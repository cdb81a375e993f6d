/*
 * Two repositories over the brand tables. BrandRepository lists brands with their mapping and
 * address counts, and reads, creates, updates, deletes and toggles one brand.
 * BrandFieldMappingRepository reads a brand's mappings in id order and replaces them. Each call
 * opens its own connection, so Replace's delete and insert are two separate Execute calls.
 */
using System.Collections.Generic;
using System.Linq;
using CncModels.Db;
using CncModels.Dto.Brand;
using CncModels.Entity;

namespace CncRepository.Impl
{
    public class BrandRepository : DbHelper
    {
        public BrandRepository(string connectionString) : base(connectionString) { }

        public List<BrandListItem> GetList() => Query<BrandListItem>(
            @"SELECT b.*, (SELECT COUNT(*) FROM BrandFieldMapping f WHERE f.BrandId = b.Id) AS MappingCount,
              (SELECT COUNT(*) FROM CollectAddress a WHERE a.BrandId = b.Id) AS AddressCount FROM Brand b ORDER BY b.Id");

        public Brand GetById(int id) => First<Brand>("SELECT * FROM Brand WHERE Id = @id", new { id });

        /// <summary>
        /// Returns the new id through LAST_INSERT_ID. IsEnabled is not listed, so the table sets
        /// it.
        /// </summary>
        public int Create(Brand b) =>
            Insert("INSERT INTO Brand (BrandName, Protocol, Description) VALUES (@BrandName, @Protocol, @Description)", b);

        public int Update(Brand b) =>
            Execute("UPDATE Brand SET BrandName = @BrandName, Protocol = @Protocol, Description = @Description WHERE Id = @Id", b);

        public int Delete(int id) => DeleteByIds("Brand", new[] { id });

        public int Toggle(int id) => ToggleEnabled("Brand", id);
    }

    public class BrandFieldMappingRepository : DbHelper
    {
        public BrandFieldMappingRepository(string connectionString) : base(connectionString) { }

        public List<BrandFieldMapping> GetByBrandId(int brandId) =>
            Query<BrandFieldMapping>("SELECT * FROM BrandFieldMapping WHERE BrandId = @brandId ORDER BY Id", new { brandId });

        /// <summary>Replaces all mappings of a brand with the given ones (none when null).</summary>
        public void Replace(int brandId, IEnumerable<BrandFieldMapping> mappings)
        {
            // The delete comes first, so the new list fully replaces the old one.
            Execute("DELETE FROM BrandFieldMapping WHERE BrandId = @brandId", new { brandId });
            // Dapper runs the INSERT once per element of the list. An empty list runs it zero
            // times, so null or empty mappings leave the brand with none.
            Execute("INSERT INTO BrandFieldMapping (BrandId, StandardField, SourceField) VALUES (@BrandId, @StandardField, @SourceField)",
                (mappings ?? Enumerable.Empty<BrandFieldMapping>()).Select(m => new { BrandId = brandId, m.StandardField, m.SourceField }).ToList());
        }
    }
}
