// Stands in for Org.Opencv.Core.Size, Scalar and Point (OpenCV's Java binding): plain values.
namespace Org.Opencv.Core
{
    /// <summary>
    /// Read-only values, unlike the settable public fields of OpenCV Java's classes; Scalar comes
    /// only from OpenCvSharp.
    /// </summary>
    public class Size : Java.Lang.Object
    {
        public double Width { get; }
        public double Height { get; }

        public Size(double width, double height) { Width = width; Height = height; }

        internal OpenCvSharp.Size ToCv() { return new OpenCvSharp.Size((int)Width, (int)Height); }
    }

    public class Scalar : Java.Lang.Object
    {
        public double[] Val { get; }

        internal Scalar(OpenCvSharp.Scalar s) { Val = new[] { s.Val0, s.Val1, s.Val2, s.Val3 }; }
    }

    public class Point : Java.Lang.Object
    {
        public double X { get; }
        public double Y { get; }

        public Point(double x, double y) { X = x; Y = y; }
    }
}
