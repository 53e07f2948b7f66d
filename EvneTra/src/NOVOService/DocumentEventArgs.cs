/*
 * Names the document a completed upload refers to, by its Id.
 */
using System;

namespace EvneTra.NOVOService
{
    public class DocumentEventArgs : EventArgs
    {
        public Guid DocId { get; set; }
    }
}
