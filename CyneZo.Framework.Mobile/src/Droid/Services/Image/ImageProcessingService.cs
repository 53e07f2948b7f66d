/*
 * Converts Android bitmaps to and from byte buffers, encrypted files and OpenCV mats, and runs the
 * document-scanning steps built on them. DetectImage finds four corners, orders them by image
 * quadrant and checks their shape. Crop then warps that quadrilateral into a straight rectangle.
 * Detection keeps the last good corners and score in static fields shared by every caller, so a
 * frame with no usable result can fall back to the previous one. CalcSharpnessdAndLuminosity
 * scores a frame by Laplacian variance and average brightness, while the IImageProcessService
 * methods decode a byte array, apply an Android ColorMatrix or rotation, and return fresh JPEG
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.SharedCode;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using CyneZo.Framework.Shared;
using Org.Opencv.Android;
using Org.Opencv.Core;
using Org.Opencv.Imgproc;
using static Android.Graphics.Bitmap;
using static CyneZo.Framework.ServiceRepository;
using Math = System.Math;
using OpencvUtils = Org.Opencv.Android.Utils;
using Point = Org.Opencv.Core.Point;
namespace CyneZo.Framework.Mobile.Droid.Services.Image
{
    public class ImageProcessingService: IImageProcessService
    {
        const float Min_Size_Factor = 0.25f;
        /// <summary>
        /// Corners from the most recent detection that passed CheckValid, in OrderPoints order;
        /// shared across all calls and reused when DetectImage is called with useLast.
        /// </summary>
        private static List<PointF> lastDetected;
        /// <summary>
        /// Score that went with lastDetected, returned again whenever the stored corners are
        /// reused.
        /// </summary>
        private static double lastScore;
        /// <summary>
        /// Picks the source by type: byte arrays are decoded, a CVMat entry is already a Bitmap and
        /// is cast, and any other type is read as a path to an encrypted file. For CVMat the same
        /// object comes back, so recycling the result also recycles the caller's input.
        /// </summary>
        internal static Bitmap ObjectToBitmap(object image, ImageSheetType type, PictureFormat format)
        {
            switch (type)
            {
                case ImageSheetType.Object:
                    return BufferToBitmap((byte[])image);
                case ImageSheetType.CVMat:
                    return (Bitmap)image;
            }
            return ReadEncryptedBitmap(image.ToString());
        }

        /// <summary>
        /// Mirror of ObjectToBitmap: Object yields compressed bytes, CVMat hands back the same
        /// bitmap, and every other type writes an encrypted temp file and returns its path, which
        /// ReadEncryptedBitmap can read back. JPEG maps to JPEG compression and any other format to
        /// PNG.
        /// </summary>
        internal static object BitmapToObject(Bitmap croptedImg, ImageSheetType imageDocumentType, PictureFormat format, int jpegQuality)
        {
            switch (imageDocumentType)
            {
                case ImageSheetType.Object:
                    return BitmapToBuffer(croptedImg, format == PictureFormat.JPEG ? CompressFormat.Jpeg: CompressFormat.Png, jpegQuality);
                case ImageSheetType.CVMat:
                    return croptedImg;
            }
            var fn = deviceUtils.GetTempfilePath(".tmp");
            SaveBitmapToFile(fn, croptedImg, format == PictureFormat.JPEG ? CompressFormat.Jpeg : CompressFormat.Png, jpegQuality);
            return fn;
        }
        public static int EditImageHeight = -1;
        public static int EditImageWidth = -1;
        static readonly int LastModeMaxCount = 20;
        /// <summary>
        /// Resolved from the service repository once, when this type is first initialized; every
        /// encryption, decryption and temp-path call goes through it.
        /// </summary>
        static IDeviceUtils deviceUtils = GetService<IDeviceUtils>();
        static float eps = 0.12f;
        /// <summary>
        /// HWR and eps set the width-to-height limit in CheckValid: a ratio passes while it stays
        /// below HWR + eps, that is 1.52.
        /// </summary>
        static float HWR = 1.4F;
        static bool inited = false;
        static bool IsDebug = true;
        private static int lastUsed = 0;
        static LoggingService logger = LoggingService.Instance;
        static int MaxWidth = 512;

        ImageProcessingService()
        {

        }
        /// <summary>
        /// Compresses into memory and returns the bytes; quality matters for JPEG, while Android
        /// ignores it for lossless PNG.
        /// </summary>
        public static byte[] BitmapToBuffer(Bitmap src, CompressFormat format, int quality = 100)
        {
            MemoryStream ms = new MemoryStream();
            src.Compress(format, quality, ms);
            var r = ms.ToArray();
            ms.Dispose();
            return r;
        }

        public static Bitmap BufferToBitmap(byte[] buffer)
        {
            BitmapFactory.Options op = new BitmapFactory.Options();
            op.InPurgeable = true;
            // InMutable lets callers draw on or change the decoded bitmap; DecodeByteArray returns
            // null for data it cannot decode.
            op.InMutable = true;
            return BitmapFactory.DecodeByteArray(buffer, 0, buffer.Length, op);
        }

        /// <summary>
        /// Returns (sharpness, luminosity). Sharpness is the variance of the Laplacian of the gray
        /// image, higher for crisper edges; luminosity is a weighted channel average scaled to
        /// 0–100. On an OpenCV error the values reached so far are returned, zero for the rest, and
        /// every mat is released in finally.
        /// </summary>
        public static Task<Tuple<double, double>> CalcSharpnessdAndLuminosity(Bitmap srcImg)
        {
            return Task.Run(() =>
            {
                double sharpness = 0, luminosity = 0;
                Mat src = new Mat(srcImg.Height, srcImg.Width, CvType.Cv8uc4);
                OpencvUtils.BitmapToMat(srcImg, src);
                // delta is the integer factor that brings the height down to 120 rows, and the
                // width is divided by the same factor: a bitmap 960 high and 720 wide gives delta
                // 8 and a 120x90 dst.
                var delta = srcImg.Height / 120;
                Mat dst = new Mat(120, srcImg.Width / delta, CvType.Cv8uc4);
                Mat gray = new Mat(srcImg.Height, srcImg.Width, CvType.Cv8uc1);
                Mat edge = new Mat(srcImg.Height, srcImg.Width, CvType.Cv8uc1);
                var stdDev = new MatOfDouble();
                var scalar = new MatOfDouble();
                try
                {
                    Imgproc.CvtColor(src, gray, Imgproc.ColorRgba2gray);
                    Imgproc.Laplacian(gray, edge, CvType.Cv64f);
                    // MeanStdDev writes the mean into its second argument and the standard
                    // deviation into its third, so scalar holds the deviation and squaring it
                    // gives the variance.
                    Org.Opencv.Core.Core.MeanStdDev(edge, stdDev, scalar);
                    var stdDevValue = scalar.ToArray()[0];
                    sharpness = stdDevValue * stdDevValue;
                    logger.D("Sharpness", sharpness.ToString());
                    Imgproc.Resize(src, dst, dst.Size());
                    double b = 0, g = 0, r = 0;
                    long elemsize = dst.ElemSize();
                    // Each pixel is four bytes in RGBA order, as BitmapToMat produces; the loop
                    // sums the first three and skips alpha.
                    byte[] data = new byte[(int)(dst.Total() * elemsize)];
                    dst.Get(0, 0, data);
                    int i = 0;
                    for (long j = 0; j < dst.Total(); j++)
                    {
                        b += data[i++];
                        g += data[i++];
                        r += data[i++];
                        i++;
                    }
                    // Dividing the weighted average by 2.55 maps 0–255 onto 0–100: an all-white
                    // image gives 255 × (0.299 + 0.587 + 0.114) / 2.55 = 100.
                    luminosity = (b * 0.299 + g * 0.587 + r * 0.114) / (dst.Total() * 2.55);
                }
                catch (System.Exception ex)
                {
                    logger.E("Sharpness", ex);
                }
                finally
                {
                    DisposeMat(scalar);
                    DisposeMat(stdDev);
                    DisposeMat(src);
                    DisposeMat(gray);
                    DisposeMat(edge);
                    DisposeMat(dst);
                }
                return new Tuple<double, double>(sharpness, luminosity);
            });
        }

        /// <summary>
        /// Releases native memory, then the managed wrapper; null is ignored and any failure is
        /// swallowed, so cleanup in finally blocks cannot throw.
        /// </summary>
        static void DisposeMat(Mat mat)
        {
            if (mat != null)
            {
                try
                {
                    mat.Release();
                    mat.Dispose();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// pts must hold four corners in the order top-left, top-right, bottom-right, bottom-left,
        /// as OrderPoints returns them. The output takes the shorter of each pair of opposite
        /// sides, so widths 400 and 380 with heights 600 and 590 give a 380x590 crop before any
        /// customWidth scaling.
        /// </summary>
        public static Bitmap Crop(Bitmap srcImg, PointF[] pts, int customWidth)
        {
            Mat src = new Mat(srcImg.Height, srcImg.Width, CvType.Cv8uc4);
            OpencvUtils.BitmapToMat(srcImg, src);
            Point p0 = ConvertToOpencvPoint(pts[0]);
            Point p1 = ConvertToOpencvPoint(pts[1]);
            Point p2 = ConvertToOpencvPoint(pts[2]);
            Point p3 = ConvertToOpencvPoint(pts[3]);
            double bottomWidth = Distance(p2, p3);
            double topWidth = Distance(p1, p0);
            double rightHeight = Distance(p1, p2);
            double leftHeight = Distance(p0, p3);

            double w0 = bottomWidth < topWidth ? bottomWidth : topWidth;
            double h0 = rightHeight < leftHeight ? rightHeight : leftHeight;
            Mat srcPt = new Mat(4, 1, CvType.Cv32fc2);
            Mat destPt = new Mat(4, 1, CvType.Cv32fc2);
            srcPt.Put(0, 0, new double[] { p0.X, p0.Y, p1.X, p1.Y, p2.X, p2.Y, p3.X, p3.Y });
            // Destination corners follow the source order, so the top-left maps to (0,0) and the
            // bottom-right to (w0-1, h0-1).
            destPt.Put(0, 0, new double[] { 0, 0, w0 - 1, 0, w0 - 1, h0 - 1, 0, h0 - 1 });
            Mat dst = new Mat((int)w0, (int)h0, CvType.Cv8uc1);

            // WarpPerspective sizes its output from the Size argument, width w0 and height h0,
            // matching the bitmap created below.
            Imgproc.WarpPerspective(src, dst, Imgproc.GetPerspectiveTransform(srcPt, destPt), new Size(w0, h0));
            var dsize = dst.Size();
            // RGB_565 drops alpha and stores two bytes per pixel.
            Bitmap ret = Bitmap.CreateBitmap((int)w0, (int)h0, Bitmap.Config.Rgb565);
            OpencvUtils.MatToBitmap(dst, ret);
            DisposeMat(dst);
            DisposeMat(src);
            DisposeMat(srcPt);
            DisposeMat(destPt);
            dsize.Dispose();
            if ((int)Build.VERSION.SdkInt > 15)
            {
                System.GC.Collect();
            }
            // With customWidth set, the crop is rescaled keeping aspect ratio and the unscaled
            // bitmap is recycled; 380x590 with customWidth 190 gives 190x295.
            if (customWidth > 0)
            {
                var ret1 = Bitmap.CreateScaledBitmap(ret, customWidth, (int)(ret.Height*(float)customWidth/ret.Width), false);
                DisposeImage(ret);
                return ret1;
            }
            return ret;
        }
  
        /// <summary>
        /// Returns (score, corners). Detection.Detect may return more than four points; the first
        /// four seed the corners and each extra point i is averaged into slot i % 4. A result that
        /// survives ordering and validation is scored against the previous detection and stored.
        /// With no valid result and useLast set, the stored corners and score are returned instead,
        /// and exceptions are logged.
        /// </summary>
        public static Task<Tuple<double, List<PointF>>> DetectImage(Bitmap image, bool useLast=false)
        {
            return Task.Run(() =>
            {
                var result = new List<PointF>();
                var score = 0d;
                var res = false;
                try
                {
                    DebugLogger.Watch("ImageProcessingService_Detect",()=> result = Detection.Detect(image));
                    if (result.Count >= 4)
                    {
                        var arr = result.Take(4).ToArray();
                        for(int i = 4; i < result.Count; i++)
                        {
                            var idx = i % 4;
                            // Merging is pairwise, not an equal mean: points 0, 4 and 8 end up
                            // weighted 1/4, 1/4 and 1/2.
                            arr[idx] = Merge(arr[idx], result[i]);
                        }
                        result.Clear();
                        // Two points in the same quadrant write one slot and leave another null;
                        // CheckValid then rejects the set because Distance returns 0 for null.
                        var arr1 = OrderPoints(arr, image.Width, image.Height);
                        res = CheckValid(arr1);
                        if (res)
                            result.AddRange(arr1);
                    }
                    // This branch also covers one to three returned points, which come back
                    // unchanged with score 0 unless the fallback replaces them; four or more
                    // points that fail validation leave an empty list.
                    if (result == null || result.Count == 0 || !res)
                    {
                        if (useLast && lastDetected != null)
                        {
                            result = lastDetected;
                            score = lastScore;
                            logger.D("Detection", "no document found, use lastDetected insteads of.");
                            lastUsed++;
                        }
                    }
                    else
                    {
                        lastUsed = 0;
                        if (lastDetected != null)
                        {
                            // The first successful detection has no predecessor, so its score
                            // stays 0.
                            score = DetectionScore.ComputeScore(result, lastDetected, image.Width, image.Height);
                        }
                        lastDetected = result;
                        lastScore = score;
                    }
                }
                catch (System.Exception ex)
                {
                    logger.E("Detect image", ex);
                }
                return new Tuple<double, List<PointF>>(score, result);
            });
        }
        /// <summary>
        /// Accepts ordered corners only when every side is longer than 0.1, both width-to-height
        /// ratios stay below HWR + eps, and the corners at indices 1, 2 and 3 have |cos| at most
        /// 0.13, roughly 82.5° to 97.5°.
        /// </summary>
        static bool CheckValid(PointF[] arr)
        {
            var ret = false;
            var leftHeight = Distance(arr[0], arr[3]);
            var rightHeight = Distance(arr[1], arr[2]);
            var topWidth = Distance(arr[0], arr[1]);
            var bottomWidth = Distance(arr[2], arr[3]);
            if(topWidth<=0.1 || bottomWidth <=0.1 || leftHeight <=0.1 || rightHeight <= 0.1)
            {
                return false;
            }
            // For top width 300 and left height 400, 0.75 - 1.4 is negative and passes; a ratio of
            // 1.6 fails.
            ret = (topWidth/leftHeight-HWR <eps && bottomWidth/rightHeight-HWR <eps);
            if (ret)
            {
                double max_cos = 0;
                // i runs 2, 3, 4, measuring the angle at arr[1], arr[2] and arr[3]; i % 4 wraps
                // the last check's far point back to arr[0].
                for (int i = 2; i < 5; i++)
                {
                    double cos = Math.Abs(angle(arr[i % 4], arr[i - 2], arr[i - 1]));
                    max_cos = Math.Max(max_cos, cos);
                }
                ret = max_cos <= 0.13;
            }
            return ret;
        }

        /// <summary>
        /// Returns null when the asset cannot be opened or read; an undecodable stream also yields
        /// null from DecodeStream.
        /// </summary>
        public static Bitmap LoadBitmapFromAssert(Context ctx, string fn)
        {
            Bitmap bmp = null;
            try
            {
                using (Stream st = ctx.Assets.Open(fn))
                {
                    bmp = BitmapFactory.DecodeStream(st);
                }
            }
            catch (IOException)
            {
            }
            return bmp;
        }

        /// <summary>
        /// Opens the stream twice: the first pass reads only the dimensions, the second decodes
        /// with a power-of-two sample size. Returns null on IOException.
        /// </summary>
        public static Bitmap LoadBitmapFromUri(Context ctx, Android.Net.Uri uri, int width = 800)
        {
            Bitmap bmp = null;
            int w = width < 0 ? 1024 : width;
            // Desired width of image. Height is scaled to maintain image aspect ratio.
            int inSampleSize = 1;
            try
            {
                // Decode image size (doesn't allocate memory for full image).
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                using (Stream st = ctx.ContentResolver.OpenInputStream(uri))
                {
                    BitmapFactory.DecodeStream(st, null, options);
                    int outWidth = options.OutWidth;
                    int outHeight = options.OutHeight;
                    while (true)
                    {
                        // Halving continues only while both halved sides stay at least w; a
                        // 4000x3000 image with w 800 stops at 2000x1500, so inSampleSize is 2.
                        if (outWidth / 2 < w || outHeight / 2 < w)
                            break;
                        outWidth /= 2;
                        outHeight /= 2;
                        inSampleSize *= 2;
                    }

                }

                // Decode in sample size.
                using (Stream st = ctx.ContentResolver.OpenInputStream(uri))
                {
                    BitmapFactory.Options sampleOptions = new BitmapFactory.Options();
                    sampleOptions.InSampleSize = inSampleSize;
                    bmp = BitmapFactory.DecodeStream(st, null, sampleOptions);
                    options.Dispose();
                    sampleOptions.Dispose();
                }

            }
            catch (IOException)
            {
            }
            return bmp;
        }

        /// <summary>
        /// Decrypts the whole file into memory and decodes it; this reads the files BitmapToObject
        /// writes.
        /// </summary>
        internal static Bitmap ReadEncryptedBitmap(string path)
        {
            var buffer = deviceUtils.DecryptFile(path);
            return BitmapFactory.DecodeByteArray(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// CreateBitmap with a rotation matrix returns a new bitmap sized to the rotated bounds, so
        /// 90° swaps width and height; bmp itself is left untouched.
        /// </summary>
        internal static Bitmap Rotate(Bitmap bmp, int degree)
        {
            Matrix m = new Matrix();
            m.PostRotate(degree);
            var rotatedBitmap = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, m, true);
            m.Dispose();
            return rotatedBitmap;
        }

        private static Point ConvertToOpencvPoint(PointF p)
        {
            return new Point((double)p.X, (double)p.Y);
        }

        /// <summary>
        /// Stretches to the exact size without keeping aspect ratio and returns JPEG bytes at
        /// quality 100; the source bitmap is not recycled.
        /// </summary>
        public static byte[] CreateThumbnail(Bitmap bmp, int thumbnailWidth, int thumbnailHeight)
        {
            Bitmap bmp1 = Bitmap.CreateScaledBitmap(bmp, thumbnailWidth, thumbnailHeight, true);
            var codeBytes = BitmapToBuffer(bmp1, CompressFormat.Jpeg, 100);
            DisposeImage(bmp1);
            return codeBytes;
        }

        public static void DisposeImage(Bitmap bmp)
        {
            if (bmp != null)
            {
                // Recycle runs only while the bitmap is live, not yet recycled.
                if (bmp.Handle!=IntPtr.Zero && !bmp.IsRecycled)
                    bmp.Recycle();
                bmp.Dispose();
                bmp = null;
            }
        }

        public static void SaveBitmapIntoMediaStore(Bitmap image, string title, string description)
        {
        }

        /// <summary>
        /// Compresses into memory first, then either hands the bytes to deviceUtils for encryption
        /// at fullpath or writes them as they are. Failures are logged as warnings and not thrown,
        /// so the caller cannot tell whether the file was written.
        /// </summary>
        public static void SaveBitmapToFile(string fullpath, Bitmap image, CompressFormat format, int quality = 70, bool encrypt = true)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    image.Compress(format, quality, ms);
                    if (encrypt)
                        deviceUtils.EncryptFile(fullpath, ms.ToArray());
                    else
                        File.WriteAllBytes(fullpath, ms.ToArray());
                }
                catch (System.Exception ex)
                {
                    logger.W("SaveImage", ex);
                }
                System.GC.Collect();
            }
        }
        /// <summary>
        /// The width is always maxwidth and the height keeps the aspect ratio.
        /// </summary>
        public static Bitmap Scale(Bitmap bmp, int maxwidth)
        {
            float ratio = (float)maxwidth / (float)bmp.Width;
            // A maxwidth above the source width enlarges the image; 1000x800 with maxwidth 500
            // gives 500x400.
            return Bitmap.CreateScaledBitmap(bmp, maxwidth, (int)(ratio * bmp.Height), true);
        }

        /// <summary>
        /// Returns PNG bytes of a black-and-white version of the bitmap.
        /// </summary>
        internal static byte[] Threshold(Bitmap srcImg)
        {
            Mat src = new Mat(srcImg.Height, srcImg.Width, CvType.Cv8uc4);
            OpencvUtils.BitmapToMat(srcImg, src);
            Mat gray = new Mat(srcImg.Height, srcImg.Width, CvType.Cv8uc1);
            Imgproc.CvtColor(src, gray, Imgproc.ColorRgba2gray);
            // With ThreshOtsu the threshold argument 0 is ignored and Otsu's method picks the
            // cutoff from the histogram; pixels above it become 255, the rest 0.
            Imgproc.Threshold(gray, gray, 0, 255, Imgproc.ThreshOtsu);
            Bitmap ret = Bitmap.CreateBitmap(srcImg.Width, srcImg.Height, Bitmap.Config.Rgb565);
            OpencvUtils.MatToBitmap(gray, ret);
            src.Release();
            gray.Release();
            src.Dispose();
            gray.Dispose();
            var ms = new System.IO.MemoryStream();
            ret.Compress(CompressFormat.Png, 100, ms);
            var r = ms.ToArray();
            ms.Dispose();
            DisposeImage(ret);
            return r;
        }
        /// <summary>
        /// Cosine of the angle at pt0 between the rays to pt1 and pt2; the 1e-10 keeps the division
        /// finite when two points coincide.
        /// </summary>
        static double angle(PointF pt1, PointF pt2, PointF pt0)
        {
            double dx1 = pt1.X - pt0.X;
            double dy1 = pt1.Y - pt0.Y;
            double dx2 = pt2.X - pt0.X;
            double dy2 = pt2.Y - pt0.Y;
            return (dx1 * dx2 + dy1 * dy2) / Math.Sqrt((dx1 * dx1 + dy1 * dy1) * (dx2 * dx2 + dy2 * dy2) + 1e-10);
        }
        private static double Distance(PointF a, PointF b)
        {
            // Null points measure as 0, which CheckValid treats as a degenerate side.
            if (a == null || b == null)
                return 0d;
            double dd1 = a.X - b.X;
            double dd2 = a.Y - b.Y;
            return Math.Sqrt((dd1 * dd1) + (dd2 * dd2));
        }
        private static double Distance(Point a, Point b)
        {
            if (a == null || b == null)
                return 0d;
            var dd1 = a.X - b.X;
            var dd2 = a.Y - b.Y;
            return Math.Sqrt((dd1 * dd1) + (dd2 * dd2));
        }
        private static PointF Merge(PointF a, PointF b)
        {
            return new PointF((a.X + b.X) * 0.5f, (a.Y + b.Y) * 0.5f);
        }
        /// <summary>
        /// Assigns each point a slot by the quadrant it lies in: 0 top-left, 1 top-right, 2
        /// bottom-right, 3 bottom-left, split at half width and height. Points on the center lines
        /// go right or down.
        /// </summary>
        private static PointF[] OrderPoints(PointF[] ar, int width, int height)
        {
            int w_2 = width >> 1;
            int h_2 = height >> 1;
            PointF[] ret = new PointF[4];
            int idx = 0;
            for (int i = 0; i < 4; i++)
            {
                if (ar[i].X < w_2)
                {
                    if (ar[i].Y < h_2)
                    {
                        idx = 0;
                    }
                    else
                    {
                        idx = 3;
                    }
                }
                else
                {
                    if (ar[i].Y < h_2)
                    {
                        idx = 1;
                    }
                    else
                    {
                        idx = 2;
                    }
                }
                ret[idx] = ar[i];
            }
            return ret;
        }
        static double Sqr(double x)
        {
            return x * x;
        }
        #region IImageProcessService
        /// <summary>
        /// Each IImageProcessService operation decodes the input bytes, builds a new bitmap through
        /// a color filter or rotation, returns JPEG bytes at quality 100 and recycles both bitmaps.
        /// </summary>
        public Task<object> Brightness(object input, bool inline)
        {
            return Task.Run<object>(()=> {
                Bitmap bmp = ObjectToBitmap(input);
                // The fifth ColorMatrix column is added in 0–255 channel units, so an offset of
                // 0.5 shifts each channel by half a level.
                ColorMatrix cm = CreateCMContrastBrightness(1, 0.5f);
                var ret = ApplyColorMatrix(bmp, cm);
                var buffer = BitmapToBuffer(ret, CompressFormat.Jpeg, 100);
                DisposeImage(bmp);
                DisposeImage(ret);
                return buffer;
            });
            
        }
        public Task<object> Rotate(object input, double angle, bool inline)
        {
            return Task.Run<object>(() => {
                Bitmap bmp = ObjectToBitmap(input);
                // The angle is truncated to whole degrees: 90.7 rotates by 90.
                var ret = Rotate(bmp, (int)angle);
                var buffer = BitmapToBuffer(ret, CompressFormat.Jpeg, 100);
                DisposeImage(bmp);
                DisposeImage(ret);
                return buffer;
            });
        }
        public Task<object> Gray(object input, bool inline)
        {
            return Task.Run<object>(() => {
                Bitmap bmp = ObjectToBitmap(input);
                ColorMatrix cm = CreateCMGray();
                var ret = ApplyColorMatrix(bmp, cm);
                var buffer = BitmapToBuffer(ret, CompressFormat.Jpeg, 100);
                DisposeImage(bmp);
                DisposeImage(ret);
                return buffer;
            });
        }
        public Task<object> MonoEffect(object buffer, bool inline)
        {
            return Gray(buffer, inline);
        }
        /// <summary>
        /// Raises the contrast by half, without a brightness offset.
        /// </summary>
        public Task<object> Contrast(object buffer, bool inline)
        {
            return Task.Run<object>(()=> {
                Bitmap bmp = ObjectToBitmap(buffer);
                ColorMatrix cm1 = CreateCMContrastBrightness(1.5f, 0);
                var ret = ApplyColorMatrix(bmp, cm1);
                var buffer1 = BitmapToBuffer(ret, CompressFormat.Jpeg, 100);
                DisposeImage(bmp);
                DisposeImage(ret);
                return buffer1;
            });
            
        }
        public Task<object> ABC(object buffer, bool inline)
        {
            return Task.Run<object>(() => {
                Bitmap bmp = ObjectToBitmap(buffer);
                // Scales each channel by 1.5, then adds 0.7, clamped at 255: a channel of 100
                // becomes 150.7, and one of 200 saturates.
                ColorMatrix cm = CreateCMContrastBrightness(1.5f, 0.7f);
                var ret = ApplyColorMatrix(bmp, cm);
                var buffer1 = BitmapToBuffer(ret, CompressFormat.Jpeg, 100);
                DisposeImage(bmp);
                DisposeImage(ret);
                return buffer1;
            });
        }
        public Task<object> AWB(object buffer, bool inline)
        {
            throw new NotSupportedException();
        }

        public Task<object> MoreHighlights(object buffer, bool inline)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Only byte arrays are accepted; any other input reaches BufferToBitmap as null.
        /// </summary>
        private Bitmap ObjectToBitmap(object buffer)
        {
            return BufferToBitmap(buffer as byte[]);
        }
        private static ColorMatrix CreateCMContrastBrightness(float contrast, float brightness)
        {
            return new ColorMatrix(new float[]
            {
                contrast, 0, 0, 0, brightness,
                0, contrast, 0, 0, brightness,
                0, 0, contrast, 0, brightness,
                0, 0, 0, 1, 0
            });
        }
        static ColorMatrix CreateCMGray()
        {
            ColorMatrix m = new ColorMatrix();
            // Saturation 0 writes each pixel's luminance into all three channels.
            m.SetSaturation(0);
            return m;
        }
        /// <summary>
        /// Draws bmp into a new bitmap of the same size and config through the color filter; the
        /// caller owns and must recycle both.
        /// </summary>
        private static Bitmap ApplyColorMatrix(Bitmap bmp, ColorMatrix cm)
        {
            var ret = Bitmap.CreateBitmap(bmp.Width, bmp.Height, bmp.GetConfig());
            using (var canvas = new Canvas(ret))
            using (var paint = new Paint())
            {
                paint.SetColorFilter(new ColorMatrixColorFilter(cm));
                canvas.DrawBitmap(bmp, 0, 0, paint);
            }
            return ret;
        }

        /// <summary>
        /// Returns base64 PNG of the image scaled to width with aspect kept, or an empty string
        /// when the bytes cannot be decoded.
        /// </summary>
        public string CreateThumbnail(byte[] buffer,int width)
        {
            var ret = string.Empty;
            var bmp = BufferToBitmap(buffer);
            if (bmp != null)
            {
                var bmp1 = Scale(bmp, width);
                ret = Convert.ToBase64String(BitmapToBuffer(bmp1, CompressFormat.Png, 100));
                DisposeImage(bmp);
                DisposeImage(bmp1);
            }
            return ret;
        }
        #endregion
    }

}
