/*
 * Execute returns a reply directly, while ExecuteAsync answers through ExecuteCompleted, whose
 * sender NovoService reads as the passed id array.
 */
using System;
using System.Threading.Tasks;

namespace EvneTra.NOVOService
{
    public interface INetworkClient
    {
        event EventHandler<ExecutedEventArgs> ExecuteCompleted;

        bool Available { get; }

        Task<byte[]> Execute(Guid fid, byte[] paras);

        void ExecuteAsync(Guid fid, byte[] paras, Guid[] id);
    }
}
