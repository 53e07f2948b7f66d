// Stands in for Android.Hardware's sensors: the light sensor reports the settable SensorManager.Light (lux) to its
// listeners on the main thread, when they register and whenever the value is set.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Hardware
{
    public enum SensorType { Light = 5 }
    public enum SensorDelay { Ui = 2 }
    public enum SensorStatus { Unreliable, AccuracyLow, AccuracyMedium, AccuracyHigh }

    public class Sensor : Java.Lang.Object { }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(float value) { Values = new List<float> { value }; }
        public IList<float> Values { get; }
    }

    public interface ISensorEventListener : IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager : Java.Lang.Object
    {
        static readonly List<ISensorEventListener> listeners = new List<ISensorEventListener>();
        static float light = 300;
        static readonly Sensor lightSensor = new Sensor();

        public static float Light
        {
            get { return light; }
            set { light = value; lock (listeners) listeners.ForEach(Report); }
        }

        static void Report(ISensorEventListener l) { OS.Looper.Post(() => l.OnSensorChanged(new SensorEvent(light))); }

        public Sensor GetDefaultSensor(SensorType type) { return lightSensor; }

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            // The same listener added twice is kept twice, so it is reported twice and one
            // UnregisterListener call removes only one entry, whereas Android unregisters the
            // listener from all sensors at once.
            lock (listeners) listeners.Add(listener);
            Report(listener);
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener) { lock (listeners) listeners.Remove(listener); }
    }
}
