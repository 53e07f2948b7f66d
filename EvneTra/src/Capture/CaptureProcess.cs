using System;
using System.Threading.Tasks;
using CyneZo.Framework;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using EvneTra.Archive;
using EvneTra.NOVOService;
using EvneTra.UI;
using EvneTra.UI.Controls;
using EvneTra.UI.Views;
using EvneTra.UI.Views.Archive;
using EvneTra.UI.Views.Capture;

namespace EvneTra.Capture
{
    /// <summary>
    /// The capture flow: document type, camera, corner editor, result, then the outbox and the
    /// upload. Document is the one being captured; a new empty one replaces it when the flow ends,
    /// so the outbox timer can pick up what was left behind.
    /// </summary>
    internal class CaptureProcess
    {
        internal static CaptureProcess Instance
        {
            get { return Unique.GetInstance<CaptureProcess>(); }
        }

        IArchiveService ars;
        INovoService ns;
        Document sending;

        private CaptureProcess()
        {
            ars = ServiceRepository.GetService<IArchiveService>();
            ns = ServiceRepository.GetService<INovoService>();
            ns.UploadDocCompleted += Ns_UploadDocCompleted;
            // Leaving the camera for the document type screen ends capturing until the next start.
            CaptureView.Cancelled += (s, e) => { IsCapturing = false; };
            Document = new Document();
        }

        /// <summary>
        /// The camera view of the last shot; its Reset makes it ready for a new picture.
        /// </summary>
        internal CaptureView CapView { get; set; }

        internal Document Document { get; private set; }

        internal bool IsCapturing { get; private set; }

        internal void Select()
        {
            SAContentPage.Instance.ShowView<ViewDocType>();
        }

        internal void StartCapture(DocumentType type)
        {
            Document = new Document { DocType = type };
            IsCapturing = true;
            SAContentPage.Instance.ShowView<CaptureView>();
        }

        internal void OnCaptured(Guid id, ImageSheet sheet, CaptureView view)
        {
            CapView = view;
            SAContentPage.Instance.ShowView<ImageEditView>(new object[] { sheet });
        }

        internal void OnEditCancel()
        {
            ResetCamera();
            SAContentPage.Instance.ShowView<CaptureView>();
        }

        /// <summary>
        /// The document is saved (as Captured) and moved on to Edited, then sent; offline it goes
        /// straight to the send-failed screen.
        /// </summary>
        internal void OnEditFinished()
        {
            ResetCamera();
            ars.UpdateDocument(Document);
            ars.UpdateStatus(Document, DocumentStatus.Edited);
            if (ns.NetAvaliable)
            {
                SAContentPage.Instance.ShowView<ViewIndicator>(LanguageDefinitions.TxtVersenden);
                SendDocument();
            }
            else
                SAContentPage.Instance.ShowView<ViewSendFail>();
        }

        /// <summary>
        /// The answer comes with UploadDocCompleted. Meanwhile the document is Uploading, so the
        /// outbox timer leaves it alone.
        /// </summary>
        internal Task SendDocument()
        {
            sending = Document;
            sending.Status = DocumentStatus.Uploading;
            return ns.Upload(sending);
        }

        internal void CloseDocument()
        {
            IsCapturing = false;
            Document = new Document();
        }

        internal void Home()
        {
            ResetCamera();
            CloseDocument();
        }

        void ResetCamera()
        {
            if (CapView != null)
            {
                CapView.Reset();
                CapView = null;
            }
        }

        /// <summary>
        /// The sender is the boxed success flag. The screens change only while the document is
        /// still the current one, i.e. the user has not left the flow meanwhile.
        /// </summary>
        void Ns_UploadDocCompleted(object sender, DocumentEventArgs e)
        {
            var doc = sending;
            if (doc == null || e.DocId != doc.Id)
                return;
            sending = null;
            if ((bool)sender)
            {
                doc.SentAt = DateTime.Now;
                ars.UpdateStatus(doc, DocumentStatus.Executed);
                if (doc == Document)
                {
                    CloseDocument();
                    SAContentPage.Instance.ShowView<ArchiveView>();
                }
            }
            else
            {
                doc.Status = DocumentStatus.Edited;
                if (doc == Document)
                    SAContentPage.Instance.ShowView<ViewSendFail>();
            }
        }
    }
}
