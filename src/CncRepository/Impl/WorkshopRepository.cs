/*
 * Workshop records: keyword search by name, single lookup, create, update, delete and enable
 * toggle.
 */
using System.Collections.Generic;
using CncModels.Db;
using CncModels.Entity;

namespace CncRepository.Impl
{
    public class WorkshopRepository : DbHelper
    {
        public WorkshopRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// A null keyword returns every workshop. Otherwise it returns names containing the
        /// keyword, in Id order.
        /// </summary>
        public List<Workshop> GetList(string keyword) =>
            Query<Workshop>("SELECT * FROM Workshop WHERE (@keyword IS NULL OR Name LIKE CONCAT('%', @keyword, '%')) ORDER BY Id", new { keyword });

        public Workshop GetById(int id) => First<Workshop>("SELECT * FROM Workshop WHERE Id = @id", new { id });

        public int Create(Workshop w) =>
            Insert("INSERT INTO Workshop (Name, Description) VALUES (@Name, @Description)", w);

        /// <summary>
        /// Only Name and Description change here; the enabled flag is left to Toggle.
        /// </summary>
        public int Update(Workshop w) =>
            Execute("UPDATE Workshop SET Name = @Name, Description = @Description WHERE Id = @Id", w);

        public int Delete(int id) => DeleteByIds("Workshop", new[] { id });

        public int Toggle(int id) => ToggleEnabled("Workshop", id);
    }
}
