/*
 * Scores how steady a detected shape is against the previous detection. The largest distance
 * between paired corners is scaled by a factor taken from the image diagonal. A shape that has not
 * moved scores 1, and the score falls to 0 as the movement grows.
 */
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneZo.Framework.Mobile.SharedCode
{
    class DetectionScore
    {
        static double maxDistanceFactor = -1;

        internal static double ComputeScore(List<PointF> list, List<PointF> lastDetected, int width, int height)
        {
            var maxDistance = .0d;
            var vscore = 0d;
            // Computed once from the first call's size and kept for all later calls. For 720x960
            // the diagonal is 1200, so the factor is 4/(0.053·1200) ≈ 0.0629 and the score reaches
            // 0 at about 15.9 pixels of movement.
            if (maxDistanceFactor < 0)
                maxDistanceFactor = 4 / (0.053 * Distance(new PointF(), new PointF(width, height)));
            // Pairs corners by index only up to the shorter list. With an empty list the distance
            // stays 0 and the score is 1.
            for (int i = Math.Min(list.Count(), lastDetected.Count()), k = 0; k < i; k++)
            {
                maxDistance = Math.Max(maxDistance, Distance(list[k], lastDetected[k]));
            }
            // A NaN or infinite distance scores 0 instead of feeding the formula.
            if (double.IsNaN(maxDistance) || double.IsInfinity(maxDistance))
            {
                vscore = 0;
            }
            else
            {
                vscore = Math.Max(0, 1d - maxDistance * maxDistanceFactor);
            }
            return vscore;
        }

        /// <summary>
        /// Calulates distance between a and b.
        /// </summary>
        static double Distance(PointF a, PointF b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
