/*
 * Settings contract shared by the view models: the signed-in user's ids, login, tokens, three
 * saved CC addresses and online status, plus a device check. EmailViewModel reads UsersEmail and
 * the CCs and writes the CCs back.
 */
namespace SafetyTraining
{
    /// <summary>
    /// The app's stored settings (see Variables).
    /// </summary>
    public interface IVariables
    {
        bool IsTablet();
        int Auth { get; set; }
        int TrainingUserId { get; set; }
        int AccountID { get; set; }
        string UUID { get; set; }
        string UsersLogin { get; set; }
        string PassCode { get; set; }
        string UsersEmail { get; set; }
        string CanStartNewTrainings { get; set; }
        string EmailCC1 { get; set; }
        string EmailCC2 { get; set; }
        string EmailCC3 { get; set; }
        string UsersFullName { get; set; }
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        string OnlineStatus { get; set; }
    }
}
