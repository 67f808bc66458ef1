/*
 * Contract for a source that delivers all advertisement items in one asynchronous call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quararel.Xamarin.Models
{
    public interface IAdvertisementProvider
    {
        Task<List<AdvertisementItem>> GetAll();
    }
}
