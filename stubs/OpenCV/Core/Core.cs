// Stands in for Org.Opencv.Core.Core and CvType (OpenCV's Java binding), handed on to OpenCvSharp.
using Cv = OpenCvSharp;

namespace Org.Opencv.Core
{
    /// <summary>
    /// Forwards to OpenCvSharp's Cv2; only these few calls and type codes exist, unlike OpenCV's
    /// Java Core.
    /// </summary>
    public static class CvType
    {
        public static readonly int Cv8uc1 = (int)Cv.MatType.CV_8UC1;
        public static readonly int Cv8uc3 = (int)Cv.MatType.CV_8UC3;
        public static readonly int Cv8uc4 = (int)Cv.MatType.CV_8UC4;
        public static readonly int Cv32fc2 = (int)Cv.MatType.CV_32FC2;
        public static readonly int Cv64f = (int)Cv.MatType.CV_64F;
    }

    public static class Core
    {
        public static Scalar Mean(Mat src) { return new Scalar(Cv.Cv2.Mean(src.M)); }

        public static void MeanStdDev(Mat src, MatOfDouble mean, MatOfDouble stddev) { Cv.Cv2.MeanStdDev(src.M, mean.M, stddev.M); }

        public static void AddWeighted(Mat src1, double alpha, Mat src2, double beta, double gamma, Mat dst)
        {
            Cv.Cv2.AddWeighted(src1.M, alpha, src2.M, beta, gamma, dst.M);
        }
    }
}
