using System.Threading;

namespace DorroZa.Services.TaldeVik.Security
{
    /// <summary>
    /// Sets the administrator password of a device.
    /// </summary>
    public interface IAdminPasswordSetter
    {
        void SetPassword(IDeviceReference deviceReference, string password, CancellationToken cancellationToken);
    }
}
