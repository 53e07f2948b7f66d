/*
 * Keeps documents in two in-memory lists split at Edited, loaded once through ds: docList holds
 * the later statuses and outboxList holds Edited or earlier. On each Module timer tick, one Edited
 * outbox document at a time goes to ns.Upload, guarded by uploading and uploadingId.
 * Ns_UploadDocCompleted then either advances that document to Executed through UpdateStatus or
 * puts it back to Edited for a later tick. UpdateDocument moves a document across the lists when
 * its status crosses Edited, and each list change raises ListChanged.
 */
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Services;
using EvneTra.Capture;
using EvneTra.NOVOService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneTra.Archive
{
    class ArchiveService : IArchiveService
    {
        public event EventHandler ListChanged;

        List<Document> docList;
        IDataService ds;
        INovoService ns;
        List<Document> outboxList;
        /// <summary>
        /// Set once and never cleared, so only the first Init call hooks the events and loads the
        /// lists.
        /// </summary>
        bool initing;
        bool uploading;
        Guid uploadingId;

        private ArchiveService()
        {
            Init();
        }

        private bool Init()
        {
            if (initing == false)
            {
                initing = true;
                ds = ServiceRepository.GetService<IDataService>();
                ns = ServiceRepository.GetService<INovoService>();
                ns.UploadDocCompleted += Ns_UploadDocCompleted;
                InitList();
                FireListChanged();
                Module.TimerProcessing += Module_TimerProcessing;
            }
            return false;
        }

        private void Module_TimerProcessing(object sender, EventArgs e)
        {
            if (uploading == false)
            {
                uploading = true;
                // Documents at None or Captured keep this check passing, but only Edited ones are
                // picked below.
                if (outboxList == null || outboxList.Count(x => x.Status <= DocumentStatus.Edited) == 0)
                {
                    uploading = false;
                    return;
                }
                if (ns.NetAvaliable && !CaptureProcess.Instance.IsCapturing)
                {
                    var doc = outboxList.FirstOrDefault(x => x.Status == DocumentStatus.Edited);
                    // Only the first Edited entry is tried, so while it is the document held by
                    // CaptureProcess, nothing else is sent.
                    if (doc != null && !doc.Id.Equals(CaptureProcess.Instance.Document.Id))
                    {
                        if (doc.Image == null)
                        {
                            FillData(doc);
                        }
                        uploadingId = doc.Id;
                        // Marking it Uploading before the call keeps later ticks from picking it
                        // again, since they select only Edited.
                        doc.Status = DocumentStatus.Uploading;
                        ns.Upload(doc);
                    }
                    else
                        uploading = false;
                }
                else
                    uploading = false;
            }
        }

        private void Ns_UploadDocCompleted(object sender, DocumentEventArgs e)
        {
            if (outboxList != null && e.DocId == uploadingId)
            {
                var doc = outboxList.Find(x => x.Id == uploadingId);
                if (doc != null)
                {
                    // sender is the success flag boxed as bool, as NovoService raises it. On
                    // failure the status is set straight back to Edited, outside UpdateStatus's
                    // forward-only check, so a later tick retries it.
                    if ((bool)sender == true)
                    {
                        doc.SentAt = DateTime.Now;
                        UpdateStatus(doc, DocumentStatus.Executed);
                        uploadingId = Guid.Empty;
                    }
                    else
                        doc.Status = DocumentStatus.Edited;
                }
                uploading = false;
            }
        }
        public IEnumerable<Document> DocumentList { get => docList; }

        public IEnumerable<Document> OutboxList { get => outboxList; }

        public void FillData(Document doc)
        {
            if (doc.Image == null)
            {
                doc.Image = ds.LoadObject<ImageDataObject>(doc.Id);
            }
        }

        public void Remove(Document doc)
        {
            ds.Remove<ImageDataObject>(doc.Id);
            ds.Remove<Document>(doc.Id);
            // List removal matches by reference, as Document doesn't override Equals; the outbox
            // is tried only when docList didn't hold doc.
            if (!docList.Remove(doc))
                outboxList.Remove(doc);
            FireListChanged();
        }

        public void UpdateDocument(Document doc)
        {
            ds.SaveObject(doc);
            // Uploading and later statuses belong in docList and the rest in outboxList; the
            // Contains checks keep a document listed only once.
            if (doc.Status > DocumentStatus.Edited)
            {
                outboxList.Remove(doc);
                if (!docList.Contains(doc))
                    docList.Add(doc);
            }
            else if (!outboxList.Contains(doc))
                outboxList.Add(doc);
            if (doc.Image != null && doc.Image.ImageData != null)
            {
                ds.SaveObject(doc.Image);
                // The first image save stamps CapturedAt, sets Captured and saves doc again; the
                // list placement above used the earlier status.
                if (doc.CapturedAt == DateTime.MinValue)
                {
                    doc.CapturedAt = DateTime.Now;
                    doc.Status = DocumentStatus.Captured;
                    ds.SaveObject(doc);
                }
            }

            FireListChanged();
        }

        public void UpdateStatus(Document doc, DocumentStatus status)
        {
            // Status only moves forward: Executed (4) on a Read (5) document returns here, while
            // repeating the current status still refreshes StatusChangedAt and saves.
            if (status < doc.Status || status == DocumentStatus.None)
                return;
            doc.Status = status;
            doc.StatusChangedAt = DateTime.Now;
            UpdateDocument(doc);
        }

        void FireListChanged()
        {
            ListChanged?.Invoke(this, EventArgs.Empty);
        }

        void InitList()
        {
            var list = ds.LoadObjects<Document>(true);
            docList = list.Where(x => x.Status > DocumentStatus.Edited).ToList();
            outboxList = list.Where(x => x.Status <= DocumentStatus.Edited).ToList();
        }
    }
}
