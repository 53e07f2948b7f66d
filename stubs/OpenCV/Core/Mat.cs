// Stands in for Org.Opencv.Core.Mat and MatOfDouble (OpenCV's Java binding): an OpenCvSharp Mat underneath.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Cv = OpenCvSharp;

namespace Org.Opencv.Core
{
    public class Mat : Java.Lang.Object
    {
        internal Cv.Mat M;

        internal Mat(Cv.Mat m) { M = m; }
        public Mat() : this(new Cv.Mat()) { }
        public Mat(int rows, int cols, int type) : this(new Cv.Mat(rows, cols, type)) { }
        public Mat(Size size, int type) : this((int)size.Height, (int)size.Width, type) { }

        public int Rows() { return M.Rows; }
        public int Cols() { return M.Cols; }
        public Size Size() { return new Size(M.Cols, M.Rows); }
        public long Total() { return M.Total(); }
        public long ElemSize() { return M.ElemSize(); }

        public Mat Submat(int rowStart, int rowEnd, int colStart, int colEnd)
        {
            return new Mat(M.SubMat(rowStart, rowEnd, colStart, colEnd));
        }

        public void ConvertTo(Mat m, int rtype, double alpha, double beta) { M.ConvertTo(m.M, rtype, alpha, beta); }

        // The element's channel values, whatever the depth.
        public double[] Get(int row, int col)
        {
            using (var px = new Cv.Mat(M, new Cv.Rect(col, row, 1, 1)))
            {
                var s = Cv.Cv2.Mean(px);
                return new[] { s.Val0, s.Val1, s.Val2, s.Val3 }.Take(M.Channels()).ToArray();
            }
        }

        // Copies bytes from (row, col) on, as many as fit; returns the count.
        public int Get(int row, int col, byte[] data)
        {
            int n = (int)Math.Min(data.Length, M.Total() * M.ElemSize() - (row * M.Step() + col * M.ElemSize()));
            Marshal.Copy(M.Ptr(row, col), data, 0, n);
            return n;
        }

        // Writes the values from (row, col) on, converted to the Mat's depth; returns the count of bytes written.
        public int Put(int row, int col, params double[] data)
        {
            using (var d = Cv.Mat.FromArray(data))
            using (var c = new Cv.Mat())
            {
                d.ConvertTo(c, M.Depth());
                int n = (int)Math.Min(c.Total() * c.ElemSize(), M.Total() * M.ElemSize() - (row * M.Step() + col * M.ElemSize()));
                var b = new byte[n];
                Marshal.Copy(c.Data, b, 0, n);
                Marshal.Copy(b, 0, M.Ptr(row, col), n);
                return n;
            }
        }

        public void Release() { M.Release(); }

        protected override void Dispose(bool disposing) { M.Dispose(); }
    }

    public class MatOfDouble : Mat
    {
        public double[] ToArray()
        {
            M.GetArray(out double[] a);
            return a;
        }
    }
}
