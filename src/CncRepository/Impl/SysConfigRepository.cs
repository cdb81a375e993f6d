/*
 * Key-value system settings, read in full or by ConfigKey and changed one value at a time.
 * AuthService reads the admin credentials through it.
 */
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Entity;
using CncRepository.Interface;

namespace CncRepository.Impl
{
    public class SysConfigRepository : DbHelper, ISysConfigRepository
    {
        public SysConfigRepository(string connectionString) : base(connectionString) { }

        public List<SysConfig> GetAll() => Query<SysConfig>("SELECT * FROM SysConfig ORDER BY Id");

        public SysConfig GetByKey(string configKey) =>
            First<SysConfig>("SELECT * FROM SysConfig WHERE ConfigKey = @configKey", new { configKey });

        /// <summary>
        /// Changes only the value, stamping UpdatedAt with the database time. The key itself is
        /// never rewritten here.
        /// </summary>
        public void UpdateValue(int id, string configValue) =>
            Execute("UPDATE SysConfig SET ConfigValue = @configValue, UpdatedAt = NOW() WHERE Id = @id", new { id, configValue });
    }
}
