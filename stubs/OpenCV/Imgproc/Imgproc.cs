// Stands in for Org.Opencv.Imgproc.Imgproc (OpenCV's Java binding), handed on to OpenCvSharp.
using Org.Opencv.Core;
using Cv = OpenCvSharp;

namespace Org.Opencv.Imgproc
{
    /// <summary>
    /// Hands each call to OpenCvSharp's Cv2 on the wrapped mats; unlike OpenCV's Java Imgproc, only
    /// these overloads and three constants exist.
    /// </summary>
    public static class Imgproc
    {
        public const int ColorRgba2gray = (int)Cv.ColorConversionCodes.RGBA2GRAY;
        public const int ColorRgb2hsvFull = (int)Cv.ColorConversionCodes.RGB2HSV_FULL;
        public const int ThreshOtsu = (int)Cv.ThresholdTypes.Otsu;

        public static void CvtColor(Mat src, Mat dst, int code) { Cv.Cv2.CvtColor(src.M, dst.M, (Cv.ColorConversionCodes)code); }

        public static void Resize(Mat src, Mat dst, Size dsize) { Cv.Cv2.Resize(src.M, dst.M, dsize.ToCv()); }

        public static void GaussianBlur(Mat src, Mat dst, Size ksize, double sigmaX) { Cv.Cv2.GaussianBlur(src.M, dst.M, ksize.ToCv(), sigmaX); }

        public static void Laplacian(Mat src, Mat dst, int ddepth) { Cv.Cv2.Laplacian(src.M, dst.M, ddepth); }

        public static double Threshold(Mat src, Mat dst, double thresh, double maxval, int type)
        {
            return Cv.Cv2.Threshold(src.M, dst.M, thresh, maxval, (Cv.ThresholdTypes)type);
        }

        public static Mat GetPerspectiveTransform(Mat src, Mat dst) { return new Mat(Cv.Cv2.GetPerspectiveTransform(src.M, dst.M)); }

        public static void WarpPerspective(Mat src, Mat dst, Mat M, Size dsize) { Cv.Cv2.WarpPerspective(src.M, dst.M, M.M, dsize.ToCv()); }
    }
}
