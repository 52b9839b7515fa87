/*
 * Scores how likely strokes are text from the entropy of their turning angles. Interior-point
 * angles fall into bins equal slices of 0..π, endpoints go to an extra slot, and SigmaFunction
 * maps the entropy to a probability. Strokes are scored one by one, or ClassifyGroups first
 * gathers runs of strokes close in time and space and scores each run after resampling. The static
 * ClassifyGroup returns raw entropy for training.
 */
using Recognizer.StrokesFilters;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Recognizer.StrokesClassification
{
	public class EntropyClassifier
	{
		private int bins;
		private double binSize;
		private double threshold;
		private int timeDiff = 500; // strokes witch has time difference beetween them less than timeDiff ms will be unified
		/// <summary>
		/// Margin added to each side of both rectangles before the overlap test, so strokes up to
		/// twice this far apart can join.
		/// </summary>
		private int spaceDiff = 500;

		public EntropyClassifier(int bins, double threshold)
		{
			this.bins = bins;
			// An angle of exactly π gives index bins, the endpoint slot.
			binSize = Math.PI / bins;
			this.threshold = threshold;
		}

		/// <summary>
		/// Returns probabilities in stroke order, and each stroke's textProbability is also set.
		/// </summary>
		public List<double> Classify(Strokes strokes)
		{
			Stroke stroke = new Stroke();
			List<double> textProbability = new List<double>();

			for (int i = 0; i < strokes.Count; i++)
			{
				textProbability.Add(Classify(strokes[i]));
			}

			return textProbability;
		}

		/// <summary>
		/// Entropy here sums only the angle bins, but the denominator counts all points, including
		/// endpoints and angles of π.
		/// </summary>
		public double Classify(Stroke stroke)
		{
			int[] histogram = new int[bins + 1];
			for (int j = 0; j < stroke.Points.Count; j++)
			{
				if (j == 0 || j == stroke.Points.Count - 1)
				{
					histogram[bins]++;
					continue;
				}


				Point A = stroke.Points[j - 1];
				Point B = stroke.Points[j];
				Point C = stroke.Points[j + 1];

				double AB = B.Distance(A);
				double BC = B.Distance(C);
				double CA = A.Distance(C);

				// Angle at B by the law of cosines. A zero-length side, or rounding outside -1..1,
				// gives NaN, which is treated as a straight line.
				double ang = Math.Acos((Math.Pow(AB, 2) + Math.Pow(BC, 2) - Math.Pow(CA, 2)) / (2 * AB * BC));

				if (Double.IsNaN(ang))
				{
					ang = Math.PI;
				}

				int id = (int)Math.Floor(ang / binSize);

				histogram[id]++;
			}

			// calculate entropy of stroke
			double entropy = 0;
			for (int k = 0; k < bins; k++)
			{
				if (histogram[k] != 0)
				{
					double p = (double)histogram[k] / (double)stroke.Points.Count;
					entropy = entropy - p * Math.Log(p, 2);
				}
			}

			// probability of stroke contain text
			double H = SigmaFunction(entropy);
			stroke.textProbability = H;
			return H;
		}

		/// <summary>
		/// A group starts at stroke i and takes following strokes while each is under timeDiff ms
		/// after the latest member (TimeStamp read as a file time) and the inflated rectangles
		/// overlap. The first failure ends the group.
		/// </summary>
		public void ClassifyGroups(Strokes strokes)
		{
			for (int i = 0; i < strokes.Count; i++)
			{
				Strokes group = new Strokes();
				group.AddStroke(strokes[i]);
				long ts = strokes[i].TimeStamp;

				for (int j = i + 1; j < strokes.Count; j++)
				{
					// After a break, the outer increment resumes at stroke j; after a join, i
					// becomes j.
					i = j - 1;
					RectangleF r = group.Bounds;
					r.Inflate(spaceDiff, spaceDiff);
					RectangleF s = strokes[j].Bounds;
					s.Inflate(spaceDiff, spaceDiff);
					DateTime tsGroup = DateTime.FromFileTime(ts);
					DateTime tsj = DateTime.FromFileTime(strokes[j].TimeStamp);

					if ((tsj - tsGroup).TotalMilliseconds < this.timeDiff && r.IntersectsWith(s))
					{
						group.AddStroke(strokes[j]);
						ts = strokes[j].TimeStamp;
						i = j;
					}
					else
					{
						break;
					}
				}
				this.ClassifyGroup(group);
			}
		}

		/// <summary>
		/// Unlike Classify(Stroke), the entropy includes the endpoint slot, and the probability is
		/// written to the resampled strokes.
		/// </summary>
		public double ClassifyGroup(Strokes strokes2)
		{
			Strokes strokes = Recognizer.StrokesFilters.Preprocessing.Resample(strokes2, 30);

			int[] histogram = new int[bins + 1]; // [0...bins-1] bins for angles and index = bins for ending points
			int allPointsCount = 0; // number of points in all stroke

			// calculating histogram of angles
			for (int i = 0; i < strokes.Count; i++)
			{
				for (int j = 0; j < strokes[i].Points.Count; j++)
				{
					if (j == 0 || j == strokes[i].Points.Count - 1)
					{
						histogram[bins]++;
						continue;
					}


					Point A = strokes[i].Points[j - 1];
					Point B = strokes[i].Points[j];
					Point C = strokes[i].Points[j + 1];

					double AB = B.Distance(A);
					double BC = B.Distance(C);
					double CA = A.Distance(C);

					double angle = Math.Acos((Math.Pow(AB, 2) + Math.Pow(BC, 2) - Math.Pow(CA, 2)) / (2 * AB * BC));

					if(Double.IsNaN(angle))
					{
						angle = Math.PI;
					}

					int id = (int)Math.Floor(angle / binSize);

					histogram[id]++;
				}
				allPointsCount += strokes[i].Points.Count;
			}

			// calculate entropy of stroke
			double entropy = 0;
			for (int i = 0; i < bins + 1; i++)
			{
				if (histogram[i] != 0)
				{
					double p = (double)histogram[i] / (double)allPointsCount;
					entropy -= p * Math.Log(p, 2);
				}
			}

			// probability of group of strokes
			double probability = SigmaFunction(entropy);

			for (int i = 0; i < strokes.Count; i++)
			{
				strokes[i].textProbability = probability;
			}

			return probability;
		}

        /// <summary>
        /// Same histogram and entropy as the instance ClassifyGroup, but with no resampling and no
        /// SigmaFunction.
        /// </summary>
        public static double ClassifyGroup(Strokes strokes, int bins) // using for training
        {
            double binSize = Math.PI / bins;

            int[] histogram = new int[bins + 1]; // [0...bins-1] bins for angles and index = bins for ending points
            int allPointsCount = 0; // number of points in all stroke

            // calculating histogram of angles
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Points.Count; j++)
                {
                    if (j == 0 || j == strokes[i].Points.Count - 1)
                    {
                        histogram[bins]++;
                        continue;
                    }


                    Point A = strokes[i].Points[j - 1];
                    Point B = strokes[i].Points[j];
                    Point C = strokes[i].Points[j + 1];

                    double AB = B.Distance(A);
                    double BC = B.Distance(C);
                    double CA = A.Distance(C);

                    double angle = Math.Acos((Math.Pow(AB, 2) + Math.Pow(BC, 2) - Math.Pow(CA, 2)) / (2 * AB * BC));

                    if (Double.IsNaN(angle))
                    {
                        angle = Math.PI;
                    }

                    int id = (int)Math.Floor(angle / binSize);

                    histogram[id]++;
                }
                allPointsCount += strokes[i].Points.Count;
            }

            // calculate entropy of stroke
            double entropy = 0;
            for (int i = 0; i < bins + 1; i++)
            {
                if (histogram[i] != 0)
                {
                    double p = (double)histogram[i] / (double)allPointsCount;
                    entropy -= p * Math.Log(p, 2);
                }
            }

            return entropy;
        }

        /// <summary>
        /// The rate is ln 2 / threshold, so the result is 1 - 2^(-H/threshold): 0 at H = 0 and 0.5
        /// at H = threshold. Example: threshold 2 and H = 4 give 0.75.
        /// </summary>
        private double SigmaFunction(double H)
		{
			double lambda = -(Math.Log(0.5) / threshold);
			return 1 - Math.Exp(-lambda * H);
		}
	}
}
