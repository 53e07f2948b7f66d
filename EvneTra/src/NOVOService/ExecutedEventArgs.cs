/*
 * Carries the reply bytes of an asynchronous call; NovoService treats a null Result as failure.
 */
using System;

namespace EvneTra.NOVOService
{
    public class ExecutedEventArgs : EventArgs
    {
        public byte[] Result { get; set; }
    }
}
