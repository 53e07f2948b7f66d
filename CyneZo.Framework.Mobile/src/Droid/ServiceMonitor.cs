/*
 * Registers the Android implementations of the framework's services in ServiceRepository after the
 * shared framework registrations, then connects the resource updater to the Android network
 * helpers. MainActivity.StartApp calls it before any of these services is resolved, and it must
 * run before IDataService is configured there.
 */
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Droid.Services.Device;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Droid.Services.Net;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Service;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.Services.Net;
using CyneZo.Framework.Mobile.Services.PDF;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using CyneZo.Framework.Mobile.UI;

namespace CyneZo.Framework.Mobile.Droid
{
	public class ServiceMonitor
    {
        public static void Init()
        {
            // The shared registrations come first, and the Android ones follow them.
            CyneZo.Framework.Mobile.ServiceMonitor.Init();
            ServiceRepository.Register<CyneZo.Framework.Mobile.Services.IDataService, CyneZo.Framework.Mobile.Service.DataService>();
            ServiceRepository.Register<IPhotoService, PhotoService>();
            ServiceRepository.Register<IFTPService, FTPService>();
            ServiceRepository.Register<IDeviceUtils, DeviceUtils>();
            ServiceRepository.Register<IImageProcessService, ImageProcessingService>();
            ServiceRepository.Register<ISharingService, SharingService>();
            ServiceRepository.Register<IResourceUpdater, Services.ResourceUpdateService>();

            ServiceRepository.Register<IPDFService, Services.PDF.PDFService>();

            // The updater is resolved only after every registration is made, and its online check
            // and download are routed through NetActions.
            var updateService = ServiceRepository.GetService<IResourceUpdater>();
            updateService.CheckOnlineAction = NetActions.IsOnline;
            updateService.DownloadAction = NetActions.DefaultDownloadResourceAction;
        }
    }
}
