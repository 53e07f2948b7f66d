/*
 * Declares the contracts that platform projects implement and register in ServiceRepository: photo
 * capture and editing, resource updating, PDF creation and metadata, sharing, and FTP transfer,
 * plus the small data types they exchange. Callers resolve these interfaces from the repository
 * instead of using the platform classes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CyneZo.Framework.Mobile.UI.ImageProcessing;

namespace CyneZo.Framework.Mobile.Services
{
    public enum PhotoEditAction
    {
        RotateLeft,
        RotateRight,
        Scale
    }

    /// <summary>
    /// The platform sets Context to whatever object it needs. The activity's permission-result
    /// handler calls AfterAndroidPremission whatever the request was.
    /// </summary>
    public interface IPhotoService
    {
        object Context { get; set; }
        Task<byte[]> EditPhoto(PhotoEditAction edit, byte[] source, double param, bool makecopy = false);
        void AfterAndroidPremission();
        void TakePhoto(string fn, Action<string> callback, bool capture = true, bool useFront = false, float width = 1024, float quality = 0.7f);
    }

    /// <summary>
    /// A downloaded resource with its version and digest strings, in the form that
    /// IResourceUpdater.DownloadAction returns.
    /// </summary>
    public class ResourceData
    {
        public string ResourceVersion { get; set; }
        public string ResourceDigest { get; set; }
        public byte[] Resource { get; set; }
    }

    public interface IResourceUpdater
    {
        /// <summary>
        /// The Android ServiceMonitor.Init assigns both delegates right after registration, so an
        /// updater used before that point has neither.
        /// </summary>
        Func<Guid, string, string, Task<ResourceData>> DownloadAction { get; set; }
        Func<Task<bool>> CheckOnlineAction { get; set; }
        Task InitResourceManager(Type type, string embeddedResourceName, Guid appID, string useCulture = "");
        Task UpdateResource(string baseUrl = "http://resources.example:19094/Appresource/");
    }

    public interface INetService
    {
    }
}

namespace CyneZo.Framework.Mobile.Services.PDF
{
    public class PDFMetaData
    {
        public string PDFVersion { get; set; }
        public uint Pagecount { get; set; }
        public string Author { get; set; }
        public string Creator { get; set; }
        public string Subject { get; set; }
        public string Title { get; set; }
        public long FileSize { get; set; }
        public DateTime CreationDate { get; set; }
    }

    public interface IPDFService
    {
        PDFMetaData GetMetadata(string pdffile);
        /// <summary>
        /// Each tuple pairs an image object with an ImageSheetType, the same pairing that
        /// ISharingService.SharingImage takes as two arguments.
        /// </summary>
        bool CreatePDFFromObjects(float width, float height, Tuple<object, ImageSheetType>[] images, PictureFormat format, string pdfFileName, string title, string author, string subject);
    }
}

namespace CyneZo.Framework.Mobile.Services.Net
{
    public interface ISharingService
    {
        object Context { get; set; }
        void SharingImage(object image, ImageSheetType type, PictureFormat format, Xamarin.Forms.View view, string title = "Share via");
        /// <summary>
        /// docType is the DocumentType enum declared at the end of this file, reached through the
        /// Documents namespace.
        /// </summary>
        void SharingFile(Documents.DocumentType docType, string pdfFile, Xamarin.Forms.View view, string title = "Share via");
    }
}

namespace CyneZo.Framework.Mobile.Service
{
    public interface IFTPService
    {
        int Timeout { get; set; }
        Task<bool> UploadFile(string url, string directory, NetworkCredential credential, string filename, byte[] content, Action<string, int, int> callback);
        Task<bool> UploadFile(string url, string directory, NetworkCredential credential, string file, string sourceFile, Action<string, int, int> callback);
        /// <summary>
        /// Each batch entry is a string and a byte array, the same pair that the byte-array
        /// overload of UploadFile takes as filename and content.
        /// </summary>
        Task<bool> UploadBatch(string url, string directory, NetworkCredential credential, Tuple<string, byte[]>[] batchfilelist, Action<string, int, int> callback);
        Task<bool> DeleteFile(string url, string directory, NetworkCredential credential, string filename);
        Task<string> DownloadFile(string url, string directory, NetworkCredential credential, TimeSpan waitForAppear, string filename, Action<string, int, long> callback);
    }
}

namespace CyneZo.Framework.Mobile.Documents
{
    public enum DocumentType
    {
        PDF,
        Binary
    }
}
