/*
 * A process-wide publish and subscribe hub keyed by string, with one shared subscriber table
 * guarded by a lock.
 */
using System;
using System.Collections.Generic;

namespace CyneZo.Framework.Mobile.Services.Message
{
    /// <summary>
    /// Hands a payload to every subscriber of the same key, on the broadcasting thread.
    /// </summary>
    public static class MessageCenter
    {
        static readonly Dictionary<string, List<Action<object>>> subscribers = new Dictionary<string, List<Action<object>>>();

        public static void Subscribe(string key, Action<object> action)
        {
            lock (subscribers)
            {
                if (!subscribers.ContainsKey(key))
                    subscribers[key] = new List<Action<object>>();
                // An action subscribed twice is called twice per broadcast.
                subscribers[key].Add(action);
            }
        }

        public static void Broadcast(string key, object payload)
        {
            Action<object>[] actions;
            lock (subscribers)
            {
                List<Action<object>> list;
                if (!subscribers.TryGetValue(key, out list))
                    return;
                // Handlers run outside the lock on a copy taken under it. A handler can therefore
                // subscribe without deadlock, and its new subscription takes effect from the next
                // broadcast. A handler that throws ends the loop, and the exception reaches the
                // broadcaster.
                actions = list.ToArray();
            }
            foreach (var a in actions)
                a(payload);
        }
    }
}
