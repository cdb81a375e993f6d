/*
 * Paged listing, lookup, creation, update, deletion and enable toggling of collect addresses. The
 * list and the detail share one SELECT and FROM, which join brand and workshop names and count
 * machines per address. Create and update share one SET clause.
 */
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Dto;
using CncModels.Dto.CollectAddress;

namespace CncRepository.Impl
{
    public class CollectAddressRepository : DbHelper
    {
        private const string Select = @"SELECT a.*, b.BrandName, w.Name AS WorkshopName,
            (SELECT COUNT(*) FROM Machine m WHERE m.CollectAddressId = a.Id) AS MachineCount";
        private const string From = "FROM CollectAddress a LEFT JOIN Brand b ON b.Id = a.BrandId LEFT JOIN Workshop w ON w.Id = a.WorkshopId";
        /// <summary>
        /// The parameter names match CreateCollectAddressRequest's properties, so create and update
        /// both write these same six columns.
        /// </summary>
        private const string Columns = "Name = @Name, Url = @Url, BrandId = @BrandId, WorkshopId = @WorkshopId, CollectInterval = @CollectInterval, Description = @Description";

        public CollectAddressRepository(string connectionString) : base(connectionString) { }

        public PagedResult<CollectAddressListItem> GetList(CollectAddressQuery q) => Paged<CollectAddressListItem>(Select,
            From + @" WHERE (@Keyword IS NULL OR a.Name LIKE CONCAT('%', @Keyword, '%') OR a.Url LIKE CONCAT('%', @Keyword, '%'))
              AND (@WorkshopId IS NULL OR a.WorkshopId = @WorkshopId) AND (@BrandId IS NULL OR a.BrandId = @BrandId)
              AND (@IsEnabled IS NULL OR a.IsEnabled = @IsEnabled)", "a.Id DESC", q, q.Page, q.PageSize);

        public CollectAddressDetailResponse GetById(int id) =>
            First<CollectAddressDetailResponse>($"{Select} {From} WHERE a.Id = @id", new { id });

        public int CountByBrandId(int brandId) =>
            Scalar<int>("SELECT COUNT(*) FROM CollectAddress WHERE BrandId = @brandId", new { brandId });

        /// <summary>
        /// MySQL's INSERT ... SET form lets creation reuse the update clause. IsEnabled is not set
        /// here.
        /// </summary>
        public int Create(CreateCollectAddressRequest r) => Insert(
            "INSERT INTO CollectAddress SET " + Columns, r);

        public int Update(int id, CreateCollectAddressRequest r) =>
            Execute($"UPDATE CollectAddress SET {Columns} WHERE Id = @Id", WithId(r, id));

        /// <summary>Deletes the given addresses that no machine uses; returns how many went.</summary>
        public int DeleteUnused(IEnumerable<int> ids) => Execute(
            "DELETE FROM CollectAddress WHERE Id IN @ids AND Id NOT IN (SELECT CollectAddressId FROM Machine WHERE CollectAddressId IS NOT NULL)", new { ids });

        public int Toggle(int id) => ToggleEnabled("CollectAddress", id);
    }
}
