// Stands in for Org.Opencv.Android.OpenCVLoader and BaseLoaderCallback (OpenCV's Java binding).
using System;
using global::Android.Content;

namespace Org.Opencv.Android
{
    public static class OpenCVLoader
    {
        // Loads OpenCV's native library; false when it cannot be loaded.
        public static bool InitDebug()
        {
            try
            {
                return OpenCvSharp.Cv2.GetVersionString() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public abstract class BaseLoaderCallback : Java.Lang.Object
    {
        protected BaseLoaderCallback(Context appContext) { }

        public abstract void OnManagerConnected(int status);
    }
}
