/*
 * Finds four corner points of a region in a photo, and separately sharpens bitmaps. Detect
 * converts the bitmap to full-range HSV and averages a center square and four corner squares to
 * get reference colors. It then shrinks the HSV image and hands each quarter-size corner region,
 * with its reference color, to FindPoint. FindPoint splits the region's pixels at the midpoint of
 * the two references, counts matches per column and row, and scans outward from the inner side for
 * three columns and rows with few matches. Detect shifts the results into whole-image coordinates
 * and scales them back to source pixels, using static ScaleFactor and scale set on its first call.
 */
using Android.Graphics;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Logging;
using Org.Opencv.Android;
using Org.Opencv.Core;
using Org.Opencv.Imgproc;
using System;
using System.Collections.Generic;
using System.Linq;
using Bitmap = Android.Graphics.Bitmap;
using OpencvUtils = Org.Opencv.Android.Utils;

namespace CyneZo.Framework.Mobile.Droid.Services.Image
{
    public class Detection
    {
        private static string LogCate = typeof(Detection).Name;

        /// <summary>
        /// 缩小倍数
        /// </summary>
        static int ScaleFactor = 1;
        /// <summary>
        /// Reciprocal of ScaleFactor: sizes are multiplied by it to shrink the HSV image, and found
        /// points are divided by it to return source pixels.
        /// </summary>
        static float scale = 1;
        static DeviceHardware hardware;
        static LoggingService logger = LoggingService.Instance;
        public static List<PointF> Detect(Android.Graphics.Bitmap src)
        {
            if (hardware == null)
            {
                hardware = ServiceRepository.GetService<IDeviceUtils>().Hardware;
            }
            logger.D(LogCate, $"DetectImage", src);
            //获取原图大小
            int srcWidth = src.Width;
            int srcHeight = src.Height;
            Mat matSrc = new Mat(new Size(srcHeight, srcWidth), CvType.Cv8uc4);
            //将原图转成matsrc
            OpencvUtils.BitmapToMat(src, matSrc);
            //取图片宽高的1/16，用于后面样本图用
            int sampleWidth = srcWidth >> 4;
            // Only the first call sets the factor. After that ScaleFactor is 4 or 10 and this
            // branch is skipped, so later images reuse it whatever their width. E.g. a first image
            // 400 wide gives 4 (scale 0.25), and a later 2000-wide image is also shrunk by 4.
            if (ScaleFactor <= 1)
            {

                ScaleFactor = srcWidth <= 512 ? 4 : 10;
                scale = 1f / ScaleFactor;
            }
            Mat matHsv = new Mat(new Size(srcHeight, srcWidth), CvType.Cv8uc3);
            Imgproc.CvtColor(matSrc, matHsv, Imgproc.ColorRgb2hsvFull);


            Mat matDsc = new Mat(new Size(srcWidth * scale, srcHeight * scale), CvType.Cv8uc3);
            Imgproc.Resize(matHsv, matDsc, matDsc.Size());




            Scalar[] colors = new Scalar[4];
            //求图像中心点坐标
            int cX = srcWidth >> 1;
            int cY = srcHeight >> 1;
            // Reference colors come from the full-size HSV image: a square of side 2*sampleWidth
            // around the center for the target region, and a sampleWidth square in each corner for
            // the nearby background. For a 1024-wide image, sampleWidth is 64.
            Scalar gMean = Core.Mean(matHsv.Submat(cY - sampleWidth, cY + sampleWidth, cX - sampleWidth, cX + sampleWidth));
            colors[0] = Core.Mean(matHsv.Submat(0, sampleWidth, 0, sampleWidth));
            colors[1] = Core.Mean(matHsv.Submat(0, sampleWidth, srcWidth - sampleWidth, srcWidth - 1));
            colors[2] = Core.Mean(matHsv.Submat(srcHeight - sampleWidth, srcHeight - 1, 0, sampleWidth));
            colors[3] = Core.Mean(matHsv.Submat(srcHeight - sampleWidth, srcHeight - 1, srcWidth - sampleWidth, srcWidth - 1));


            float p = 4;
            // Each corner search covers a quarter of the shrunk image's rows and columns,
            // truncated; heigth2 and width2 are where the bottom and right quarters start.
            int height = (int)(matDsc.Rows() / p);
            int heigth2 = matDsc.Rows() - height;
            int width = (int)(matDsc.Cols() / p);
            int width2 = matDsc.Cols() - width;
            try
            {
                int block = 1;
                // The direction argument tells FindPoint which corner this is, so that it scans
                // from the side facing the image center; the colors index matches it.
                PointF topLeft = FindPoint(matDsc.Submat(0, height, 0, width), block, 0, gMean, colors[0]);

                PointF topRight = FindPoint(matDsc.Submat(0, height, width2, matDsc.Cols()), block, 1, gMean, colors[1]);
                PointF bottomLeft = FindPoint(matDsc.Submat(heigth2, matDsc.Rows(), 0, width), block, 2, gMean, colors[2]);
                PointF bottomRight = FindPoint(matDsc.Submat(heigth2, matDsc.Rows(), width2, matDsc.Cols()), block, 3, gMean, colors[3]);

                // FindPoint returns coordinates relative to its submatrix, so right and bottom
                // results are shifted by their start offsets. Points come back clockwise from
                // top-left.
                topRight.X = topRight.X + width2;
                bottomRight.X = bottomRight.X + width2;
                bottomLeft.Y = bottomLeft.Y + heigth2;
                bottomRight.Y = bottomRight.Y + heigth2;
                return new List<PointF>() { topLeft, topRight, bottomRight, bottomLeft }.Select(pt =>
                {
                    // E.g. with factor 10, a point at (12, 30) in the shrunk image becomes (120,
                    // 300).
                    return new PointF(pt.X / scale, pt.Y / scale);
                }).ToList();
            }
            catch (Exception)
            {
            }
            finally
            {

                // Runs on success and failure alike. If anything above throws, such as Average
                // over an empty quarter, the catch swallows it and the method returns null.
                matDsc.Release();
                matSrc.Release();
                matHsv.Release();
            }
            return null;
        }

        public static Bitmap Enhence(Android.Graphics.Bitmap src)
        {
            Mat image = new Mat(new Size(src.Height, src.Width), CvType.Cv8uc4);
            // A new bitmap receives the result, so src's pixels are not written (CreateBitmap(src)
            // may hand back src itself).
            Android.Graphics.Bitmap result = Android.Graphics.Bitmap.CreateBitmap(src.Width, src.Height, Android.Graphics.Bitmap.Config.Argb8888);
            OpencvUtils.BitmapToMat(src, image);
            Mat blurred = new Mat(new Size(src.Height, src.Width), CvType.Cv8uc4);
            // An unsharp mask: the sigma-3 blur is subtracted at half weight from 1.5 times the
            // original. ConvertTo then scales by 1.2 and adds 5, saturating to 8 bits.
            Imgproc.GaussianBlur(image, blurred, new Size(0, 0), 3);
            Core.AddWeighted(image, 1.5, blurred, -0.5, 0, blurred);
            blurred.ConvertTo(image, -1, 1.2, 5);
            OpencvUtils.MatToBitmap(image, result);
            image.Release();
            blurred.Release();

            return result;
        }
        /// <summary>
        /// blackCols and blackRows count, per column and row, the pixels on the center color's side
        /// of the threshold. A coordinate with no qualifying column or row stays 0.
        /// </summary>
        private static PointF FindPoint(Mat img, int blockSize, int direction, Scalar gmean, Scalar tmean)
        {
            int rows = img.Rows();
            int cols = img.Cols();
            int scansRows = rows;
            int scansCols = cols;
            int[] blackCols = new int[scansCols];
            int[] blackRows = new int[scansRows];
            var channel = 0;
            // When the corner sample's value channel is below 50, comparisons use value instead of
            // hue.
            if (tmean.Val[2] < 50)
            {
                channel = 2;
            }
            var threshold = (gmean.Val[channel] + tmean.Val[channel]) / 2;
            // Pixels on the center color's side of the midpoint score 1. E.g. center hue 100 and
            // corner hue 20 give threshold 60 and belowValue 0, so a pixel of hue 90 scores 1.
            int belowValue = gmean.Val[channel] > threshold ? 0 : 1;

            int aboveValue = (belowValue == 1) ? 0 : 1;

            int val = 0;
            int u;
            int index, cur, next, next2, k;
            double avgMin, avgNumber;
            int first;
            int second;
            int pointX;
            int pointY;
            for (int i = 0; i < scansRows; i++)
            {
                for (int j = 0; j < scansCols; j++)
                {
                    try
                    {
                        val = (int)img.Get(i, j)[channel] < threshold ? belowValue : aboveValue;
                        blackCols[j] += val;
                        blackRows[i] += val;
                    }
                    catch (Exception)
                    {
                    }

                }


            }
            pointX = 0;
            pointY = 0;
            // Even directions (left corners) start at the last column and walk toward 0, while odd
            // ones start at 0 and walk right. next and next2 are the two following columns,
            // clamped to the array.
            u = ((direction % 2 == 0) ? -1 : 1);
            // E.g. left-corner counts [0,0,1,8,9]: avgMin ≈ 0.73 and the average is 3.6, so Near
            // accepts 0 to 1.47. Columns 4 and 3 are above average; column 2 and columns 1 and 0
            // all qualify, so pointX is 2.
            avgMin = blackCols.OrderBy(x => x).Take(3).Average() + 0.4;
            avgNumber = blackCols.Average();
            index = ((direction % 2 == 0) ? cols - 1 : 0);
            avgMin = Math.Max(avgMin, avgNumber / 10);
            for (var i = 0; i < cols; i++)
            {
                cur = Math.Abs(i - index);
                next = Math.Min(blackCols.Length - 1, cur + u);
                next2 = Math.Min(blackCols.Length - 1, cur + u + u);
                next = Math.Max(0, next);
                next2 = Math.Max(0, next2);

                k = blackCols[cur];


                if (k < avgNumber)
                {
                    first = blackCols[next];
                    second = blackCols[next2];
                    if (Near(k, avgMin) && Near(first, avgMin) && Near(second, avgMin))
                    {
                        pointX = cur * blockSize;
                        break;
                    }
                }
            }
            // Top corners scan rows upward from the bottom row, and bottom corners scan downward
            // from row 0.
            index = (direction < 2) ? rows - 1 : 0;
            u = ((direction < 2) ? -1 : 1);
            avgMin = blackRows.OrderBy(x => x).Take(3).Average() + 0.4;
            avgNumber = blackRows.Average();


            avgMin = Math.Max(avgMin, avgNumber / 10);

            for (var i = 0; i < rows; i++)
            {
                try
                {
                    cur = Math.Abs(i - index);
                    next = Math.Min(blackRows.Length - 1, cur + u);
                    next2 = Math.Min(blackRows.Length - 1, cur + u + u);

                    next = Math.Max(0, next);
                    next2 = Math.Max(0, next2);
                    k = blackRows[cur];
                    if (k < avgNumber)
                    {
                        first = blackRows[next];
                        second = blackRows[next2];
                        if (Near(k, avgMin) && Near(first, avgMin) && Near(second, avgMin))
                        {
                            pointY = cur * blockSize;
                            break;
                        }
                    }

                }
                catch (Exception)
                {

                }
            }
            return new PointF(pointX, pointY);
        }

        private static bool Near(int v, double min)
        {
            // True when v lies between 0 and 2*min, for a non-negative min.
            return Math.Abs(v - min) <= min;
        }
    }
}
