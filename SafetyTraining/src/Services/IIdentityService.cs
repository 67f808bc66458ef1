/*
 * Checks the stored login and the access token, each answering as a bool.
 */
using System.Threading.Tasks;

namespace SafetyTraining.Services
{
    public interface IIdentityService
    {
        Task<bool> VerifyLogin();
        Task<bool> VerifyAccessToken();
    }
}
