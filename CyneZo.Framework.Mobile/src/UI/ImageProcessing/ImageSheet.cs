using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.UI.ImageProcessing
{
    /// <summary>
    /// How a sheet holds its images: encoded bytes, a platform bitmap or the path of an encrypted
    /// file. The other names are aliases used in places of the code.
    /// </summary>
    public enum ImageSheetType
    {
        Raw = 0,
        Object = Raw,
        Buffer = Raw,
        Custom = Raw,
        Completed = 1,
        CVMat = Completed,
        Edittable = 2,
    }

    public enum PictureFormat
    {
        Jpeg = 0,
        JPEG = Jpeg,
        Png = 1,
    }

    public enum BrightnessState
    {
        OK = 0,
        Fit = OK,
        Dark = 1,
        Bright = 2,
    }

    public enum FailType
    {
        CaptureFail,
        Configuration,
    }

    public enum DocumentDetectState
    {
        Detecting,
        Detected,
        NotDetected,
        LightRange,
        Error,
    }

    /// <summary>
    /// One captured page: the original, the cropped and the result image in the form SheetType
    /// names, and the corners found on the original.
    /// </summary>
    public class ImageSheet
    {
        private object croptedImage;
        private Point[] detectedPoints;

        public ImageSheetType SheetType { get; set; }
        public PictureFormat Format { get; set; }
        /// <summary>
        /// Read as a fraction (0.7) by most of the code.
        /// </summary>
        public double JpegQuality { get; set; } = 0.7;
        /// <summary>
        /// Width of the cropped image; -1 keeps the size the corners give.
        /// </summary>
        public int CustomResultWidth { get; set; } = -1;
        public object OriginalImage { get; set; }
        public object ResultImage { get; set; }

        /// <summary>
        /// Storing a crop makes the sheet clean again.
        /// </summary>
        public object CroptedImage
        {
            get { return croptedImage; }
            set { croptedImage = value; IsDirty = false; }
        }

        /// <summary>
        /// New corners make the stored crop stale until the next crop is stored.
        /// </summary>
        public Point[] DetectedPoints
        {
            get { return detectedPoints; }
            set { detectedPoints = value; IsDirty = true; }
        }

        public bool IsDirty { get; private set; }
    }

    /// <summary>
    /// Colour filters and thumbnails on encoded image bytes; the results are JPEG bytes.
    /// </summary>
    public interface IImageProcessService
    {
        Task<object> Brightness(object input, bool inline);
        Task<object> Rotate(object input, double angle, bool inline);
        Task<object> Gray(object input, bool inline);
        Task<object> MonoEffect(object buffer, bool inline);
        Task<object> Contrast(object buffer, bool inline);
        Task<object> ABC(object buffer, bool inline);
        /// <summary>
        /// Returns the thumbnail as Base64 PNG.
        /// </summary>
        string CreateThumbnail(byte[] buffer, int width);
    }
}
