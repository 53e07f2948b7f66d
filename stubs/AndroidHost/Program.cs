// Stands in for Android starting the app: the system prepares the main thread's looper, creates the launcher
// activity, calls its OnCreate and runs the main loop until the process is killed. Nothing more.
using Android.App;
using Android.OS;
using EvneTra.AndroidDevice;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main()
        {
            Looper.PrepareMainLooper();
            new Instrumentation().CallActivityOnCreate(new MainActivity(), null);
            Looper.Loop();
        }
    }
}
