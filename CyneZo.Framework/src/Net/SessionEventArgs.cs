/*
 * Event data pairing a session id with a payload of type T, both set once in the constructor.
 */
using System;

namespace CyneZo.Framework.Net
{
    public class SessionEventArgs<T> : EventArgs
    {
        public Guid SessionId { get; private set; }

        public T Data { get; private set; }

        public SessionEventArgs(Guid sessionId, T data)
        {
            SessionId = sessionId;
            this.Data = data;
        }
    }
}
