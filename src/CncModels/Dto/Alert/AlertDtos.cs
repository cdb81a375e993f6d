/*
 * Request and response shapes for alerts. AlertQuery carries optional filters, and
 * AlertRepository.GetList skips any filter that is null. AlertListItem is one alert joined with
 * its machine's name and device code. BatchResolveRequest lists the alert ids to resolve.
 */
using System;
using System.Collections.Generic;

namespace CncModels.Dto.Alert
{
    public class AlertQuery : PageQuery
    {
        public int? MachineId { get; set; }
        public string Level { get; set; }
        public int? IsResolved { get; set; }
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// This bound covers the whole day: GetList keeps alerts with AlertTime below EndDate plus
        /// one day, so alerts late on the EndDate day still match.
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Matched as a substring of either Message or AlarmCode.
        /// </summary>
        public string Keyword { get; set; }
    }

    public class AlertListItem
    {
        public long Id { get; set; }
        public int MachineId { get; set; }
        public string MachineName { get; set; }
        public string DeviceCode { get; set; }
        public string AlarmCode { get; set; }
        public string Message { get; set; }
        public string Level { get; set; }
        public int IsResolved { get; set; }
        public DateTime AlertTime { get; set; }
        public DateTime? ResolvedTime { get; set; }
    }

    public class AlertStatisticsResponse
    {
        public int Total { get; set; }
        public int Unresolved { get; set; }
        public int Resolved { get; set; }
        public int Today { get; set; }
    }

    public class BatchResolveRequest
    {
        public List<long> Ids { get; set; }
    }
}
