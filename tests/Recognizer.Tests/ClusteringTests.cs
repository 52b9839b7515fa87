/*
 * Checks the clustering, segmentation and stroke classification code on small hand-made inputs
 * whose expected answers follow from their geometry. The hierarchical clusterings run on five
 * numbers, with absolute difference as the distance, and k-means runs over a precomputed DTW
 * distance matrix. Segmentors run on drawn zigzags and corners, the RANSAC line and circle
 * classifiers on a line and a circle, and the entropy and feature code on a straight stroke and a
 * scribble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Recognizer.Clustering;
using Recognizer.DiagramEntities;
using Recognizer.Distance;
using Recognizer.StrokeSegmentation;
using Recognizer.StrokesClassification;
using Xunit;

namespace Recognizer.Tests
{
    public class ClusteringTests
    {
        /// <summary>
        /// With absolute difference as the distance, Values forms two groups: 0, 1 and 2.5 (gaps of
        /// 1 and 1.5) and 10, 11 (gap of 1), with 7.5 between the groups.
        /// </summary>
        class Gap : IInterelementDistance<double>
        {
            public double Distance(double a, double b) { return Math.Abs(a - b); }
        }

        static readonly double[] Values = { 0, 1, 2.5, 10, 11 };

        /// <summary>
        /// Sorts values within each cluster and the clusters themselves as strings, so the expected
        /// text does not depend on the order a method returns them. String order puts {10,11}
        /// before {2.5}.
        /// </summary>
        static string Groups(IEnumerable<IEnumerable<double>> clusters)
        {
            return string.Join(" ", clusters.Select(c => "{" + string.Join(",", c.OrderBy(v => v)) + "}").OrderBy(c => c));
        }

        [Fact]
        public void HierarchicalClusteringsSplitTwoGroups()
        {
            var single = new SingleLinkageClustering<double>(Values, new Gap());
            var complete = new CompleteLinkageClustering<double>(Values, new Gap());
            var fastSingle = new FastClusterClustering<double>(Values, new Gap(), FastCluster.method_codes.METHOD_METR_SINGLE);
            var fastComplete = new FastClusterClustering<double>(Values, new Gap(), FastCluster.method_codes.METHOD_METR_COMPLETE);

            foreach (IClusteringMethod<double> method in new IClusteringMethod<double>[] { single, complete, fastSingle, fastComplete })
            {
                // A cut at 5 falls between the largest gap inside a group (1.5) and the gap
                // between the groups (7.5). A full merge tree over five values has four links.
                Assert.Equal("{0,1,2.5} {10,11}", Groups(method.GetClusters(5)));
                Assert.Equal(Values.Length - 1, method.Links.Count);
            }
            // single linkage merges the groups at their closest pair, complete at their furthest
            Assert.Equal(7.5, single.Links.Last().distance);
            Assert.Equal(7.5, fastSingle.Links.Last().distance);
            // Complete linkage joins the two groups at their furthest pair, 0 and 11, giving 11.
            // Single linkage joins them at 2.5 and 10, giving 7.5.
            Assert.Equal(11, complete.Links.Last().distance);
            Assert.Equal(11, fastComplete.Links.Last().distance);
            Assert.Equal(new[] { 2.5, 10 }, new[] { single.Links.Last().a, single.Links.Last().b }.OrderBy(v => v));
            // At 1.2, the links 0–1 and 10–11 (both 1) are taken, but 1–2.5 (1.5) is not, so 2.5
            // stays on its own.
            Assert.Equal("{0,1} {10,11} {2.5}", Groups(single.GetClusters(1.2)));
        }

        [Fact]
        public void SingleLinkageHandsBackTheSameListsAndCopesWithFewElements()
        {
            var clustering = new SingleLinkageClustering<double>(Values, new Gap());
            List<double> group = clustering.GetClusters(5).Single(c => c.Contains(0));
            // No link falls between 5 and 6, and the test expects the very same List instance
            // back, not an equal copy. Anyone holding an earlier result therefore shares it.
            Assert.Same(group, clustering.GetClusters(6).Single(c => c.Contains(0)));

            // Both linkages give no clusters for no input and a single one-element cluster for one
            // value.
            Assert.Empty(new SingleLinkageClustering<double>(new double[0], new Gap()).GetClusters(1));
            Assert.Equal(new[] { 3.0 }, new SingleLinkageClustering<double>(new[] { 3.0 }, new Gap()).GetClusters(1).Single());
            Assert.Empty(new CompleteLinkageClustering<double>(new double[0], new Gap()).GetClusters(1));
            Assert.Equal(new[] { 3.0 }, new CompleteLinkageClustering<double>(new[] { 3.0 }, new Gap()).GetClusters(1).Single());
        }

        [Fact]
        public void KmeansGroupsSequencesByTimeWarping()
        {
            // Wraps the values as a one-row matrix, which is the shape SimpleDTW compares.
            Func<int, double[], ModeDetectionFeatures.SymbolSequence> sequence = (id, values) =>
            {
                double[,] s = new double[1, values.Length];
                for (int i = 0; i < values.Length; i++)
                    s[0, i] = values[i];
                return new ModeDetectionFeatures.SymbolSequence() { id = id, sequence = s };
            };
            var sequences = new List<ModeDetectionFeatures.SymbolSequence>
            {
                sequence(0, new double[] { 0, 5, 0, 5 }), sequence(1, new double[] { 0, 0, 0 }), sequence(2, new double[] { 0, 5, 5, 0, 5 }), sequence(3, new double[] { 0, 1, 0 })
            };
            // Every pair is measured, diagonal included, and the whole matrix is handed to
            // DTWDistance for k-means with two clusters.
            double[,] distances = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    distances[i, j] = SimpleDTW.DistanceDTW(sequences[i].sequence, sequences[j].sequence);

            var clusters = new DistanceBasedKmeans<ModeDetectionFeatures.SymbolSequence>(new DTWDistance(distances), 2).Cluster(sequences).ToList();

            Assert.Equal("0,2 1,3", string.Join(" ", clusters.Select(c => string.Join(",", c.Select(s => s.id).OrderBy(i => i))).OrderBy(c => c)));
            // Passes only when the matrix is symmetric for 0 and 2 and the distance from sequence
            // 1 to itself is zero.
            Assert.Equal(0, distances[0, 2] == distances[2, 0] ? distances[1, 1] : -1);
            // The sequences 0,0,0 and 0,1,0 differ only at the middle point, by one, and the
            // expected distance is 1.
            Assert.Equal(1, distances[1, 3]);
        }

        [Fact]
        public void SegmentorsCutAtExtremesAndCorners()
        {
            // The zigzag has 41 points 10 apart in x. y rises 0 to 90, peaks at 100 at index 10,
            // falls to 0 at index 20, and peaks again at 30. The expected cuts are the start and
            // those three turns, not the end at 40.
            Stroke zigzag = new Stroke(Enumerable.Range(0, 41).Select(i => new Point(i * 10, (i / 10) % 2 == 0 ? (i % 10) * 10 : 100 - (i % 10) * 10)));
            Assert.Equal(new[] { 0, 10, 20, 30 }, new AxisSegmentor(false, true, 2).Segment(zigzag));

            // v has eleven points along x to 1000 at t 0 to 100, then ten points going back and
            // down to (200, 600) at t 110 to 200. Its split points are the start, the corner at
            // index 10 and the last point.
            Stroke v = new Stroke(Enumerable.Range(0, 11).Select(i => new Point(i * 100, 0, i * 10)).Concat(Enumerable.Range(1, 10).Select(i => new Point(1000 - i * 80, i * 60, 100 + i * 10))));
            Assert.Equal(new[] { 0, 10, 20 }, MergeFC.GetSplitPoints(v));
            Strokes pieces = MergeFC.SegmentStrokes(new Strokes(v));
            // The corner point opens the second piece, and its time becomes that piece's
            // TimeStamp.
            Assert.Equal(v[10], pieces[1][0]);
            Assert.Equal(v[10].T, pieces[1].TimeStamp);

            // three straight legs with jitter are cut within a point of their two corners, a straight
            // stroke not at all
            Func<int, double> jitter = i => (i * 7 % 5 - 2) * 0.5;
            // Jitter stays within ±1. The legs run along x to 200 (points 0 to 20), up x = 200 to
            // y = 200 (21 to 40), then along y = 200 to x = 400 (41 to 60).
            Stroke legs = new Stroke(Enumerable.Range(0, 61).Select(i => i <= 20 ? new Point(i * 10, jitter(i)) : i <= 40 ? new Point(200 + jitter(i), (i - 20) * 10) : new Point(200 + (i - 40) * 10, 200 + jitter(i))));
            HeuristicPolylineSegmentor heuristic = new HeuristicPolylineSegmentor(0.3);
            // Cut indices are rounded to the nearest ten before comparing, which lets a cut a
            // point away from a corner pass.
            Assert.Equal(new[] { 0, 20, 40 }, heuristic.Segment(legs).Select(c => (int)Math.Round(c / 10.0) * 10));
            Assert.Equal(new[] { 0 }, heuristic.Segment(new Stroke(Enumerable.Range(0, 40).Select(i => new Point(i * 10, jitter(i))))));
        }

        [Fact]
        public void LinesAndCirclesAreToldApart()
        {
            // The line runs from the origin with slope 0.4. The circle has radius 500 around
            // (1000, 1000), and its 37th point repeats the first.
            Stroke line = new Stroke(Enumerable.Range(0, 30).Select(i => new Point(i * 50, i * 20)));
            Stroke circle = new Stroke(Enumerable.Range(0, 37).Select(i => new Point(1000 + 500 * Math.Cos(i * Math.PI / 18), 1000 + 500 * Math.Sin(i * Math.PI / 18))));
            LineClassifier lines = new LineClassifier(0.99, 10, 50, 1);
            CircleClassifier circles = new CircleClassifier(0.99, 10, 50, 1);

            LineEntity asLine = (LineEntity)lines.Classify(line);
            Assert.Equal(1, asLine.Confidence);
            // Classify also stores the entity on the stroke's lineEntity field, as the same
            // object.
            Assert.Same(asLine, line.lineEntity);
            Assert.Equal(new Point(0, 0), asLine.A);
            Assert.True(lines.Classify(circle).Confidence < 0.5);

            CircleEntity asCircle = (CircleEntity)circles.Classify(circle);
            Assert.True(asCircle.Confidence > 0.9);
            Assert.Equal(new Point(1000, 1000), asCircle.Center);
            Assert.Equal(500, asCircle.R);
            Assert.Equal(5, asCircle.ConnectionPoints.Count);
            // The two classifiers differ on a wrong shape: the line classifier returns an entity
            // with low confidence for the circle, while the circle classifier returns null for the
            // line.
            Assert.Null(circles.Classify(line));
            // A stroke of one point gives no RANSAC model.
            Assert.Null(Recognizer.RANSAC.RANSAC.Run(Recognizer.RANSAC.LineModel.GetInstance(), new Stroke(new[] { new Point(1, 1) }), 0.99, 10, 50, out double error));
            // no circle passes through three points on a line; a bend gives one
            Assert.Null(Recognizer.RANSAC.CircleModel.GetInstance().GetCircle(new Point(0, 0), new Point(1, 1), new Point(2, 2)));
            // For (0,0), (1,0) and (2,1), the bisector of the first two points gives x = 0.5.
            // Equal distances, 0.25 + y² = 2.25 + (y − 1)², give y = 1.5. The first two values
            // returned are that center.
            Assert.Equal(new[] { 0.5, 1.5 }, Recognizer.RANSAC.CircleModel.GetInstance().GetCircle(new Point(0, 0), new Point(1, 0), new Point(2, 1)).Take(2));
        }

        [Fact]
        public void EntropyAndStrokeFeatures()
        {
            Stroke line = new Stroke(Enumerable.Range(0, 30).Select(i => new Point(i * 30, 0, i * 10)));
            // The scribble follows the same x run and timing as the line but wobbles in both axes,
            // so its entropy must be higher per stroke and as a group.
            Stroke scribble = new Stroke(Enumerable.Range(0, 30).Select(i => new Point(i * 30 + 40 * Math.Cos(i * 1.3), 60 * Math.Sin(i * 1.7), i * 10)));
            EntropyClassifier entropy = new EntropyClassifier(8, 1.5);
            Assert.True(entropy.Classify(scribble) > entropy.Classify(line));
            Assert.True(EntropyClassifier.ClassifyGroup(new Strokes(scribble), 8) > EntropyClassifier.ClassifyGroup(new Strokes(line), 8));

            // One unary feature vector is returned per stroke, in stroke order.
            List<double[]> features = FeatureExtractor.ExtractUnaryFeatures(new Strokes(line, scribble));
            Assert.Equal(2, features.Count);
            Assert.NotEqual(features[0], features[1]);
            // The hull of the square's corners plus the interior point (5, 5) is a closed ring:
            // four distinct points, with the first repeated at the end, and the interior point
            // excluded.
            List<Point> hull = FeatureExtractor.ConvexHull(new[] { new Point(0, 0), new Point(10, 0), new Point(5, 5), new Point(10, 10), new Point(0, 10) });
            Assert.Equal(4, hull.Distinct().Count());
            Assert.Equal(hull.First(), hull.Last());
            Assert.DoesNotContain(new Point(5, 5), hull);
        }
    }
}
