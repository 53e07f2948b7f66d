// Stand-in for the AndHUD progress overlay (Indicator.AndHUD); its MaskType ships in 003. Nothing is drawn:
// it keeps what it would show.
using System;
using Android.Content;

namespace Indicator
{
    public class AndHUD
    {
        public static readonly AndHUD Shared = new AndHUD();

        public string Message { get; private set; }

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
        {
            Message = status;
        }

        public void ShowError(Context context, string status = null, MaskType maskType = MaskType.Black)
        {
            Message = status;
        }

        public void Dismiss()
        {
            Message = null;
        }
    }
}
