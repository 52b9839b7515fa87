/*
 * Fits a circle to each stroke with RANSAC and turns a successful fit into a CircleEntity carrying
 * a confidence, a rounded center and radius, the sampled point indices and five connection points.
 * Classify returns null when RANSAC or the circle solve fails, while GetSupport runs the same fit
 * and returns its error, or -1 on failure.
 */
using System;
using System.Collections.Generic;
using Microsoft.Ink;
using Recognizer.RANSAC;
using Recognizer;
using Recognizer.DiagramEntities;

namespace Recognizer.StrokesClassification
{
    // This class classifies strokes which resemble a geometric shape of a circle
    public class CircleClassifier : IStrokesClassifier
    {
        private double confidence;
        private double threshold;
        private int maxIter;
        /// <summary>
        /// The constructor always replaces this default with its argument.
        /// </summary>
        private double arcLengthPortion = 1;

        // Initialzed with RANSAC parameters
        public CircleClassifier(double confidence, double threshold, int maxIter, double arcLengthPortion)
        {
            this.confidence = confidence;
            this.threshold = threshold;
            this.maxIter = maxIter;
            this.arcLengthPortion = arcLengthPortion;
        }

        /// <summary>
        /// The result has one entry per input stroke, in the same order, with null for strokes that
        /// did not fit a circle.
        /// </summary>
        public List<IDiagramEntity> Classify(Strokes strokes)
        {
            List<IDiagramEntity> res = new List<IDiagramEntity>();

            for (int i = 0; i < strokes.Count; i++)
                res.Add(Classify(strokes[i]));

            return res;
        }

        // Classifies a stroke, if it resembles a circle, returns a CircleEntity with all of its properties defined, 
        // in other case returns "null".
        public IDiagramEntity Classify(Stroke stroke)
        {
            CircleModel circleModel = CircleModel.GetInstance();
            double avgerr = 0;
            // Run writes its fit error into avgerr and returns the sample point indices, of which
            // three are read below, or null when no model was found.
            int[] inds = RANSAC.RANSAC.Run(circleModel, stroke, confidence, threshold, maxIter, ref avgerr);
            if (inds == null)
                return null;
            double[] coefs = circleModel.GetCircle(stroke.Points[inds[0]], stroke.Points[inds[1]], stroke.Points[inds[2]]);
            if (coefs == null)
                return null;

            // Calculate confindence using a feature function of the arc length and the fitting error.
            double arcLengthFactor = (double)stroke.ArcLength * arcLengthPortion / avgerr;
            if (arcLengthFactor < 1)
                arcLengthFactor = 1;
            double conf = 1 - Math.Exp(1 - arcLengthFactor);

            // ang uses the law of cosines to add up the angle that each pair of consecutive points
            // subtends at the center, whose coordinates are truncated to ints.
            double ang = 0;
            Point c = new Point((int)coefs[0], (int)coefs[1]);
            for (int i = 0; i < stroke.Points.Count - 1; i++)
            {
                Point p1 = stroke.Points[i];
                Point p2 = stroke.Points[i + 1];
                // cos = (u^2 + v^2 - w^2) / (2.u.v)
                double u = Math.Sqrt(Math.Pow(c.X - p1.X, 2) + Math.Pow(c.Y - p1.Y, 2));
                double v = Math.Sqrt(Math.Pow(c.X - p2.X, 2) + Math.Pow(c.Y - p2.Y, 2));
                double w = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));

                ang += Math.Abs(Math.Acos( (Math.Pow(u, 2) + Math.Pow(v, 2) - Math.Pow(w, 2)) / (2 * u * v) ));
            }

            double[] coefsCeroErr = CircleModel.GetInstance().GetCircle(stroke[inds[0]], stroke[inds[1]], stroke[inds[2]]);
            Strokes s = new Strokes();
            s.AddStroke(stroke);
            CircleEntity ce = new CircleEntity(s, conf);
            // Center and radius come from the three sampled points and are rounded to the nearest
            // int, unlike c above, which truncates.
            ce.Center = new Point((int) Math.Round(coefsCeroErr[0]), (int)Math.Round(coefsCeroErr[1]));
            ce.R = (int) Math.Round(coefsCeroErr[2]);
            ce.PointIndices = inds;

            // Connection point 1 is the center, and 2 to 5 are the left, right, top and bottom
            // midpoints of the entity's bounding rectangle.
            System.Drawing.Rectangle r = Utils.ToRectangle(ce.Representants.Bounds);
            ce.AddConnectionPoint(ce.Center, 1);
            ce.AddConnectionPoint(new Point(r.Left, Utils.CenterY(r)), 2);
            ce.AddConnectionPoint(new Point(r.Right, Utils.CenterY(r)), 3);
            ce.AddConnectionPoint(new Point(Utils.CenterX(r), r.Top), 4);
            ce.AddConnectionPoint(new Point(Utils.CenterX(r), r.Bottom), 5);
            return ce;
        }
        public double GetSupport(Stroke stroke)
        {
            CircleModel circleModel = CircleModel.GetInstance();
            double avgerr = 0;
            int[] inds = RANSAC.RANSAC.Run(circleModel, stroke, confidence, threshold, maxIter, ref avgerr);
            if (inds == null)
                return -1;
            double[] coefs = circleModel.GetCircle(stroke.Points[inds[0]], stroke.Points[inds[1]], stroke.Points[inds[2]]);
            if (coefs == null)
                return -1;
            return avgerr;
        }
    }
}
