namespace DRAVATROApp.AndroidDevice.UI
{
    /// <summary>
    /// The app's id on the device (its package name).
    /// </summary>
    public static class DRAVATRODroidUIUtils
    {
        public const string AppId = "evnetra.android";
    }
}
