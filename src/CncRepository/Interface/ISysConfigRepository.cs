/*
 * Contract for reading and updating system settings, which AuthService depends on.
 */
using System.Collections.Generic;
using CncModels.Entity;

namespace CncRepository.Interface
{
    public interface ISysConfigRepository
    {
        List<SysConfig> GetAll();
        SysConfig GetByKey(string configKey);
        void UpdateValue(int id, string configValue);
    }
}
