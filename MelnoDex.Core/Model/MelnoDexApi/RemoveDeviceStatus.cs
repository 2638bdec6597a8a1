/*
 * Outcome codes for device removal; Unknown is 0 and so the default.
 */
namespace MelnoDex.Core.Model.MelnoDexApi
{
    public enum RemoveDeviceStatus
    {
        Unknown,
        TooManyDevices,
        UnknowDevices,
        LicenceExist,
    }
}
