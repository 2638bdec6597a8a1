/*
 * DRM scheme passed to IMelnoDexService.GetLicense: DRM10 or PLAYREADY.
 */
namespace MelnoDex.Core.Services
{
    public enum DrmType
    {
        DRM10,
        PLAYREADY,
    }
}
