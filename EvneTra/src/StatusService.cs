/*
 * Static broadcast point: UpdateStatus wraps a state and an optional message in event args and
 * raises StatusChanged with a null sender.
 */
using System;
namespace EvneTra
{
    public static class StatusService
    {
        public static void UpdateStatus(SystemState state, string msg = null)
        {
            StatusChanged?.Invoke(null, new StatusEventArgs() { State = state, Message = msg });
        }

        public static event EventHandler<StatusEventArgs> StatusChanged;
        public class StatusEventArgs : EventArgs
        {
            public string Message { get; internal set; }
            public SystemState State { get; internal set; }
        }
    }
}
