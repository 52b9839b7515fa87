using System;
using System.Collections.Generic;
using System.Drawing;

namespace Recognizer.Clustering
{
    /// <summary>
    /// Weighted sum of pairwise stroke features, looked up by the strokes' ManagedId. Every feature
    /// is scaled by the median stroke diagonal:
    ///   F2  closest points of the two strokes (ComputeDistances),
    ///   F3  closest end points (ComputeDistancesEndpoints),
    ///   F4  distance of the bounding box centres,
    ///   F5  difference of the bounding box diagonals,
    ///   F7  pen-up jump from the end of the earlier stroke to the start of the later one,
    ///   F9  gap between the bounding boxes (0 when they overlap),
    ///   F12 1 when the strokes are no spatial neighbours (boxes grown by 0.1 of their diagonal do
    ///       not meet), else 0,
    ///   F14 1 when neither centroid lies inside the other stroke's box, else 0.
    /// </summary>
    public class ComposedInterelementDistance : IInterelementDistance<Stroke>
    {
        public List<string> features;
        private Dictionary<string, double[,]> values = new Dictionary<string, double[,]>();
        private double[] weights;

        public ComposedInterelementDistance(Strokes strokes, List<string> featureSets)
        {
            features = featureSets;
            weights = new double[features.Count];
            for (int i = 0; i < weights.Length; i++)
                weights[i] = 1;

            double median = DiagramRecognizer.GetMedianDiagonal(strokes);
            if (median <= 0)
                median = 1;
            double ignored = 0;
            Func<double[,], double[,]> scaled = m =>
            {
                for (int i = 0; i < m.GetLength(0); i++)
                    for (int j = 0; j < m.GetLength(1); j++)
                        m[i, j] /= median;
                return m;
            };
            values["F2"] = scaled(DiagramRecognizer.ComputeDistances(strokes, ref ignored));
            values["F3"] = scaled(DiagramRecognizer.ComputeDistancesEndpoints(strokes));
            values["F4"] = Pairwise(strokes, (a, b) => new Point(Utils.CenterX(a.Bounds), Utils.CenterY(a.Bounds)).Distance(new Point(Utils.CenterX(b.Bounds), Utils.CenterY(b.Bounds))) / median);
            values["F5"] = Pairwise(strokes, (a, b) => Math.Abs(Utils.Diagonal(a.Bounds) - Utils.Diagonal(b.Bounds)) / median);
            values["F7"] = Pairwise(strokes, (a, b) => a[a.Length - 1].Distance(b[0]) / median);
            values["F9"] = Pairwise(strokes, (a, b) =>
            {
                RectangleF ra = a.Bounds, rb = b.Bounds;
                double dx = Math.Max(0, Math.Max(ra.Left - rb.Right, rb.Left - ra.Right));
                double dy = Math.Max(0, Math.Max(ra.Top - rb.Bottom, rb.Top - ra.Bottom));
                return Math.Sqrt(dx * dx + dy * dy) / median;
            });
            values["F12"] = Pairwise(strokes, (a, b) => new Strokes(a).IsSpatialNeighbours(b, 0.1) ? 0 : 1);
            values["F14"] = Pairwise(strokes, (a, b) => new Strokes(a).IsCentroidInside(b) || new Strokes(b).IsCentroidInside(a) ? 0 : 1);
        }

        /// <summary>
        /// weights[0] is the clustering threshold; weights[1 + i] weighs features[i].
        /// </summary>
        public void UpdateWeights(double[] weights, List<string> features)
        {
            this.features = features;
            this.weights = new double[features.Count];
            Array.Copy(weights, 1, this.weights, 0, features.Count);
        }

        public double Distance(Stroke a, Stroke b)
        {
            double distance = 0;
            for (int i = 0; i < features.Count; i++)
                distance += weights[i] * values[features[i]][a.ManagedId, b.ManagedId];
            return distance;
        }

        /// <summary>
        /// Feature of every pair of strokes, with the earlier stroke given first.
        /// </summary>
        private static double[,] Pairwise(Strokes strokes, Func<Stroke, Stroke, double> feature)
        {
            double[,] m = new double[strokes.Count, strokes.Count];
            for (int i = 0; i < strokes.Count; i++)
                for (int j = i + 1; j < strokes.Count; j++)
                {
                    m[i, j] = feature(strokes[i], strokes[j]);
                    m[j, i] = m[i, j];
                }
            return m;
        }
    }
}
