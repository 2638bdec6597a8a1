using MelnoDex.Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelnoDex.Core.Services
{
    /// <summary>
    /// Both members declare ServiceException for service errors or when the service cannot be
    /// reached.
    /// </summary>
    public interface IVideoRepositoryService
    {
        /// <exception cref="ServiceException">when service returns error or be unreachable.</exception>
        Task<IList<VideoItem>> GetFavoritesAsync(int clientId);

        /// <exception cref="ServiceException">when service returns error or be unreachable.</exception>
        Task<IList<VideoItem>> GetUserVideosAsync(int clientId);
    }
}
