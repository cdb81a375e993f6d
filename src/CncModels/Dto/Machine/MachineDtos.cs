/*
 * Shapes for machine administration. A paged query filters by keyword, workshop, brand, collect
 * address and enabled flag. List rows are joined with address, brand and workshop names and a
 * status, and the detail adds the machine's workers. Create and update requests are included,
 * along with the collector's latest state for one machine.
 */
using System;
using System.Collections.Generic;

namespace CncModels.Dto.Machine
{
    public class MachineQuery : PageQuery
    {
        public string Keyword { get; set; }
        public int? WorkshopId { get; set; }
        public int? BrandId { get; set; }
        public int? CollectAddressId { get; set; }
        public int? IsEnabled { get; set; }
    }

    public class MachineListItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DeviceCode { get; set; }
        public string Model { get; set; }
        public int? CollectAddressId { get; set; }
        public string CollectAddressName { get; set; }
        public int? BrandId { get; set; }
        public string BrandName { get; set; }
        public int? WorkshopId { get; set; }
        public string WorkshopName { get; set; }
        public int IsEnabled { get; set; }
        /// <summary>The collector's last state for the machine, "offline" when it left none.</summary>
        public string Status { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class MachineDetailResponse : MachineListItem
    {
        /// <summary>
        /// Entity rows rather than list items, so each worker carries only its own columns, with no
        /// workshop name.
        /// </summary>
        public List<Entity.Worker> Workers { get; set; }
    }

    public class CreateMachineRequest
    {
        public string Name { get; set; }
        public string DeviceCode { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// CollectAddressId, BrandId and WorkshopId are nullable, so a machine can exist without an
        /// address, a brand or a workshop.
        /// </summary>
        public int? CollectAddressId { get; set; }
        public int? BrandId { get; set; }
        public int? WorkshopId { get; set; }
    }

    public class UpdateMachineRequest : CreateMachineRequest
    {
    }

    public class MachineStatusResponse
    {
        public int MachineId { get; set; }
        public string DeviceCode { get; set; }
        public string Status { get; set; }
        public string ProgramName { get; set; }
        /// <summary>
        /// A string here, unlike the int? in analysis rows, so the value is passed on as text.
        /// </summary>
        public string PartCount { get; set; }
        public string AlarmCode { get; set; }
        public string AlarmMessage { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
