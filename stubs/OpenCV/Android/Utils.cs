// Stands in for Org.Opencv.Android.Utils (OpenCV's Java binding): Bitmap <-> RGBA Mat by pixel copy.
using System;
using Org.Opencv.Core;
using SkiaSharp;
using Cv = OpenCvSharp;
using Bitmap = global::Android.Graphics.Bitmap;

namespace Org.Opencv.Android
{
    public static class Utils
    {
        // Gives mat the bitmap's size as CV_8UC4 and fills it with its pixels, RGBA (alpha premultiplied, as Android holds them).
        public static void BitmapToMat(Bitmap bmp, Mat mat)
        {
            mat.M.Create(bmp.Height, bmp.Width, Cv.MatType.CV_8UC4);
            using (var px = bmp.SKBitmap.PeekPixels())
                px.ReadPixels(new SKImageInfo(bmp.Width, bmp.Height, SKColorType.Rgba8888, SKAlphaType.Premul), mat.M.Data, (int)mat.M.Step());
        }

        // mat (CV_8UC1 gray, CV_8UC3 RGB or CV_8UC4 RGBA) must have the bitmap's size; its pixels replace the bitmap's.
        public static void MatToBitmap(Mat mat, Bitmap bmp)
        {
            var m = mat.M;
            if (m.Rows != bmp.Height || m.Cols != bmp.Width)
                throw new ArgumentException("Mat and Bitmap sizes differ");
            using (var rgba = new Cv.Mat())
            {
                if (m.Channels() == 4)
                    m.CopyTo(rgba);
                else
                    Cv.Cv2.CvtColor(m, rgba, m.Channels() == 1 ? Cv.ColorConversionCodes.GRAY2RGBA : Cv.ColorConversionCodes.RGB2RGBA);
                using (var src = new SKPixmap(new SKImageInfo(m.Cols, m.Rows, SKColorType.Rgba8888, SKAlphaType.Premul), rgba.Data, (int)rgba.Step()))
                using (var dst = bmp.SKBitmap.PeekPixels())
                    src.ReadPixels(dst);
            }
            bmp.SKBitmap.NotifyPixelsChanged();
        }
    }
}
