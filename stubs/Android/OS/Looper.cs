// Stands in for Android.OS.Looper: the main thread's message queue. Whichever thread runs Loop() (the host) or
// RunUntil() (a test) is the main thread while it does; posted work and awaits on it run there.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        internal Thread Thread;

        // Makes the calling thread the main thread.
        public static void PrepareMainLooper() { MainLooper.Thread = Thread.CurrentThread; }

        internal static bool OnMainThread { get { return MainLooper.Thread == Thread.CurrentThread; } }

        internal static void Post(Action action)
        {
            if (!MainLooper.queue.IsAddingCompleted) MainLooper.queue.Add(action);
        }

        // Runs the main loop on the calling thread until Quit.
        public static void Loop()
        {
            var l = MainLooper;
            l.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in l.queue.GetConsumingEnumerable())
                action();
        }

        public void Quit() { queue.CompleteAdding(); }

        // For tests: runs queued work on the calling thread (as the main thread) until done() holds or the time is up.
        public bool RunUntil(Func<bool> done, int timeoutMs)
        {
            var old = SynchronizationContext.Current;
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            try
            {
                var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (true)
                {
                    Action action;
                    for (int n = queue.Count; n > 0 && queue.TryTake(out action); n--) action();
                    if (done()) return true;
                    if (DateTime.UtcNow > end) return false;
                    if (queue.TryTake(out action, 10)) action();
                }
            }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Looper.Post(() => d(state)); }
            public override SynchronizationContext CreateCopy() { return this; }
        }
    }
}
