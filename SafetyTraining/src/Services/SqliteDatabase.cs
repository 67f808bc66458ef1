/*
 * Local SQLite data provider. The first instance opens a connection that all instances share,
 * migrates an older database file by version, and then makes any missing tables; later instances
 * reuse that connection. Menu items, training events and attendance are read and written through
 * that connection. Photo and signature bytes are kept in files whose paths the file manager
 * converts. Several provider methods return empty lists or false without touching storage.
 */
using SafetyTraining.Services.Migrations;
using SQLite;
using SafetyTraining.Services;
using SafetyTraining.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;

namespace SafetyTraining.Services
{
    /// <summary>
    /// Used by App and Pages to request/store data from SQLite database.
    /// </summary>
    public class SqliteDatabase : IDataProvider, IMenuItemDatabase
    {
        /// <summary>
        /// The field is static, so one connection serves every instance, and the filePath given to
        /// later constructors is not used.
        /// </summary>
        private static SQLiteAsyncConnection _Connection;
        private readonly SqliteDatabaseCreator _Creator;
        private readonly FileManager _FileManager;

        public bool SupportsOfflineUse => true;

        public SqliteDatabase(string filePath)
        {
            // create database connection if needed.
            _Creator = new SqliteDatabaseCreator(_Connection);
            _FileManager = new FileManager();
            // Only the first construction opens the file, migrates and creates tables, and the
            // constructor blocks until both steps finish.
            if (_Connection == null)
            {
                // FullMutex serializes use of the connection across threads, and the last argument
                // stores DateTime values as ticks.
                _Connection = new SQLiteAsyncConnection(filePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);

                // The creator works on the new connection; it makes the needed tables below.
                _Creator = new SqliteDatabaseCreator(_Connection);

                // Migrate db structure if needed.
                var migrateTask = Task.Run(() => Migrate());
                // Migrate runs on the thread pool, so its awaits need not return to the calling
                // thread, which Wait keeps blocked.
                migrateTask.Wait();

                // Create missing tables with first install and after migrating.
                var createTask = Task.Run(() => CreateTablesIfNeeded());
                // The order matters here. GetDatabaseVersion treats a file that has a menu table
                // but no version row as 1.5. Creating tables first would make a fresh install look
                // old and run the 1.5 migrator.
                createTask.Wait();
            }
        }

        /// <summary>
        /// Example: app version "V 2.0" becomes 2.0. A version row holding "1.5" is older, so every
        /// migrator with AppliesToVersion 1.5 or higher runs, lowest first, and then the row is set
        /// to "2.0".
        /// </summary>
        private async Task Migrate()
        {
            var thisAppVersion = Variables.AppVersion.Replace("V ", "");
            var thisVersion = new Version(thisAppVersion);

            var databaseVersion = await MigratorBase.GetDatabaseVersion(_Connection);

            if (databaseVersion.ParsedVersion >= thisVersion)
            {
                return;
            }

            var foundMigrators = FindAllMigrators();

            var applicableMigrators =
                foundMigrators
                    .Where(x => x.AppliesToVersion >= databaseVersion.ParsedVersion)
                    .OrderBy(x => x.AppliesToVersion);

            foreach (var migrator in applicableMigrators)
            {
                // A failed migrator stops the loop and leaves the stored version unchanged. The
                // next start then runs from that same version again, including migrators that had
                // already succeeded.
                if (!await migrator.Migrate())
                {
                    return;
                }
            }

            databaseVersion.CurrentVersion = thisAppVersion;
            await _Connection.UpdateAsync(databaseVersion);
        }

        /// <summary>
        /// Finds every public, concrete MigratorBase subtype in this assembly and builds each one
        /// with the shared connection. Each needs a public constructor that takes that connection;
        /// otherwise Activator throws and the constructor's Wait throws.
        /// </summary>
        private List<MigratorBase> FindAllMigrators()
        {
            var migratorType = typeof(MigratorBase);

            var migrators =
                migratorType
                    .Assembly
                    .ExportedTypes
                    .Where(x => migratorType.IsAssignableFrom(x)
                                && !x.IsInterface
                                && !x.IsAbstract)
                    .Select(x => Activator.CreateInstance(x, _Connection))
                    .Cast<MigratorBase>()
                    .ToList();

            return migrators;
        }

        /// <summary>
        /// SQLite-net's CreateTableAsync makes missing tables and adds missing columns to existing
        /// ones, leaving existing rows in place.
        /// </summary>
        private async Task CreateTablesIfNeeded()
        {
            await _Creator.Create();
        }

        /// <summary>
        /// Drops and rebuilds the table, so every menu item is removed.
        /// </summary>
        public async Task DeleteAllMenuItems()
        {
            await _Creator.RecreateMenuItemTable();
        }

        public Task<List<MenuItem>> GetAllMenuItems()
        {
            return _Connection.Table<MenuItem>().ToListAsync();
        }

        public Task<int> Save(MenuItem menuItem)
        {
            return _Connection.InsertAsync(menuItem);
        }

        /// <summary>
        /// The stored path is converted to a full path first, and a missing file gives null. The
        /// file is read synchronously inside the async method.
        /// </summary>
        public async Task<byte[]> GetPhotoBytes(string filePath)
        {
            filePath = _FileManager.ConvertToFullPath(filePath);
            if (!File.Exists(filePath))
            {
                return null;
            }
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Sorts meetings newest first by parsing MeetingDate as MM-dd-yyyy with the invariant
        /// culture, so any other format throws and the whole call fails. The file, Spanish file and
        /// picture paths come back as full paths.
        /// </summary>
        public async Task<List<TrainingEvent>> GetTrainingEvents(bool includeUnsent)
        {
            var data = (await _Connection.Table<TrainingEvent>().ToListAsync())
                .OrderByDescending(x => DateTime.ParseExact(x.MeetingDate, "MM-dd-yyyy", CultureInfo.InvariantCulture)).ToList();
            data.ForEach(x =>
            {
                x.FileName = _FileManager.ConvertToFullPath(x.FileName);
                x.SpanishFileName = _FileManager.ConvertToFullPath(x.SpanishFileName);
                x.PictureFile = _FileManager.ConvertToFullPath(x.PictureFile);
            });
            return data;
        }

        /// <summary>
        /// These lookups return empty lists and never query the connection.
        /// </summary>
        public Task<List<Industry>> GetIndustries()
        {
            return Task.FromResult(new List<Industry>());
        }

        public Task<List<Category>> GetCategories(int industryId)
        {
            return Task.FromResult(new List<Category>());
        }

        public Task<List<ToolBoxTalk>> GetToolBoxTalks(int industryId, int categoryId, string searchTerms)
        {
            return Task.FromResult(new List<ToolBoxTalk>());
        }

        public Task<List<UserGroup>> GetUserGroups(int trainingEventId)
        {
            return Task.FromResult(new List<UserGroup>());
        }

        public Task<bool> CreateMeeting(string title, string description, int toolBoxTalkId, DateTime meetingDate,
                                        string location, string project, string notes,
                                        List<string> selectedEmployeeGroups)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns every attendee row of the event, whether selected or not.
        /// </summary>
        public Task<List<EventUser>> GetAttendance(int trainingEventId)
        {
            return _Connection.Table<EventUser>().Where(x => x.TrainingEventId == trainingEventId).ToListAsync();
        }

        /// <summary>
        /// Each entry gets the event id written into it. Example: if a list names user 7 twice, the
        /// first entry inserts a row and the second only updates Selected. The method always
        /// returns true; a null list or a failed query throws instead.
        /// </summary>
        public async Task<bool> Save(int trainingEventId, List<EventUser> attendance)
        {
            foreach (var user in attendance)
            {
                user.TrainingEventId = trainingEventId;
                // An attendee already stored keeps its row, names and signature; only the flag changes.
                var stored = await _Connection.Table<EventUser>().FirstOrDefaultAsync(x => x.TrainingEventId == trainingEventId && x.TrainingUserId == user.TrainingUserId);
                if (stored == null)
                {
                    await _Connection.InsertAsync(user);
                    continue;
                }
                stored.Selected = user.Selected;
                await _Connection.UpdateAsync(stored);
            }
            return true;
        }

        /// <summary>
        /// Only attendees whose Selected value is exactly 1 count as signers.
        /// </summary>
        public Task<List<EventUser>> GetSignatures(int trainingEventId)
        {
            return _Connection.Table<EventUser>().Where(x => x.TrainingEventId == trainingEventId && x.Selected == 1).ToListAsync();
        }

        /// <summary>
        /// The attendee row must already be stored. The file manager writes the bytes to a file,
        /// and the row keeps the returned path. Returns true only when exactly one row was written.
        /// </summary>
        public async Task<bool> SaveSignature(int trainingEventId, int userId, byte[] signature)
        {
            var user = await _Connection.Table<EventUser>().FirstOrDefaultAsync(x => x.TrainingEventId == trainingEventId && x.TrainingUserId == userId);
            if (user == null)
            {
                return false;
            }
            user.SignatureFile = _FileManager.ConvertToSavedPath(signature, FileType.Signature);
            return await _Connection.InsertOrReplaceAsync(user) == 1;
        }

        /// <summary>
        /// Deletes the file before clearing the path, then writes the row back. Returns false when
        /// no such attendee row exists.
        /// </summary>
        public async Task<bool> DeleteSignature(int trainingEventId, int userId)
        {
            var user = await _Connection.Table<EventUser>().FirstOrDefaultAsync(x => x.TrainingEventId == trainingEventId && x.TrainingUserId == userId);
            if (user == null)
            {
                return false;
            }
            _FileManager.Delete(user.SignatureFile);
            user.SignatureFile = string.Empty;
            return await _Connection.InsertOrReplaceAsync(user) == 1;
        }

        /// <summary>
        /// Follows the same pattern as SaveSignature, applied to the event's picture.
        /// </summary>
        public async Task<bool> SavePhoto(int trainingEventId, byte[] photo)
        {
            var trainingEvent = await _Connection.Table<TrainingEvent>().FirstOrDefaultAsync(x => x.TrainingEventId == trainingEventId);
            if (trainingEvent == null)
            {
                return false;
            }
            trainingEvent.PictureFile = _FileManager.ConvertToSavedPath(photo, FileType.Photo);
            return await _Connection.InsertOrReplaceAsync(trainingEvent) == 1;
        }

        public Task<bool> DeleteEvent(int trainingEventId)
        {
            return Task.FromResult(false);
        }

        public async Task<bool> SaveEvent(TrainingEvent trainingEvent, List<string> employeeGroups)
        {
            // Keeps the stored photo, as saving the details online never touches it.
            var stored = await _Connection.FindAsync<TrainingEvent>(trainingEvent.TrainingEventId);
            // Example: a stored row with picture a.jpg keeps a.jpg whatever the incoming event
            // holds. With no stored row, or a stored null picture, the incoming value is kept.
            trainingEvent.PictureFile = stored?.PictureFile ?? trainingEvent.PictureFile;
            return await _Connection.InsertOrReplaceAsync(trainingEvent) == 1;
        }

        /// <summary>
        /// Both Delete methods drop and rebuild one table, so all its rows go, and they report
        /// true. A failure throws instead.
        /// </summary>
        public async Task<bool> DeleteAllEvents()
        {
            await _Creator.RecreateTrainingEventsTable();
            return true;
        }

        public async Task<bool> DeleteAllEventUsers()
        {
            await _Creator.RecreateEventUsersTable();
            return true;
        }
    }
}
