/*
 * Talks to the training web service through HTTP form posts. Most public methods start from
 * CreateServiceParameters, which carries the account, current user and device identity, then add
 * call-specific keys and pass the fields to one of the private post helpers. Each helper opens its
 * own HttpClient and posts URL-encoded fields, or multipart content for uploads. It turns the
 * reply into a Json.NET-parsed list or item, a body string, or a success flag taken from the HTTP
 * status. In the helpers a non-success status becomes null, default or false, while transport
 * errors propagate everywhere except PostWebServiceAsync.
 */
using Newtonsoft.Json;
using SafetyTraining.Models;
using Splat;
using Quararel.Xamarin.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SafetyTraining.Services
{
    /// <summary>
    /// Provider that works only online: every operation goes to the server, and the only state kept
    /// between calls is the injected IVariables, which is read fresh on each call for account, user
    /// and device values.
    /// </summary>
    public class RestService : IRestService, IDataProvider
    {
        /// <summary>
        /// Source of the account id, logged-in user id, login name and device UUID. It is read when
        /// each request is built, so a change after login shows up in the next request. It must be
        /// non-null for every method that reads it.
        /// </summary>
        private readonly IVariables _Variables;
        /// <summary>
        /// Fixed at false; no method here keeps data locally.
        /// </summary>
        public bool SupportsOfflineUse { get { return false; } }
        /// <summary>
        /// Each endpoint is Constants.TrainingServer with the service path appended directly,
        /// without adding a separator, so the base value must supply any trailing slash. All of
        /// them are computed once when the type initializes.
        /// </summary>
        internal static string SafetyDocsUrl { get; } = Constants.TrainingServer + "SafetyDocs.asmx/GetSafetyDocs";
        internal static string GetMenuUrl { get; } = Constants.TrainingServer + "training.asmx/GetMenu";
        internal static string ProcessLoginTokenUrl { get; } = Constants.TrainingServer + "training.asmx/processloginToken";
        internal static string UserLoginUrl { get; } = Constants.TrainingServer + "training.asmx/UserLogin";
        internal static string DeleteAccountUrl { get; } = Constants.TrainingServer + "training.asmx/DeleteAccount";
        internal static string ResetPasswordUrl { get; } = Constants.TrainingServer + "training.asmx/ResetPassword";
        internal static string VerifyUUIDUrl { get; } = Constants.TrainingServer + "training.asmx/VerifyUUID";
        internal static string LoginHelpUrl { get; } = Constants.TrainingServer + "training.asmx/LoginHelp";
        public static string GetAdsUrl { get; } = Constants.TrainingServer + "training.asmx/GetAds";
        internal static string CreateAccountUrl { get; } = Constants.TrainingServer + "training.asmx/CreateTrainingAccount";
        internal static string GetTrainingEventsUrl { get; } = Constants.TrainingServer + "training.asmx/GetTrainingEvents";
        internal static string GetToolBoxTalkIndustriesUrl { get; } = Constants.TrainingServer + "training.asmx/GetToolBoxTalkIndustries";
        internal static string GetToolBoxTalkCategoriesUrl { get; } = Constants.TrainingServer + "training.asmx/GetToolBoxTalkCategories";
        internal static string GetTrainingUsersGroupsUrl { get; } = Constants.TrainingServer + "training.asmx/GetTrainingUsersGroups";
        internal static string CreateTrainingEventUrl { get; } = Constants.TrainingServer + "training.asmx/CreateTrainingEvent";
        internal static string GetTrainingEventsUsersAttendanceUrl { get; } = Constants.TrainingServer + "training.asmx/GetTrainingEventsUsersAttendance";
        internal static string UpdateTrainingEventsUsersAttendanceUrl { get; } = Constants.TrainingServer + "training.asmx/UpdateTrainingEventsUsersAttendance";
        internal static string GetToolBoxTalksWSearchUrl { get; } = Constants.TrainingServer + "training.asmx/GetToolBoxTalksWSearch";
        internal static string GetTrainingEventsUsersSignaturesUrl { get; } = Constants.TrainingServer + "training.asmx/GetTrainingEventsUsersSignatures";
        internal static string FileUploadUrl { get; } = Constants.TrainingServer + "training.asmx/FileUpload";
        internal static string DeleteTrainingEventsUsersSignatureUrl { get; } = Constants.TrainingServer + "training.asmx/DeleteTrainingEventsUsersSignature";
        internal static string DeletePhotoUrl { get; } = Constants.TrainingServer + "training.asmx/DeletePhoto";
        internal static string DeleteTrainingEventUrl { get; } = Constants.TrainingServer + "training.asmx/DeleteTrainingEvent";
        internal static string ValidateEventUrl { get; } = Constants.TrainingServer + "training.asmx/ValidateEvent";
        internal static string EmailReportUrl { get; } = Constants.TrainingServer + "training.asmx/EmailReport";
        internal static string SelectTrainingUsersUrl { get; } = Constants.TrainingServer + "training.asmx/SelectTrainingUsers";
        internal static string EmailTrainingUrl { get; } = Constants.TrainingServer + "training.asmx/EmailTraining";
        internal static string UpdateTrainingUserUrl { get; } = Constants.TrainingServer + "training.asmx/UpdateTrainingUser";
        internal static string CreateTrainingUserUrl { get; } = Constants.TrainingServer + "training.asmx/CreateTrainingUser";
        internal static string DeleteTrainingUserUrl { get; } = Constants.TrainingServer + "training.asmx/DeleteTrainingUser";
        internal static string GetTrainingEventsBySearchV2Url { get; } = Constants.TrainingServer + "training.asmx/GetTrainingEventsBySearchV2";
        internal static string GetUserSettingsUrl { get; } = Constants.TrainingServer + "training.asmx/GetUserSettings";

        /// <summary>
        /// Resolves IVariables from the Splat service locator at construction, so it must be
        /// registered before this constructor runs.
        /// </summary>
        public RestService() : this(Splat.Locator.Current.GetService<IVariables>())
        {
        }

        /// <summary>
        /// Stores the given variables without a null check; a null value only fails later, when a
        /// method reads from it.
        /// </summary>
        public RestService(IVariables variables)
        {
            _Variables = variables;
        }

        /// <summary>
        /// Posts only the standard identity fields and returns null when the status is not
        /// successful.
        /// </summary>
        public async Task<List<MenuItem>> GetMenuAsync()
        {
            var parameters = CreateServiceParameters();

            return await PostAndReturnList<MenuItem>(GetMenuUrl, parameters);
        }

        /// <summary>
        /// Sends only the system key and token, without the account or device fields. The reply is
        /// parsed as a list of users and its first entry is returned. The result is null when the
        /// status fails, when the body deserializes to null, or when the list is empty.
        /// </summary>
        public async Task<TrainingUser> ProcessLoginTokenAsync(string token)
        {
            var values = new Dictionary<string, string>();
            values["syskey"] = "YOUR_SYSKEY";
            values["token"] = token;

            using (var http = new HttpClient())
            {

                var response = await http.PostAsync(ProcessLoginTokenUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var result = await GetJsonString(response);
                return JsonConvert.DeserializeObject<List<TrainingUser>>(result)?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Posts the credentials with the device UUID and a tablet flag of Constants.One or
        /// Constants.Zero. It returns the first user in the reply, or null for a failed status, a
        /// null list or an empty list. accessCode defaults to an empty string, which is still sent
        /// as a field.
        /// </summary>
        public async Task<TrainingUser> UserLogin(string username, string password, string accessCode = "")
        {
            var parameters = new Dictionary<string, string>();
            parameters["username"] = username;
            parameters["password"] = password;
            parameters["uuid"] = _Variables.UUID;
            parameters["accessCode"] = accessCode;
            parameters["tablet"] = _Variables.IsTablet() ? Constants.One : Constants.Zero;
            parameters["syskey"] = "YOUR_SYSKEY";

            var result = await PostAndReturnList<TrainingUser>(UserLoginUrl, parameters);
            if (result == null || result.Count == 0)
            {
                return null;
            }
            return result[0];
        }

        /// <summary>
        /// Sends only the user id and returns the body text, or null when the status is not
        /// successful; the caller decides what the text means.
        /// </summary>
        public async Task<string> DeleteAccount(int traininguserid)
        {
            var parameters = new Dictionary<string, string>();
            parameters["traininguserid"] = traininguserid.ToString();

            return await PostAndReturnString(DeleteAccountUrl, parameters);
        }

        /// <summary>
        /// The response is discarded, so any HTTP status completes the task normally; only
        /// transport errors surface as exceptions.
        /// </summary>
        public async Task ResetPassword(string username)
        {
            var parameters = new Dictionary<string, string>();
            parameters["username"] = username;
            parameters["syskey"] = "YOUR_SYSKEY";

            using (var http = new HttpClient())
            {

                await http.PostAsync(ResetPasswordUrl, new FormUrlEncodedContent(parameters));
            }
        }

        /// <summary>
        /// Checks the stored login name and device UUID against the server, using the same fields
        /// as GetUserSettings.
        /// </summary>
        public async Task<bool> VerifyUUIDAsync()
        {
            var parameters = new Dictionary<string, string>();
            parameters["username"] = _Variables.UsersLogin;
            parameters["uuid"] = _Variables.UUID;
            parameters["tablet"] = _Variables.IsTablet() ? Constants.One : Constants.Zero;
            parameters["syskey"] = "YOUR_SYSKEY";

            using (var http = new HttpClient())
            {

                var response = await http.PostAsync(VerifyUUIDUrl, new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                var result = await GetJsonString(response);
                // Counts as verified only when the body has visible text and does not contain
                // "Invalid". The check is case-sensitive, so a body that says only "invalid" still
                // returns true.
                return !(string.IsNullOrWhiteSpace(result) || result.Contains("Invalid"));
            }
        }

        /// <summary>
        /// Uses the same request fields as VerifyUUIDAsync, but parses the reply as a user list and
        /// returns its first entry, or null for a failed status or a null or empty list.
        /// </summary>
        public async Task<TrainingUser> GetUserSettings()
        {
            var parameters = new Dictionary<string, string>();
            parameters["username"] = _Variables.UsersLogin;
            parameters["uuid"] = _Variables.UUID;
            parameters["tablet"] = _Variables.IsTablet() ? Constants.One : Constants.Zero;
            parameters["syskey"] = "YOUR_SYSKEY";

            var result = await PostAndReturnList<TrainingUser>(GetUserSettingsUrl, parameters);
            if (result == null || result.Count == 0)
            {
                return null;
            }
            return result[0];
        }

        public async Task<HttpResponse<RegistrationView>> RegisterAsync(RegistrationView registration)
        {
            var values = new Dictionary<string, string>();
            values["syskey"] = "YOUR_SYSKEY";
            // The registration is wrapped in a one-element array before serializing, so the field
            // carries a JSON array rather than a single object.
            values["jsonObj"] = JsonConvert.SerializeObject(new[] { registration });

            using (var http = new HttpClient())
            {
                var response = await http.PostAsync(CreateAccountUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var result = await GetJsonString(response);

                // A blank or whitespace-only body returns null without attempting to parse it.
                if (string.IsNullOrWhiteSpace(result))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<HttpResponse<RegistrationView>>(result);
            }
        }

        /// <summary>
        /// GetByteArrayAsync throws on a non-success status instead of returning null, unlike the
        /// post helpers, so callers must handle exceptions here.
        /// </summary>
        public async Task<byte[]> GetBytes(string url)
        {
            using (var http = new HttpClient())
            {
                return await http.GetByteArrayAsync(url);
            }
        }

        /// <summary>
        /// A path that does not start with "http" (a test that also matches "https") is treated as
        /// relative to the server, so "uploads/a.jpg" becomes TrainingServer + "uploads/a.jpg". A
        /// null path throws before any request is made.
        /// </summary>
        public Task<byte[]> GetPhotoBytes(string filePath)
        {
            if (!filePath.StartsWith("http"))
            {
                filePath = Constants.TrainingServer + filePath;
            }
            return GetBytes(filePath);
        }

        public Task<List<TrainingEvent>> GetTrainingEvents(bool includeUnsent)
        {
            var parameters = CreateServiceParameters();
            // With includeUnsent the status filter is "B"; otherwise an empty status is sent. The
            // event id is fixed at "0" in both cases.
            parameters["status"] = includeUnsent ? "B" : string.Empty;
            parameters["trainingEventsId"] = "0";

            return PostAndReturnList<TrainingEvent>(GetTrainingEventsUrl, parameters);
        }

        public Task<List<Industry>> GetIndustries()
        {
            var parameters = CreateServiceParameters();

            return PostAndReturnList<Industry>(GetToolBoxTalkIndustriesUrl, parameters);
        }

        public Task<List<Category>> GetCategories(int industryId)
        {
            var parameters = CreateServiceParameters();
            parameters["industryId"] = industryId.ToString();

            return PostAndReturnList<Category>(GetToolBoxTalkCategoriesUrl, parameters);
        }

        public Task<List<ToolBoxTalk>> GetToolBoxTalks(int industryId, int categoryId, string searchTerms)
        {
            var parameters = CreateServiceParameters();
            // The industry and category ids go under TT-prefixed keys, alongside the free-text
            // search, which is sent as given.
            parameters["TTIndustryId"] = industryId.ToString();
            parameters["TTCategoryId"] = categoryId.ToString();
            parameters["searchText"] = searchTerms;

            return PostAndReturnList<ToolBoxTalk>(GetToolBoxTalksWSearchUrl, parameters);
        }

        public Task<List<UserGroup>> GetUserGroups(int trainingEventId)
        {
            var parameters = CreateServiceParameters();
            // Overwrites the accountId set by CreateServiceParameters with "0", so this request
            // does not carry the current account id.
            parameters["accountId"] = "0";
            parameters["trainingEventsId"] = trainingEventId.ToString();

            return PostAndReturnList<UserGroup>(GetTrainingUsersGroupsUrl, parameters);
        }

        public Task<bool> CreateMeeting(string title, string description, int toolBoxTalkId, DateTime meetingDate, string location, string project, string notes, List<string> selectedEmployeeGroups)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = "0";
            parameters["title"] = title;
            parameters["description"] = description;
            parameters["toolBoxTalksID"] = toolBoxTalkId.ToString();
            parameters["trainingCourseID"] = "0";
            // Formatted as a two-digit month, a two-digit day and a four-digit year joined by
            // hyphens. SaveEvent instead passes its stored date string unchanged.
            parameters["meetingDate"] = meetingDate.ToString("MM-dd-yyyy");
            parameters["createdDate"] = string.Empty;
            parameters["status"] = string.Empty;
            parameters["location"] = location;
            parameters["project"] = project;
            parameters["notes"] = notes;
            parameters["pictureFile"] = string.Empty;
            parameters["audioFile"] = string.Empty;
            parameters["reoccuringEvent"] = "N";
            parameters["reoccuranceDuration"] = "0";
            // Group ids become one comma-separated string: ["3","7"] gives "3,7" and an empty list
            // gives an empty string. A null list throws from string.Join.
            parameters["trainingUsersGroupIds"] = string.Join(",", selectedEmployeeGroups);

            // Success is judged by the HTTP status alone; the body is not read.
            return PostAndReturnSuccess(CreateTrainingEventUrl, parameters);
        }

        public Task<List<EventUser>> GetAttendance(int trainingEventId)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();
            return PostAndReturnList<EventUser>(GetTrainingEventsUsersAttendanceUrl, parameters);
        }

        public Task<bool> Save(int trainingEventId, List<EventUser> attendance)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();
            // Each attendee is encoded as "id~Selected" and the entries are joined with commas.
            // For example, users 12 (selected) and 15 (not selected) give "12~1,15~0".
            parameters["trainingUsers"] = string.Join(",", attendance.Select(x => string.Format("{0}~{1}", x.TrainingUserId, x.Selected)));

            return PostAndReturnSuccess(UpdateTrainingEventsUsersAttendanceUrl, parameters);
        }

        public Task<List<EventUser>> GetSignatures(int trainingEventId)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();
            return PostAndReturnList<EventUser>(GetTrainingEventsUsersSignaturesUrl, parameters);
        }

        /// <summary>
        /// Shares the upload endpoint with SavePhoto. What tells the two requests apart is the
        /// signature flag set to Constants.One and the attendee's id placed in trainingUserId.
        /// </summary>
        public Task<bool> SaveSignature(int trainingEventId, int userId, byte[] signature)
        {
            var parameters = CreateServiceParameters();
            parameters["signature"] = Constants.One;
            parameters["trainingEventsId"] = trainingEventId.ToString();
            // Replaces the logged-in user's id that CreateServiceParameters put under this key;
            // trainerUserId still holds the logged-in user.
            parameters["trainingUserId"] = userId.ToString();

            return UploadFile(FileUploadUrl, signature, parameters, "img", "filename.png");
        }

        public Task<bool> DeleteSignature(int trainingEventId, int userId)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();
            parameters["trainingUserId"] = userId.ToString();

            return PostAndReturnSuccess(DeleteTrainingEventsUsersSignatureUrl, parameters);
        }

        public Task<bool> SavePhoto(int trainingEventId, byte[] photo)
        {
            var parameters = CreateServiceParameters();
            parameters["signature"] = Constants.Zero;
            parameters["trainingEventsId"] = trainingEventId.ToString();
            // Set to "0", replacing the logged-in user's id that CreateServiceParameters put under
            // this key.
            parameters["trainingUserId"] = "0";

            // The file part gets a .jpg name, where SaveSignature uses .png. The bytes are passed
            // through unchanged in both cases.
            return UploadFile(FileUploadUrl, photo, parameters, "img", "photo.jpg");
        }

        public Task<bool> DeleteEvent(int trainingEventId)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();

            return PostAndReturnSuccess(DeleteTrainingEventUrl, parameters);
        }

        /// <summary>
        /// Posts to the same endpoint as CreateMeeting with the same field set. It differs in
        /// sending the event's own id, a toolbox talk id of "0" and the stored MeetingDate string
        /// without reformatting.
        /// </summary>
        public Task<bool> SaveEvent(TrainingEvent trainingEvent, List<string> employeeGroups)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEvent.TrainingEventId.ToString();
            parameters["title"] = trainingEvent.Title;
            parameters["description"] = trainingEvent.Description;
            parameters["toolBoxTalksID"] = "0";
            parameters["trainingCourseID"] = "0";
            parameters["meetingDate"] = trainingEvent.MeetingDate;
            parameters["createdDate"] = string.Empty;
            parameters["status"] = string.Empty;
            parameters["location"] = trainingEvent.Location;
            parameters["project"] = trainingEvent.Project;
            parameters["notes"] = trainingEvent.Notes;
            parameters["pictureFile"] = string.Empty;
            parameters["audioFile"] = string.Empty;
            parameters["reoccuringEvent"] = "N";
            parameters["reoccuranceDuration"] = "0";
            parameters["trainingUsersGroupIds"] = string.Join(",", employeeGroups);

            return PostAndReturnSuccess(CreateTrainingEventUrl, parameters);
        }

        public async Task<string> ValidateEvent(int trainingEventId)
        {
            var parameters = CreateServiceParameters();
            // This endpoint takes the singular key trainingEventId, unlike the trainingEventsId
            // key added by the other event calls.
            parameters["trainingEventId"] = trainingEventId.ToString();

            var result = await PostAndReturnString(ValidateEventUrl, parameters);
            // Trims surrounding whitespace from the reply; the result stays null when the status
            // fails.
            return result?.Trim();
        }

        public Task<bool> EmailReport(int trainingEventId, string email, string commaDelimitedCcEmails)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();
            parameters["email"] = email;
            // The cc addresses are sent as one string, so the caller supplies the comma
            // separation.
            parameters["ccs"] = commaDelimitedCcEmails;

            return PostAndReturnSuccess(EmailReportUrl, parameters);
        }

        public Task<bool> DeleteAllEvents()
        {
            // Completes at once with false and sends no request.
            return Task.FromResult(false);
        }

        public Task<bool> DeleteAllEventUsers()
        {
            // Like DeleteAllEvents, completes at once with false and never contacts the server.
            return Task.FromResult(false);
        }

        public string GetPhotoUrl(string filePath)
        {
            // Unlike GetPhotoBytes, always adds the server base and a slash in front, even when
            // filePath already starts with "http".
            return Constants.TrainingServer + "/" + filePath;
        }

        public Task<List<TrainingUser>> GetUsers(string searchTerms)
        {
            var parameters = CreateServiceParameters();
            // The filter is "N~" followed by the search text: "smith" gives "N~smith", and a null
            // search gives "N~".
            parameters["trainerFlag"] = "N~" + searchTerms;

            return PostAndReturnList<TrainingUser>(SelectTrainingUsersUrl, parameters);
        }

        public Task<List<TrainingUser>> GetAllUsers()
        {
            var parameters = CreateServiceParameters();
            // Sends an empty trainerFlag, with no "N~" prefix, to the same endpoint as GetUsers.
            parameters["trainerFlag"] = string.Empty;

            return PostAndReturnList<TrainingUser>(SelectTrainingUsersUrl, parameters);
        }

        public async Task<string> EmailTrainingMaterial(int trainingEventId, string emailAddress)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();
            parameters["email"] = emailAddress;

            // Returns the trimmed reply, or null when the status fails.
            return (await PostAndReturnString(EmailTrainingUrl, parameters))?.Trim();
        }

        public Task<bool> Save(TrainingUser user)
        {
            var parameters = CreateServiceParameters();
            // Overwrites the logged-in user's id with the edited user's id, which the model
            // already holds as a string.
            parameters["trainingUserId"] = user.TrainingUserId;
            parameters["firstName"] = user.FirstName;
            parameters["lastName"] = user.LastName;
            parameters["trainingUsersGroupIds"] = user.UserGroups;

            // A TrainingUserId of exactly "0" selects the create endpoint. Any other value,
            // including an empty string, goes to the update endpoint.
            var url = user.TrainingUserId == "0" ? CreateTrainingUserUrl : UpdateTrainingUserUrl;

            return PostAndReturnSuccess(url, parameters);
        }

        public Task<bool> Delete(TrainingUser user)
        {
            var parameters = CreateServiceParameters();
            // Puts the target user's id in trainingUserId, replacing the logged-in user's id;
            // success is the HTTP status alone.
            parameters["trainingUserId"] = user.TrainingUserId;

            return PostAndReturnSuccess(DeleteTrainingUserUrl, parameters);
        }

        public Task<List<TrainingEvent>> GetTrainingEvents(string searchTerms, int trainingUserId, int trainingUserGroupId)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = "0";
            parameters["status"] = string.Empty;
            parameters["searchTraining"] = searchTerms;
            parameters["searchEmployee"] = string.Empty;
            // Here trainingUserId is a filter argument that replaces the logged-in user's id;
            // trainerUserId keeps the logged-in id.
            parameters["trainingUserId"] = trainingUserId.ToString();
            parameters["trainingUsersGroupId"] = trainingUserGroupId.ToString();

            return PostAndReturnList<TrainingEvent>(GetTrainingEventsBySearchV2Url, parameters);
        }

        public Task<List<UserGroup>> GetAllUserGroups()
        {
            var parameters = CreateServiceParameters();
            // Adds jsaUserId = "0" to the standard fields. Unlike GetUserGroups, accountId keeps
            // the current account and no event id is sent.
            parameters["jsaUserId"] = "0";

            return PostAndReturnList<UserGroup>(GetTrainingUsersGroupsUrl, parameters);
        }

        public Task<bool> DeletePhoto(int trainingEventId)
        {
            var parameters = CreateServiceParameters();
            parameters["trainingEventsId"] = trainingEventId.ToString();

            // Only the HTTP status is reported back; the reply body is not read.
            return PostAndReturnSuccess(DeletePhotoUrl, parameters);
        }

        /// <summary>
        /// Posts caller-built fields to any URI. It returns the body text, or null when the status
        /// fails or when anything throws, including network errors, because the catch block returns
        /// null for every exception.
        /// </summary>
        public async Task<string> PostWebServiceAsync(string uri, Dictionary<string, string> parameters)
        {
            string contentdata = null;

            using (var http = new HttpClient())
            {

                try
                {
                    var response = await http.PostAsync(uri, new FormUrlEncodedContent(parameters));

                    if (response.IsSuccessStatusCode)
                    {
                        contentdata = await GetJsonString(response);
                    }
                }
                catch (Exception)
                {
                }
            }

            return contentdata;
        }

        /// <summary>
        /// Returns a new dictionary on each call, so callers can add or overwrite keys without
        /// affecting other requests. The current user id goes under both trainerUserId and
        /// trainingUserId; several methods overwrite trainingUserId and leave trainerUserId as the
        /// logged-in user.
        /// </summary>
        public Dictionary<string, string> CreateServiceParameters()
        {
            return new Dictionary<string, string>()
            {
                { "accountId", _Variables.AccountID.ToString() },
                { "syskey", "YOUR_SYSKEY" },
                { "trainerUserId", _Variables.TrainingUserId.ToString() },
                { "trainingUserId", _Variables.TrainingUserId.ToString() },
                { "uuid", _Variables.UUID },
            };
        }

        /// <summary>
        /// Reads the whole body as text and passes it through the RemoveXmlElements extension.
        /// Every helper that reads a body goes through here, so JSON parsing sees that processed
        /// text.
        /// </summary>
        private async Task<string> GetJsonString(HttpResponseMessage response)
        {
            return (await response.Content.ReadAsStringAsync()).RemoveXmlElements();
        }

        /// <summary>
        /// Deserializes the reply as List&lt;T&gt;; the result is null on a failed status.
        /// </summary>
        private async Task<List<T>> PostAndReturnList<T>(string url, Dictionary<string, string> parameters)
        {
            return await PostAndReturnItem<List<T>>(url, parameters);
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, on a non-success status.
        /// Transport errors and malformed JSON throw to the caller, and a body of "null" yields
        /// null.
        /// </summary>
        private async Task<T> PostAndReturnItem<T>(string url, Dictionary<string, string> parameters)
        {
            using (var http = new HttpClient())
            {

                var response = await http.PostAsync(url, new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    return default(T);
                }

                var result = await GetJsonString(response);
                return JsonConvert.DeserializeObject<T>(result);
            }
        }

        /// <summary>
        /// Returns the body text without parsing it, or null for a failed status.
        /// </summary>
        private async Task<string> PostAndReturnString(string url, Dictionary<string, string> parameters)
        {
            using (var http = new HttpClient())
            {

                var response = await http.PostAsync(url, new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return await GetJsonString(response);
            }
        }

        /// <summary>
        /// Reports only whether the status was in the 2xx range; the body is never read.
        /// </summary>
        private async Task<bool> PostAndReturnSuccess(string url, Dictionary<string, string> parameters)
        {
            using (var http = new HttpClient())
            {

                var response = await http.PostAsync(url, new FormUrlEncodedContent(parameters));

                return response.IsSuccessStatusCode;
            }
        }

        private string CreateAttendanceList(List<TrainingUser> topicUsers)
        {
            // Builds the same id~value comma list as the attendance Save, but from UserId. An
            // empty list gives an empty string, and a null list throws.
            var pairs = topicUsers.Select(x => x.UserId + "~" + x.Selected).ToArray();

            return string.Join(",", pairs);
        }

        /// <summary>
        /// Builds a multipart body with one text part per field, then the file bytes as a part
        /// named fileInputName carrying the given file name.
        /// </summary>
        private async Task<bool> UploadFile(string uploadUrl, byte[] bytes, Dictionary<string, string> parameters, string fileInputName = "img", string fileName = "filename.jpg")
        {
            var multiContent = new MultipartFormDataContent();

            foreach (var field in parameters)
            {
                // Null field values become empty parts, because StringContent rejects a null
                // string.
                multiContent.Add(new StringContent(field.Value ?? string.Empty), field.Key);
            }

            // The bytes are wrapped in a stream; a null array throws here, before any request is
            // sent.
            multiContent.Add(new StreamContent(new MemoryStream(bytes)), fileInputName, fileName);

            using (var http = new HttpClient())
            {

                var response = await http.PostAsync(uploadUrl, multiContent);

                // Only the status is reported; the upload reply body is ignored.
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Builds the same multipart body as UploadFile, but returns the reply text, or null for a
        /// failed status.
        /// </summary>
        private async Task<string> UploadAndReturnResult(string uploadUrl, byte[] bytes, Dictionary<string, string> parameters, string fileInputName = "img", string fileName = "filename.jpg")
        {
            var multiContent = new MultipartFormDataContent();

            foreach (var field in parameters)
            {
                multiContent.Add(new StringContent(field.Value ?? string.Empty), field.Key);
            }

            multiContent.Add(new StreamContent(new MemoryStream(bytes)), fileInputName, fileName);

            using (var http = new HttpClient())
            {

                var response = await http.PostAsync(uploadUrl, multiContent);

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return await GetJsonString(response);
            }
        }
    }
}
