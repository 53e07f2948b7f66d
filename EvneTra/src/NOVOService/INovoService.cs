/*
 * Server operations: Register answers through RegisterFeedback, while UpdateProfile and Upload
 * answer through their completion events, with the result carried in sender.
 */
using EvneTra.Archive;
using EvneTra.SystemBase;
using EvneTra.UI;
using System;
using System.Threading.Tasks;

namespace EvneTra.NOVOService
{
    public interface INovoService
    {
        event EventHandler RegisterFeedback;

        event EventHandler<DocumentEventArgs> UploadDocCompleted;

        event EventHandler UploadProfileCompleted;

        bool NetAvaliable { get; }

        Task Register();

        Task UpdateProfile();

        Task Upload(Document doc);

        void ResetStyles();
    }
}
