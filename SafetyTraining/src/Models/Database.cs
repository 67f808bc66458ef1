/*
 * Wraps one SQLite connection that stores menu items. The constructor blocks until the MenuItem
 * table exists, and the other methods read the rows, insert a row, or wipe the table.
 */
using SafetyTraining.Models;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafetyTraining.Models
{
    public class Database
    {
        private readonly SQLiteAsyncConnection _database;

        public Database(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath, true);
            _database.CreateTableAsync<MenuItem>().Wait();
        }

        public Task<int> DropMenuAsync()
        {
            var task = _database.DropTableAsync<MenuItem>();
            // The drop finishes before the table is recreated.
            task.Wait();
            _database.CreateTableAsync<MenuItem>().Wait();
            // The returned task is already complete, and its result is the drop call's value, not
            // the create's.
            return task;
        }

        public Task<List<MenuItem>> GetMenuAsync()
        {
            return _database.Table<MenuItem>().ToListAsync();
        }

        public Task<int> SaveMenuAsync(MenuItem menuItem)
        {
            return _database.InsertAsync(menuItem);
        }
    }
}
