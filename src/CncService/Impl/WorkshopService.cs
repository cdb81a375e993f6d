/*
 * Workshop management that requires a non-blank name and trims it. Update, Delete and
 * ToggleEnabled write straight away and let Found turn an affected-row count of zero into
 * BusinessException 40002, so no lookup comes before them.
 */
using System.Collections.Generic;
using CncModels.Dto.Settings;
using CncModels.Entity;
using CncRepository.Impl;
using CncService.Interface;

namespace CncService.Impl
{
    public class WorkshopService : IWorkshopService
    {
        private readonly WorkshopRepository _workshopRepository;

        public WorkshopService(WorkshopRepository workshopRepository)
        {
            _workshopRepository = workshopRepository;
        }

        public List<Workshop> GetList(string keyword = null) =>
            _workshopRepository.GetList(string.IsNullOrWhiteSpace(keyword) ? null : keyword.Trim());

        public int Create(CreateWorkshopRequest request)
        {
            Validate(request);
            return _workshopRepository.Create(new Workshop { Name = request.Name.Trim(), Description = request.Description });
        }

        public void Update(int id, UpdateWorkshopRequest request)
        {
            // Validation comes first, so a blank name on a missing id reports 40000 rather than
            // 40002.
            Validate(request);
            Found(_workshopRepository.Update(new Workshop { Id = id, Name = request.Name.Trim(), Description = request.Description }));
        }

        public void Delete(int id) => Found(_workshopRepository.Delete(id));

        public void ToggleEnabled(int id) => Found(_workshopRepository.Toggle(id));

        private static void Found(int affected)
        {
            if (affected == 0)
                throw new BusinessException(40002, "车间不存在");
        }

        private static void Validate(CreateWorkshopRequest request)
        {
            // A null request fails like a blank name.
            if (string.IsNullOrWhiteSpace(request?.Name))
                throw new BusinessException(40000, "车间名称不能为空");
        }
    }
}
