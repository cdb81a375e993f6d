/*
 * Stores display-screen configurations and the ordered filters each screen applies. Filters link
 * to a config through the ScreenKey text rather than its Id. Configs are only read, updated and
 * deleted here, while filters are created, edited and removed.
 */
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Entity;

namespace CncRepository.Impl
{
    public class ScreenConfigRepository : DbHelper
    {
        public ScreenConfigRepository(string connectionString) : base(connectionString) { }

        public List<ScreenConfig> GetAll() => Query<ScreenConfig>("SELECT * FROM ScreenConfig ORDER BY Id");

        /// <summary>
        /// Lookup by ScreenKey, the same value that filter rows carry.
        /// </summary>
        public ScreenConfig GetByKey(string screenKey) =>
            First<ScreenConfig>("SELECT * FROM ScreenConfig WHERE ScreenKey = @screenKey", new { screenKey });

        /// <summary>
        /// ScreenKey is not in the SET list, so this call never changes a config's key, and filters
        /// keyed to it stay attached.
        /// </summary>
        public int Update(ScreenConfig c) => Execute(
            "UPDATE ScreenConfig SET ScreenName = @ScreenName, ConfigJson = @ConfigJson, IsEnabled = @IsEnabled, UpdatedAt = NOW() WHERE Id = @Id", c);

        public int Delete(int id) => DeleteByIds("ScreenConfig", new[] { id });
    }

    public class ScreenFilterRepository : DbHelper
    {
        public ScreenFilterRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Ordered by SortOrder, with Id settling filters that share a SortOrder.
        /// </summary>
        public List<ScreenFilter> GetByScreenKey(string screenKey) =>
            Query<ScreenFilter>("SELECT * FROM ScreenFilter WHERE ScreenKey = @screenKey ORDER BY SortOrder, Id", new { screenKey });

        public int Create(ScreenFilter f) => Insert(
            "INSERT INTO ScreenFilter (ScreenKey, FilterType, FilterValue, SortOrder) VALUES (@ScreenKey, @FilterType, @FilterValue, @SortOrder)", f);

        /// <summary>
        /// Unlike a config's key, a filter's ScreenKey can be rewritten here, which moves the
        /// filter to another screen.
        /// </summary>
        public int Update(ScreenFilter f) => Execute(
            "UPDATE ScreenFilter SET ScreenKey = @ScreenKey, FilterType = @FilterType, FilterValue = @FilterValue, SortOrder = @SortOrder WHERE Id = @Id", f);

        public int Delete(int id) => DeleteByIds("ScreenFilter", new[] { id });
    }
}
