using System;

namespace CyneZo.Framework.Mobile.Services
{
    [Flags]
    public enum SystemState
    {
        Normal = 1,
        Foreground = 2,
        Backgrounded = 4,
        ViewAppearing = 8,
        ViewDisappearing = 16
    }

    /// <summary>
    /// The framework's hub for the app's and views' state; subscribers receive a null sender.
    /// </summary>
    public static class StatusService
    {
        public static event EventHandler<StatusEventArgs> StatusChanged;

        public static void UpdateStatus(SystemState state)
        {
            StatusChanged?.Invoke(null, new StatusEventArgs { State = state });
        }

        public class StatusEventArgs : EventArgs
        {
            public SystemState State { get; internal set; }
        }
    }
}
