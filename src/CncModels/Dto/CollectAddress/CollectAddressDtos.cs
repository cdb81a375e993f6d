/*
 * Shapes for collect addresses: a paged query whose null filters are skipped, list and detail rows
 * joined with brand and workshop names plus a count of machines using the address, create and
 * update requests, and a view of one raw JSON record. The six request fields bind one to one to
 * the shared SET clause in CollectAddressRepository.
 */
using System;

namespace CncModels.Dto.CollectAddress
{
    public class CollectAddressQuery : PageQuery
    {
        /// <summary>
        /// Matched as a substring of Name or Url.
        /// </summary>
        public string Keyword { get; set; }
        public int? WorkshopId { get; set; }
        public int? BrandId { get; set; }
        public int? IsEnabled { get; set; }
    }

    public class CollectAddressListItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public int? BrandId { get; set; }
        public string BrandName { get; set; }
        public int? WorkshopId { get; set; }
        public string WorkshopName { get; set; }
        public int CollectInterval { get; set; }
        public int IsEnabled { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Counted by a subquery over Machine.CollectAddressId. DeleteUnused skips any address for
        /// which this count would be above 0.
        /// </summary>
        public int MachineCount { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// Has the same columns as the list row, because GetById reads it with the list's own SELECT
    /// and joins.
    /// </summary>
    public class CollectAddressDetailResponse : CollectAddressListItem
    {
    }

    public class CreateCollectAddressRequest
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public int? BrandId { get; set; }
        public int? WorkshopId { get; set; }
        /// <summary>
        /// Nullable, and bound as given to the CollectInterval column by the shared SET clause, so
        /// an unset value is written as NULL.
        /// </summary>
        public int? CollectInterval { get; set; }
        public string Description { get; set; }
    }

    public class UpdateCollectAddressRequest : CreateCollectAddressRequest
    {
    }

    public class CollectAddressRawJsonResponse
    {
        public long RecordId { get; set; }
        public int CollectAddressId { get; set; }
        public DateTime CollectTime { get; set; }
        public string RawJson { get; set; }
    }
}
