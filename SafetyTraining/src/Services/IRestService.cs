/*
 * Covers login and tokens, the menu, account and user management, report emailing and photo
 * upload. CreateServiceParameters returns a string dictionary of the kind PostWebServiceAsync
 * posts to an address; PostWebServiceAsync returns the answer as text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SafetyTraining.Models;

namespace SafetyTraining.Services
{
    /// <summary>
    /// The training web service's calls that are made outside the data provider.
    /// </summary>
    public interface IRestService
    {
        Task<List<MenuItem>> GetMenuAsync();
        Task<TrainingUser> ProcessLoginTokenAsync(string token);
        /// <summary>
        /// accessCode defaults to empty. The answer's UserId may hold a status word such as
        /// "Invalid" instead of an id (see TrainingUser).
        /// </summary>
        Task<TrainingUser> UserLogin(string username, string password, string accessCode = "");
        Task<string> DeleteAccount(int traininguserid);
        Task ResetPassword(string username);
        Task<bool> VerifyUUIDAsync();
        Task<TrainingUser> GetUserSettings();
        /// <summary>
        /// The response wraps the RegistrationView that the service echoes back.
        /// </summary>
        Task<HttpResponse<RegistrationView>> RegisterAsync(RegistrationView registration);
        Task<byte[]> GetBytes(string url);
        Task<List<EventUser>> GetAttendance(int trainingEventId);
        Task<bool> SavePhoto(int trainingEventId, byte[] photo);
        Task<bool> DeletePhoto(int trainingEventId);
        Task<bool> EmailReport(int trainingEventId, string email, string commaDelimitedCcEmails);
        /// <summary>
        /// Only builds an address, so apart from CreateServiceParameters it is the one synchronous
        /// member.
        /// </summary>
        string GetPhotoUrl(string filePath);
        Task<List<TrainingUser>> GetUsers(string searchTerms);
        Task<List<TrainingUser>> GetAllUsers();
        Task<string> EmailTrainingMaterial(int trainingEventId, string emailAddress);
        Task<bool> Save(TrainingUser user);
        Task<bool> Delete(TrainingUser user);
        /// <summary>
        /// Ids are ints here, though TrainingUser carries them as text.
        /// </summary>
        Task<List<TrainingEvent>> GetTrainingEvents(string searchTerms, int trainingUserId, int trainingUserGroupId);
        Task<List<UserGroup>> GetAllUserGroups();
        Task<string> PostWebServiceAsync(string uri, Dictionary<string, string> parameters);
        Dictionary<string, string> CreateServiceParameters();
    }
}
