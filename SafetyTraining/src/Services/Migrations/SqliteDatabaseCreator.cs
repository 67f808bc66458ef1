/*
 * Creates or recreates the local SQLite tables for menu items, attendees and training events,
 * using a connection handed in by the caller. Create makes all three tables in turn. Each Recreate
 * method drops one table with all its rows and then builds it again from its model type.
 */
using SafetyTraining.Models;
using SafetyTraining.Services.Migrations;
using SQLite;
using System.Threading.Tasks;

namespace SafetyTraining.Services.Migrations
{
    public class SqliteDatabaseCreator
    {
        private readonly SQLiteAsyncConnection _Connection;

        public SqliteDatabaseCreator(SQLiteAsyncConnection connection)
        {
            _Connection = connection;
        }

        public async Task Create()
        {
            // The calls are awaited one after another, so the tables are made in this order on the
            // shared connection.
            await CreateMenuItemTable();
            await CreateEventUsersTable(); 
            await CreateTrainingEventsTable();
        }

        public Task CreateMenuItemTable()
        {
            return _Connection.CreateTableAsync<MenuItem>();
        }

        /// <summary>
        /// Dropping first means the table comes back empty and with the model's current columns.
        /// </summary>
        public async Task RecreateMenuItemTable()
        {
            await _Connection.DropTableAsync<MenuItem>();
            await CreateMenuItemTable();
        }

        public Task CreateEventUsersTable()
        {
            return _Connection.CreateTableAsync<EventUser>();
        }

        public async Task RecreateEventUsersTable()
        {
            await _Connection.DropTableAsync<EventUser>();
            await CreateEventUsersTable();
        }

        public Task CreateTrainingEventsTable()
        {
            return _Connection.CreateTableAsync<TrainingEvent>();
        }

        public async Task RecreateTrainingEventsTable()
        {
            await _Connection.DropTableAsync<TrainingEvent>();
            await CreateTrainingEventsTable();
        }
    }
}
