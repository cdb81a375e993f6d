/*
 * Shapes for worker administration: a paged query by keyword and enabled flag, list rows with a
 * workshop name and a machine count, a detail that adds the worker's machines, and create and
 * update requests.
 */
using System;
using System.Collections.Generic;
using CncModels.Dto.Machine;

namespace CncModels.Dto.Worker
{
    public class WorkerQuery : PageQuery
    {
        public string Keyword { get; set; }
        public int? IsEnabled { get; set; }
    }

    public class WorkerListItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Phone { get; set; }
        public int? WorkshopId { get; set; }
        public string WorkshopName { get; set; }
        public int IsEnabled { get; set; }
        public int MachineCount { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class WorkerDetailResponse : WorkerListItem
    {
        /// <summary>
        /// Reuses MachineListItem, so each machine comes with its address, brand and workshop names
        /// and its status.
        /// </summary>
        public List<MachineListItem> Machines { get; set; }
    }

    public class CreateWorkerRequest
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Phone { get; set; }
        public int? WorkshopId { get; set; }
    }

    public class UpdateWorkerRequest : CreateWorkerRequest
    {
    }
}
