/*
 * Migrator for databases recorded at version 1.5. It rebuilds the menu table with an
 * auto-increment rowId key and adjusts two indexes.
 */
using System;
using System.Collections.Generic;
using SafetyTraining.Services.Migrations;
using SQLite;

namespace SafetyTraining.Services.Migrations
{
    public class AppceleratorMigrator : MigratorBase
    {
        /// <summary>
        /// Because SqliteDatabase.Migrate filters with &gt;=, any database recorded at or below 1.5
        /// runs this migrator.
        /// </summary>
        public override Version AppliesToVersion => new Version("1.5");

        public AppceleratorMigrator(SQLiteAsyncConnection connection)
            : base(connection)
        {
        }

        protected override List<string> GetMigrationScripts()
        {
            // SQLite cannot add a primary key to an existing table, so the rows are copied through
            // a renamed temporary table. All the scripts run in one transaction, so a failure
            // leaves the old table in place.
            var migrations = new List<string>
            {
                "ALTER TABLE menu RENAME TO menu_temp",
                "CREATE TABLE menu (rowId INTEGER PRIMARY KEY AUTOINCREMENT, t TEXT, a TEXT, au INTEGER, o INTEGER, oo INTEGER)",
                "INSERT INTO menu (t, a, au, o, oo) SELECT t, a, au, o, oo FROM menu_temp",
                "DROP TABLE menu_temp",
                "CREATE INDEX IF NOT EXISTS trainingEventUsersIdx2 ON trainingEventUsers(tu)",
                "DROP INDEX IF EXISTS trainingEventsIdx1",
            };

            return migrations;
        }
    }
}
