/*
 * Gives image services the current activity, a photo-taking flag and a callback for activity
 * results.
 */
using Android.App;
using Android.Content;

namespace CyneZo.Framework.Mobile.Droid.Services.Image
{
    public interface IMainActivity
    {
        Activity Activity { get; }
        bool PhotoTaking { get; set; }
        System.Action<int, Result, Intent> StartActivityAction { get; set; }
    }
}
