using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SafetyTraining.Services.Migrations
{
    /// <summary>
    /// Base type for Database Migrations that Service Layer implements to create the local data file
    /// </summary>
    public abstract class MigratorBase : IMigrator
    {
        private readonly SQLiteAsyncConnection _Connection;

        /// <summary>
        /// Version Number that the Migrator Applies To
        /// </summary>
        /// <remarks>The SQLite Database's Version Number will be used to determine which Migrators will apply</remarks>
        public abstract Version AppliesToVersion { get; }

        /// <summary>
        /// Returns the full list of scripts to run the migration.
        /// </summary>
        protected abstract List<string> GetMigrationScripts();

        /// <summary>
        /// Instantiates class
        /// </summary>
        /// <param name="connection">Connection to the Database</param>
        public MigratorBase(SQLiteAsyncConnection connection)
        {
            _Connection = connection;
        }

        /// <summary>
        /// Performs the migration
        /// </summary>
        public async Task<bool> Migrate()
        {
            var scripts = GetMigrationScripts();
            try
            {
                // All scripts run in a single transaction, so a failing script rolls back the ones
                // before it and the method returns false.
                await _Connection.RunInTransactionAsync((conn) =>
                {
                    foreach (var script in scripts)
                    {
                        conn.Execute(script);
                    }
                });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static async Task<DbVersion> GetDatabaseVersion(SQLiteAsyncConnection connection)
        {
            // Creates the version table when it is missing so the query below always has a table
            // to read.
            await connection.CreateTableAsync<DbVersion>();
            var version = await connection.Table<DbVersion>().FirstOrDefaultAsync();
            if (version == null)
            {
                version = await FindVersionByCheckingTableStructure(connection);
            }
            return version;
        }

        /// <summary>
        /// Attempts to find the version of the data file by examining the DB structure
        /// </summary>
        private static async Task<DbVersion> FindVersionByCheckingTableStructure(SQLiteAsyncConnection connection)
        {
            Console.WriteLine("Checking database structure to determine version number...");
            var menuItemInfo = await connection.GetTableInfoAsync("menu");
            if (menuItemInfo == null || menuItemInfo.Count == 0)
            {
                var currentVersion = new DbVersion { Id = 1, CurrentVersion = Variables.AppVersion.Replace("V ", "") };
                await connection.InsertOrReplaceAsync(currentVersion);
                return currentVersion;
            }
            else
            {
                var appceleratorVersion = new DbVersion { Id = 1, CurrentVersion = "1.5" };
                await connection.InsertOrReplaceAsync(appceleratorVersion);
                return appceleratorVersion;
            }
        }
    }

    [Table("DbVersion")]
    class DbVersion
    {
        /// <summary>
        /// Always written with Id 1, so the table holds a single row.
        /// </summary>
        [Column("Id"), PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Column("CurrentVersion")]
        public string CurrentVersion { get; set; }
        [Ignore]
        public Version ParsedVersion { get => new Version(CurrentVersion ?? "0"); }
    }
}
