/*
 * Request and row shapes for settings: key and value configuration entries with a value type,
 * updating one value, changing the login password, and creating or updating workshops.
 */
namespace CncModels.Dto.Settings
{
    public class SysConfigListItem
    {
        public int Id { get; set; }
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
        public string ValueType { get; set; }
        public string Description { get; set; }
    }

    public class UpdateSysConfigRequest
    {
        public string ConfigValue { get; set; }
    }

    public class ChangePasswordRequest
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class CreateWorkshopRequest
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class UpdateWorkshopRequest : CreateWorkshopRequest
    {
    }
}
