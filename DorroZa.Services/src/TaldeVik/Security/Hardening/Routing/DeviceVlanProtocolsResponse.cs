/*
 * Result types for reading one device's routing protocols: a success that carries the settings or
 * an error that carries a message, both naming the device they concern.
 */
namespace DorroZa.Services.TaldeVik.Security.Hardening.Routing
{
    /// <summary>
    /// The result of scanning one device's routing protocols: its settings or an error.
    /// </summary>
    public abstract class DeviceVlanProtocolsResponseBase
    {
        protected DeviceVlanProtocolsResponseBase(IDeviceReference deviceReference)
        {
            DeviceReference = deviceReference;
        }

        public IDeviceReference DeviceReference { get; }
    }

    /// <summary>
    /// Success case; callers tell it apart from ErrorResponse by its type.
    /// </summary>
    public class DeviceVlanProtocolsResponse : DeviceVlanProtocolsResponseBase
    {
        public DeviceVlanProtocolsResponse(IDeviceReference deviceReference, RouterSettings routerSettings)
            : base(deviceReference)
        {
            RouterSettings = routerSettings;
        }

        public RouterSettings RouterSettings { get; }
    }

    /// <summary>
    /// Failure case; it holds the message in place of settings.
    /// </summary>
    public class ErrorResponse : DeviceVlanProtocolsResponseBase
    {
        public ErrorResponse(IDeviceReference deviceReference, string errorMessage)
            : base(deviceReference)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
