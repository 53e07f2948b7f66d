// Stand-in for the native image library's loader (Com.Cynezo.Imagelib); there is no native part to load here.
using Android.Content;

namespace Com.Cynezo.Imagelib
{
    public static class LibLoader
    {
        public static void Init(Context context)
        {
        }
    }
}
