/*
 * Moves training meetings between two data providers, a local database and a remote service, both
 * used through the same interface. Download pulls open meetings, saves their photo, PDFs and
 * signatures as local files, and stores the meetings and attendees locally. Upload sends one
 * stored meeting, then its photo, attendance and signatures. Almost every provider or file call
 * goes through a Try wrapper that turns an exception into false, an empty value or null, so one
 * failure does not stop the run. Progress messages are raised as events along the way.
 */
using SafetyTraining.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SafetyTraining.Services
{
    public class SynchronizingService
    {
        /// <summary>
        /// The local store, which receives downloads and is read for uploads.
        /// </summary>
        private readonly IDataProvider _Database;
        /// <summary>
        /// The remote side, which supplies meetings and attendance and receives uploads.
        /// </summary>
        private readonly IDataProvider _Service;
        private readonly IFileManager _FileManager;

        /// <summary>
        /// Raised synchronously on the thread running the sync, once for each step message.
        /// </summary>
        public event EventHandler<SynchronizingProgressEventArgs> Progress;

        public SynchronizingService(IDataProvider database, IDataProvider service, IFileManager fileManager)
        {
            _Database = database;
            _Service = service;
            _FileManager = fileManager;
        }

        /// <summary>
        /// Clears files first, then attendee rows, then meetings. Nothing here is wrapped, so any
        /// failure throws to the caller.
        /// </summary>
        public async Task ClearAllLocalData()
        {
            OnProgress("Clearing Local Data...");

            _FileManager.DeleteAll();
            await _Database.DeleteAllEventUsers();
            await _Database.DeleteAllEvents();
        }

        public async Task DownloadScheduledMeetings()
        {
            // A failed fetch yields an empty list, so nothing is saved and no completion message
            // is raised.
            var meetings = await TryToGetMeetingsFromService();
            if (meetings == null || !meetings.Any())
            {
                return;
            }

            // Only meetings whose status is "O" are downloaded; all others are skipped.
            var meetingsToDownload = meetings.Where(x => x.Status == "O").ToList();
            foreach (var meeting in meetingsToDownload)
            {
                OnProgress($"Downloading files for {meeting.Title}");
                // Remote URLs are replaced with local saved paths. A blank URL or a failed
                // download leaves an empty string.
                meeting.PictureFile = await DownloadPhoto(meeting.PictureFile);
                meeting.FileName = await DownloadPdf(meeting.FileName);
                meeting.SpanishFileName = await DownloadPdf(meeting.SpanishFileName);
                // Zero marks the meeting as unmodified, the same value UploadMeeting sets after a
                // successful send.
                meeting.Modified = 0;
                // A failed meeting save is only reported, and its attendees are still fetched and
                // saved.
                var saveMeetingSuccess = await TryToSaveMeetingInDatabase(meeting);
                if (!saveMeetingSuccess)
                {
                    OnProgress($"Failed to save meeting {meeting.Title}.");
                }

                OnProgress("Downloading attendees...");
                var attendees = await TryToGetAttendanceFromService(meeting);
                foreach (var attendance in attendees)
                {
                    attendance.SignatureFile = await DownloadSignature(attendance.SignatureFile);
                }
                var saveAttendanceSuccess = await TryToSaveAttendanceInDatabase(meeting, attendees);
                if (!saveAttendanceSuccess)
                {
                    OnProgress($"Failed to save attendees for {meeting.Title}.");
                }
            }

            OnProgress("Download Complete.");
        }

        /// <summary>
        /// The three download helpers differ only in the FileType they pass on.
        /// </summary>
        private async Task<string> DownloadPhoto(string photoUrl)
        {
            if (string.IsNullOrWhiteSpace(photoUrl))
            {
                return string.Empty;
            }

            return await TryToSaveFileInFileManager(photoUrl, FileType.Photo);
        }

        private async Task<string> DownloadPdf(string pdfUrl)
        {
            if (string.IsNullOrWhiteSpace(pdfUrl))
            {
                return string.Empty;
            }

            return await TryToSaveFileInFileManager(pdfUrl, FileType.Pdf);
        }

        private async Task<string> DownloadSignature(string signatureUrl)
        {
            if (string.IsNullOrWhiteSpace(signatureUrl))
            {
                return string.Empty;
            }

            return await TryToSaveFileInFileManager(signatureUrl, FileType.Signature);
        }

        /// <summary>
        /// Uploads the meeting, then its photo, attendance and signatures; each step swallows its
        /// own failure and the rest still run. Returns whether the meeting and its attendance
        /// reached the service.
        /// </summary>
        public async Task<bool> UploadMeeting(int trainingEventId)
        {
            // Null means the meeting is not stored locally or reading it failed, and in that case
            // nothing is sent.
            var meeting = await TryToGetMeetingFromDatabase(trainingEventId);
            if (meeting == null)
            {
                return false;
            }

            OnProgress($"Uploading meeting '{meeting.Title}'...");
            var saveMeetingSuccess = await TryToSaveMeetingInService(meeting);

            // The photo is sent only when the path is set and the file exists, and its result does
            // not affect the return value.
            if (! string.IsNullOrWhiteSpace(meeting.PictureFile))
            {
                var picturePath = _FileManager.ConvertToFullPath(meeting.PictureFile);
                if (File.Exists(picturePath))
                {
                    OnProgress($"Uploading photo...");
                    await TryToSavePhotoInService(trainingEventId, picturePath);
                }
            }

            var allUsers = await TryToGetAttendanceFromDatabase(trainingEventId);
                       
            OnProgress($"Uploading attendance records...");
            // If the local read failed, a null list is passed to the service as it is.
            var saveAttendanceSuccess = await TryToSaveAttendanceInService(trainingEventId, allUsers);

            // If reading attendance failed, allUsers is null and there are no signatures to send.
            var usersWithSignature = (allUsers ?? new List<EventUser>()).Where(x => !string.IsNullOrWhiteSpace(x.SignatureFile));
            // Signatures are sent one at a time after the attendance. A missing file or a failed
            // send is skipped without changing the result.
            foreach (var user in usersWithSignature)
            {
                var signatureFile = _FileManager.ConvertToFullPath(user.SignatureFile);
                if (File.Exists(signatureFile))
                {
                    OnProgress($"Uploading signature for user {user.TrainingUserId}...");
                    await TryToSaveSignatureInService(trainingEventId, user, signatureFile);
                }
            }
            OnProgress($"Finishing upload...");

            // Only a meeting the service took is marked unmodified; otherwise the next sync sends
            // it again.
            if (saveMeetingSuccess && saveAttendanceSuccess)
            {
                meeting.Modified = 0;
                await TryToSaveMeetingInDatabase(meeting);
            }
            return saveMeetingSuccess && saveAttendanceSuccess;
        }

        private async Task<bool> TryToSaveAttendanceInDatabase(TrainingEvent meeting, List<EventUser> attendees)
        {
            try
            {
                return await _Database.Save(meeting.TrainingEventId, attendees);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A failure gives an empty list, so the signature loop and the local save see no
        /// attendees.
        /// </summary>
        private async Task<List<EventUser>> TryToGetAttendanceFromService(TrainingEvent meeting)
        {
            try
            {
                return await _Service.GetAttendance(meeting.TrainingEventId);
            }
            catch
            {
                return new List<EventUser>();
            }
        }

        private async Task<List<TrainingEvent>> TryToGetMeetingsFromService()
        {
            try
            {
                return await _Service.GetTrainingEvents(true);
            }
            catch
            {
                return new List<TrainingEvent>();
            }
        }

        private void OnProgress(string message)
        {
            Progress?.Invoke(this, new SynchronizingProgressEventArgs(message));
        }

        /// <summary>
        /// Any exception while saving gives an empty path, so the caller stores no file reference.
        /// </summary>
        private async Task<string> TryToSaveFileInFileManager(string url, FileType fileType)
        {
            try
            {
                return await _FileManager.ConvertToSavedPath(url, fileType);
            }
            catch
            {
                return string.Empty;
            }
        }

        private async Task<bool> TryToSaveMeetingInDatabase(TrainingEvent meeting)
        {
            try
            {
                return await _Database.SaveEvent(meeting, new List<string>());
            }
            catch
            {
                return false;
            }
        }

        private async Task<bool> TryToSaveSignatureInService(int trainingEventId, EventUser user, string localFilePath)
        {
            try
            {
                return await _Service.SaveSignature(trainingEventId, user.TrainingUserId, File.ReadAllBytes(localFilePath));
            }
            catch
            {
                return false;
            }
        }

        private async Task<bool> TryToSaveAttendanceInService(int trainingEventId, List<EventUser> allUsers)
        {
            try
            {
                return await _Service.Save(trainingEventId, allUsers);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list on failure, which UploadMeeting then passes on as
        /// the attendance.
        /// </summary>
        private async Task<List<EventUser>> TryToGetAttendanceFromDatabase(int trainingEventId)
        {
            try
            {
                return await _Database.GetAttendance(trainingEventId);
            }
            catch
            {
                return null;
            }
        }

        private async Task<bool> TryToSavePhotoInService(int trainingEventId, string localFilePath)
        {
            try
            {
                return await _Service.SavePhoto(trainingEventId, File.ReadAllBytes(localFilePath));
            }
            catch
            {
                return false;
            }
        }

        private async Task<bool> TryToSaveMeetingInService(TrainingEvent meeting)
        {
            try
            {
                return await _Service.SaveEvent(meeting, new List<string>());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads every local meeting, with full paths, and picks the one with this id. Returns null
        /// when it is absent or the read fails.
        /// </summary>
        private async Task<TrainingEvent> TryToGetMeetingFromDatabase(int trainingEventId)
        {
            try
            {
                return (await _Database.GetTrainingEvents(true)).FirstOrDefault(x => x.TrainingEventId == trainingEventId);
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Carries one progress text to the Progress handlers.
    /// </summary>
    public class SynchronizingProgressEventArgs : EventArgs
    {
        public string Message { get; }

        public SynchronizingProgressEventArgs(string message)
        {
            Message = message;
        }
    }
}
