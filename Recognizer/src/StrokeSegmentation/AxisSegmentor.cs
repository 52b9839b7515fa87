/*
 * Finds candidate split points in a stroke: points that are an extreme in X and/or Y within a
 * window of halfNeighborhoodSize points on each side. Nearby candidate indices are grouped by
 * agglomerative clustering. The result is index 0 followed by the rounded mean index of each
 * cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Recognizer.Clustering;
using Recognizer.Distance.SetsDistance;
using Recognizer.Distance;

namespace Recognizer.StrokeSegmentation
{
    public class AxisSegmentor : IStrokeSegmentor
    {
        private bool useAxisX;
        private bool useAxisY;
        private int halfNeighborhoodSize;
        private IClusteringMethod<int> clusteringMethod;

        public AxisSegmentor(bool useAxisX, bool useAxisY, int halfNeighborhoodSize)
        {
            this.useAxisX = useAxisX;
            this.useAxisY = useAxisY;
            this.halfNeighborhoodSize = halfNeighborhoodSize;
            this.clusteringMethod = new AgglomerativeHierarchicalClustering<int>(
                    new ClosestElementsDistance<int>(new UniformDistance()), 1, halfNeighborhoodSize);
        }

        public IList<int> Segment(Stroke stroke)
        {
            List<int> points = new List<int>();

            Point[] pts = stroke.Points.ToArray();

            // The window must fit inside the stroke, so the first and last halfNeighborhoodSize
            // points are never candidates.
            for (int i = halfNeighborhoodSize; i < stroke.Length-halfNeighborhoodSize; i++)
            {
                bool isMin = true;
                bool isMax = true;
                bool isMay = true;
                bool isMan = true;

                // Ties do not clear a flag, so in a flat run every point counts as both extremes.
                // With halfNeighborhoodSize 1 and X values 2, 5, 3, the middle point is kept as an
                // X maximum.
                for (int j = i-halfNeighborhoodSize; j <= i+halfNeighborhoodSize; j++)
                {
                    if (pts[j].X < pts[i].X)
                        isMin = false;
                    if (pts[j].X > pts[i].X)
                        isMax = false;
                    if (pts[j].Y < pts[i].Y)
                        isMay = false;
                    if (pts[j].Y > pts[i].Y)
                        isMan = false;
                }
                if ((useAxisX && (isMin || isMax)) || (useAxisY && (isMay || isMan)))
                {
                    //maximoX, minimoX -> for axis X
                    //maximoY, minimoY -> for axis Y
                    points.Add(i);
                }
            }

            List<int> result = new List<int>();
            //beginning of stroke
            result.Add(0);

            var clusters = clusteringMethod.Cluster(points);

            foreach (var cluster in clusters)
            {
                // Math.Round rounds halves to even, so a cluster {3, 4} averages 3.5 and becomes
                // 4, while {4, 5, 6} gives 5.
                var avg = (int)Math.Round(cluster.Average());
                result.Add(avg);
            }
            
            return result;
        }
    }
}
