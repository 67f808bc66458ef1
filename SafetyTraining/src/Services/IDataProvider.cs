/*
 * Contract behind the meeting screens, so view models make the same calls whichever source is
 * active; IDataProviderObservable hands out the current provider and announces replacements. Every
 * member is asynchronous except SupportsOfflineUse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SafetyTraining.Models;

namespace SafetyTraining.Services
{
    /// <summary>
    /// The meeting data the view models read and write: RestService online, SqliteDatabase offline.
    /// </summary>
    public interface IDataProvider
    {
        bool SupportsOfflineUse { get; }
        Task<byte[]> GetPhotoBytes(string filePath);
        /// <summary>
        /// Meetings are addressed by TrainingEventId, the key of the trainingEvents table.
        /// </summary>
        Task<List<TrainingEvent>> GetTrainingEvents(bool includeUnsent);
        Task<List<Industry>> GetIndustries();
        Task<List<Category>> GetCategories(int industryId);
        Task<List<ToolBoxTalk>> GetToolBoxTalks(int industryId, int categoryId, string searchTerms);
        Task<List<UserGroup>> GetUserGroups(int trainingEventId);
        Task<bool> CreateMeeting(string title, string description, int toolBoxTalkId, DateTime meetingDate,
                                 string location, string project, string notes, List<string> selectedEmployeeGroups);
        /// <summary>
        /// Attendance and signatures are both returned as EventUser lists for one meeting.
        /// </summary>
        Task<List<EventUser>> GetAttendance(int trainingEventId);
        Task<bool> Save(int trainingEventId, List<EventUser> attendance);
        Task<List<EventUser>> GetSignatures(int trainingEventId);
        /// <summary>
        /// Signatures and photos arrive as raw bytes; where they end up is left to the provider.
        /// </summary>
        Task<bool> SaveSignature(int trainingEventId, int userId, byte[] signature);
        Task<bool> DeleteSignature(int trainingEventId, int userId);
        Task<bool> SavePhoto(int trainingEventId, byte[] photo);
        Task<bool> DeleteEvent(int trainingEventId);
        Task<bool> SaveEvent(TrainingEvent trainingEvent, List<string> employeeGroups);
        /// <summary>
        /// These two clear all meeting data and all attendee data at once, taking no id.
        /// </summary>
        Task<bool> DeleteAllEvents();
        Task<bool> DeleteAllEventUsers();
    }
}
