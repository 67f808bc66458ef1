/*
 * Contract for a source that delivers all safety documents in one asynchronous call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quararel.Xamarin.Models
{
    public interface ISafetyDocItemProvider
    {
        Task<List<SafetyDocItem>> GetAll();
    }
}
