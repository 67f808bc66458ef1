/*
 * Local store of flyout menu rows: clear all of them, read all of them, or save one MenuItem.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SafetyTraining.Models;

namespace SafetyTraining.Services
{
    public interface IMenuItemDatabase
    {
        Task DeleteAllMenuItems();
        Task<List<MenuItem>> GetAllMenuItems();
        Task<int> Save(MenuItem menuItem);
    }
}
