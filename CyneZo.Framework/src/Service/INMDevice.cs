/*
 * Declares a device by its id and user name, both read-only.
 */
namespace CyneZo.Framework.Service
{
    public interface INMDevice
    {
        string DeviceId { get; }

        string Username { get; }
    }
}
