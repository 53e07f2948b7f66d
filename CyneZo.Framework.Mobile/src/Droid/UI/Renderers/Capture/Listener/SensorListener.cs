/*
 * Listens to the default light sensor at UI rate and passes each reading to the document view as
 * Lightness. Start and Stop register and unregister the listener. Their errors are logged rather
 * than thrown.
 */
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.UI.ImageProcessing;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture.Listener
{
    public class SensorListener : Java.Lang.Object, ISensorEventListener
    {
        private SensorManager sm;
        private ImageDocumentCameraView dcView;

        LoggingService log = LoggingService.Instance;

        public SensorListener(ImageDocumentCameraView dcView)
        {
            sm = UIUtils.MainActivity.GetSystemService(Context.SensorService) as SensorManager;
            this.dcView = dcView;
        }

        private static string LogCategory = typeof(SensorListener).ToString();

        public void Start()
        {
            log.I(LogCategory, "Starting..");
            try
            {
                sm.RegisterListener(this, sm.GetDefaultSensor(SensorType.Light), SensorDelay.Ui);
                log.I(LogCategory, "Started");
            }
            catch (System.Exception e)
            {
                log.E(LogCategory, e);
            }

        }

        public void Stop()
        {
            log.I(LogCategory, "Stopping..");
            try
            {
                sm.UnregisterListener(this);
                log.I(LogCategory, "Stoped");
            }
            catch (System.Exception e)
            {
                log.E(LogCategory, e);
            }
        }

        /// <summary>
        /// Changes in accuracy are ignored.
        /// </summary>
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {

        }

        public void OnSensorChanged(SensorEvent e)
        {
            if (dcView != null)
            {
                // Compresses the lux reading with a square root: 100 lux gives 20 and 400 lux
                // gives 40.
                double lightness = 2 * System.Math.Sqrt(e.Values[0]);
                dcView.Lightness = lightness;
            }
        }
    }
}
