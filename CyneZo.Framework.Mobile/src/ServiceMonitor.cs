using CyneZo.Framework.Mobile.Services;

namespace CyneZo.Framework.Mobile
{
    /// <summary>
    /// Registers the platform-independent services; the platform's ServiceMonitor calls it first.
    /// </summary>
    public class ServiceMonitor
    {
        public static void Init()
        {
            ServiceRepository.Register<ISettingService, SettingService>();
        }
    }
}
