/*
 * Plain row classes that Dapper fills by column name from two MySQL databases. The business tables
 * cover configuration, workshops, brands and their field mappings, machines, workers, daily and
 * segment production, adjustments and screen settings. The collector's log tables cover raw
 * collections, heartbeats and latest tag values. A nullable id marks an optional link, such as a
 * machine without a workshop.
 */
using System;

namespace CncModels.Entity
{
    // Rows of the business database (cnc_business). Flags are 1/0 integers, as in the tables.

    public class SysConfig
    {
        public int Id { get; set; }
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
        public string ValueType { get; set; }
        public string Description { get; set; }
    }

    public class Workshop
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int IsEnabled { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class Brand
    {
        public int Id { get; set; }
        public string BrandName { get; set; }
        public string Protocol { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// DbHelper.ToggleEnabled writes 1 - IsEnabled, so 1 becomes 0 and 0 becomes 1.
        /// </summary>
        public int IsEnabled { get; set; }
    }

    public class BrandFieldMapping
    {
        public int Id { get; set; }
        public int BrandId { get; set; }
        /// <summary>
        /// StandardField is one of the analysis-row fields, and SourceField is paired with it.
        /// BrandFieldMappingRepository.Replace rewrites a brand's whole set of mappings at once.
        /// </summary>
        public string StandardField { get; set; }
        public string SourceField { get; set; }
    }

    public class Machine
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// DashboardRepository's machine rank shows DeviceCode when Name is null.
        /// </summary>
        public string DeviceCode { get; set; }
        public string Model { get; set; }
        public int? CollectAddressId { get; set; }
        public int? BrandId { get; set; }
        public int? WorkshopId { get; set; }
        public int IsEnabled { get; set; }
    }

    public class Worker
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Phone { get; set; }
        public int? WorkshopId { get; set; }
        public int IsEnabled { get; set; }
    }

    public class ProductionAdjustment
    {
        public int Id { get; set; }
        /// <summary>
        /// TargetTable and TargetId locate the adjusted row. OldValue and NewValue record the
        /// quantity before and after the change.
        /// </summary>
        public string TargetTable { get; set; }
        public int TargetId { get; set; }
        public int OldValue { get; set; }
        public int NewValue { get; set; }
        public string Reason { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// Dashboard queries sum Quantity over ProductionDate ranges, grouped by workshop, machine or
    /// worker; enabled ones with no rows count as 0.
    /// </summary>
    public class DailyProduction
    {
        public int Id { get; set; }
        public DateTime ProductionDate { get; set; }
        public int MachineId { get; set; }
        public int? WorkshopId { get; set; }
        public int? WorkerId { get; set; }
        public int Quantity { get; set; }
    }

    public class ProductionSegment
    {
        public int Id { get; set; }
        public DateTime ProductionDate { get; set; }
        public int MachineId { get; set; }
        public int? WorkshopId { get; set; }
        public int? WorkerId { get; set; }
        /// <summary>
        /// Program ranks group segments by this name. Unlike daily rows, segments carry a start and
        /// an end time.
        /// </summary>
        public string ProgramName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Quantity { get; set; }
    }

    public class ScreenConfig
    {
        public int Id { get; set; }
        public string ScreenKey { get; set; }
        public string ScreenName { get; set; }
        public string ConfigJson { get; set; }
        public int IsEnabled { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    public class ScreenFilter
    {
        public int Id { get; set; }
        public string ScreenKey { get; set; }
        public string FilterType { get; set; }
        public string FilterValue { get; set; }
        public int SortOrder { get; set; }
    }

    // Rows of the log database (cnc_log), written by the collector.

    public class CollectRaw
    {
        public long Id { get; set; }
        public int CollectAddressId { get; set; }
        public DateTime CollectTime { get; set; }
        public string RawJson { get; set; }
        public int IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class CollectorHeartbeat
    {
        public long Id { get; set; }
        public DateTime HeartbeatTime { get; set; }
        public string Status { get; set; }
        public string HostName { get; set; }
        public string Message { get; set; }
    }

    public class MachineLatestTag
    {
        public string DeviceCode { get; set; }
        public string TagName { get; set; }
        /// <summary>
        /// A string whatever the tag holds.
        /// </summary>
        public string TagValue { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
