/*
 * Manages wall-screen configs and their filter items, and builds the main screen's summary.
 * Updates and deletes use Found to treat zero affected rows as a missing record. Filters are
 * validated before create and update, and validation gives a filter the main screen key when it
 * has none.
 */
using System.Collections.Generic;
using System.Linq;
using CncModels.Dto.Screen;
using CncModels.Entity;
using CncRepository.Impl;
using CncService.Interface;

namespace CncService.Impl
{
    public class ScreenService : IScreenService
    {
        private const string MainScreen = "main_screen";
        private readonly ScreenConfigRepository _configRepository;
        private readonly ScreenFilterRepository _filterRepository;
        private readonly WorkshopRepository _workshopRepository;

        public ScreenService(ScreenConfigRepository configRepository, ScreenFilterRepository filterRepository, WorkshopRepository workshopRepository)
        {
            _configRepository = configRepository;
            _filterRepository = filterRepository;
            _workshopRepository = workshopRepository;
        }

        /// <summary>The main screen's title and state, the enabled workshops it shows and its filter count.</summary>
        public ScreenSummaryResponse GetSummary()
        {
            // With no main_screen config, the title is null and IsEnabled is 0; the workshop list
            // and filter count are still filled.
            var config = _configRepository.GetByKey(MainScreen);
            return new ScreenSummaryResponse
            {
                Title = config?.ScreenName,
                IsEnabled = config?.IsEnabled ?? 0,
                Workshops = _workshopRepository.GetList(null).Where(w => w.IsEnabled == 1).Select(w => w.Name).ToList(),
                FilterCount = _filterRepository.GetByScreenKey(MainScreen).Count
            };
        }

        public List<ScreenConfig> GetConfigs() => _configRepository.GetAll();

        public void UpdateConfig(ScreenConfig entity)
        {
            // The name is checked before the update, so an empty name on a missing config reports
            // 40000.
            if (string.IsNullOrWhiteSpace(entity.ScreenName))
                throw new BusinessException(40000, "大屏名称不能为空");
            Found(_configRepository.Update(entity), "配置不存在");
        }

        public void DeleteConfig(int id) => Found(_configRepository.Delete(id), "配置不存在");

        public List<ScreenFilter> GetFilters(string screenKey) => _filterRepository.GetByScreenKey(screenKey);

        public int CreateFilter(ScreenFilter entity) => _filterRepository.Create(Validate(entity));

        public void UpdateFilter(ScreenFilter entity) => Found(_filterRepository.Update(Validate(entity)), "筛选项不存在");

        public void DeleteFilter(int id) => Found(_filterRepository.Delete(id), "筛选项不存在");

        private static ScreenFilter Validate(ScreenFilter entity)
        {
            if (string.IsNullOrWhiteSpace(entity.FilterType) || string.IsNullOrWhiteSpace(entity.FilterValue))
                throw new BusinessException(40000, "筛选类型和值不能为空");
            // A blank ScreenKey is replaced with main_screen, so such filters count toward
            // GetSummary's FilterCount.
            entity.ScreenKey = string.IsNullOrWhiteSpace(entity.ScreenKey) ? MainScreen : entity.ScreenKey;
            return entity;
        }

        /// <summary>
        /// Repositories report affected rows, so 0 means the id did not exist; it becomes error
        /// 40002 with the given message.
        /// </summary>
        private static void Found(int affected, string message)
        {
            if (affected == 0)
                throw new BusinessException(40002, message);
        }
    }
}
