/*
 * Tests strokes for straightness by running RANSAC with the shared line model on each stroke. A
 * successful fit yields a LineEntity whose end points are the stroke's first and last points
 * projected onto the fitted line, and the stroke keeps a reference to that entity. A failed fit
 * yields null. GetSupport runs the same fit and returns only its support, or -1 on failure.
 */
using System;
using System.Collections.Generic;
using Recognizer.DiagramEntities;
using Recognizer.RANSAC;

namespace Recognizer.StrokesClassification
{
    public class LineClassifier : IStrokesClassifier
    {
        private double confidence = 0.99;
        private double threshold = 10;
        private int maxIter = 50;
        private double arcLengthPortion = 1.0;

        public LineClassifier(double confidence, double threshold, int maxIter, double arcLengthPortion)
        {
            this.confidence = confidence;
            this.threshold = threshold;
            this.maxIter = maxIter;
            this.arcLengthPortion = arcLengthPortion;
        }

        public List<IDiagramEntity> Classify(Strokes strokes)
        {
            List<IDiagramEntity> result = new List<IDiagramEntity>();
            for (int i = 0; i < strokes.Count; i++)
            {
                // A stroke that fails the fit adds null, so the result holds one entry per stroke.
                result.Add(Classify(strokes[i]));
            }
            return result;
        }

        /// <summary>
        /// Checks if given stroke is a line
        /// </summary>
        public IDiagramEntity Classify(Stroke stroke)
        {
            // Create instance of the model
            LineModel lineModel = LineModel.GetInstance();

            double support = 0.0;

            // Run RANSAC with this model
            var inliers = RANSAC.RANSAC.Run(lineModel, stroke, confidence, threshold, maxIter, out support);

            if (inliers == null)
            {
                return null;
            }

            // Confidence is 1 - e^(1 - scale), where scale is the arc-length share over the
            // support, floored at 1. Example: arc length 200, portion 1 and support 100 give scale
            // 2 and confidence 1 - 1/e ≈ 0.63. Support at or above the arc-length share gives 0.
            double confidenceScale = stroke.ArcLength * arcLengthPortion / support;
            if (confidenceScale < 1)
            {
                confidenceScale = 1;
            }
            double confidenceLinear = 1 - Math.Exp(1 - confidenceScale);
            // Zero support gives 1 directly, and NaN, as from 0/0, is also replaced by 1.
            if (support == 0 || Double.IsNaN(confidenceLinear))
            {
                confidenceLinear = 1;
            }

            Strokes currentStrokes = new Strokes();
            currentStrokes.AddStroke(stroke);


            LineEntity curLine = new LineEntity(currentStrokes, confidenceLinear);
    
            // The line runs through the first two inlier points, which must differ, since the
            // projection divides by their squared distance.
            Point A = LineProjection(stroke, stroke[inliers[0]], stroke[inliers[1]], stroke[0]);
            Point B = LineProjection(stroke, stroke[inliers[0]], stroke[inliers[1]], stroke[stroke.Length - 1]);

            curLine.A = A;
            curLine.B = B;


            stroke.lineEntity = curLine;


            return curLine;

        }

        private Point LineProjection(Stroke stroke, Point A, Point B, Point P)
        {

            Point AB = B - A;   // vector AB
            Point AP = P - A;   // vector AP


            // Scale is the dot product of AP and AB over the squared length of AB, so 0 maps P
            // onto A and 1 onto B.
            double scale = (AP.X * AB.X + AP.Y * AB.Y) / (Math.Pow(AB.X, 2) + Math.Pow(AB.Y, 2));

            return A + scale * AB;                             // calc projection of P on AB
        }

        public double GetSupport(Stroke stroke)
        {
            // Create instance of the model
            LineModel lineModel = LineModel.GetInstance();

            double support = 0.0;

            // Run RANSAC with this model
            var inliers = RANSAC.RANSAC.Run(lineModel, stroke, confidence, threshold, maxIter, out support);

            if (inliers == null)
            {
                return -1;
            }
            
            return support;
        }
    }
}
