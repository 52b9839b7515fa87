using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Recognizer.StrokesClassification
{
    /// <summary>
    /// Linear multi-class support vector machine (one class against the rest) fitted, when
    /// constructed, on the training rows a SymbolsDatabase export wrote into folder under name:
    /// name.txt with name_labels.txt, or name_Features.txt with name_Labels.txt.
    /// </summary>
    public class SVMClassifier
    {
        private const double C = 1;
        private const int EPOCHS = 200;
        // decision values are scaled by this before the softmax, so that a row just beyond its
        // margin is not taken as certain
        private const double SOFTNESS = 0.75;

        // class labels in sorted order, and per class the weights of the standardized features
        // followed by the bias
        protected string[] classes;
        private double[][] weights;
        private double[] means;
        private double[] deviations;

        public SVMClassifier(DirectoryInfo folder, string name)
        {
            string features = Path.Combine(folder.FullName, name + ".txt");
            string labels = Path.Combine(folder.FullName, name + "_labels.txt");
            if (!File.Exists(features))
            {
                features = Path.Combine(folder.FullName, name + "_Features.txt");
                labels = Path.Combine(folder.FullName, name + "_Labels.txt");
            }
            double[][] rows = File.ReadAllLines(features).Where(l => l.Trim().Length > 0)
                .Select(l => l.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            string[] rowLabels = File.ReadAllLines(labels).Where(l => l.Trim().Length > 0).Select(l => l.Trim()).ToArray();
            Fit(rows, rowLabels);
        }

        /// <summary>
        /// Standardizes the features and fits each class against the others by dual coordinate
        /// descent on the hinge loss, visiting the rows in file order.
        /// </summary>
        private void Fit(double[][] rows, string[] rowLabels)
        {
            int dims = rows[0].Length;
            means = new double[dims];
            deviations = new double[dims];
            for (int d = 0; d < dims; d++)
            {
                means[d] = rows.Average(r => r[d]);
                deviations[d] = Math.Sqrt(rows.Average(r => (r[d] - means[d]) * (r[d] - means[d])));
            }
            // a feature that hardly varies in training is scaled like a typical one, so that a
            // new value of it does not dominate
            double typical = deviations.OrderBy(v => v).ElementAt(dims / 2);
            for (int d = 0; d < dims; d++)
                deviations[d] = Math.Max(deviations[d], typical > 0 ? typical : 1);
            double[][] x = rows.Select(Standardize).ToArray();

            classes = rowLabels.Distinct().OrderBy(l => l, StringComparer.Ordinal).ToArray();
            weights = new double[classes.Length][];
            for (int c = 0; c < classes.Length; c++)
            {
                double[] w = new double[dims + 1];
                double[] alpha = new double[x.Length];
                for (int epoch = 0; epoch < EPOCHS; epoch++)
                {
                    double change = 0;
                    for (int i = 0; i < x.Length; i++)
                    {
                        double y = rowLabels[i] == classes[c] ? 1 : -1;
                        double q = 1;
                        double margin = w[dims];
                        for (int d = 0; d < dims; d++)
                        {
                            margin += w[d] * x[i][d];
                            q += x[i][d] * x[i][d];
                        }
                        double a = Math.Min(C, Math.Max(0, alpha[i] - (y * margin - 1) / q));
                        double step = (a - alpha[i]) * y;
                        alpha[i] = a;
                        for (int d = 0; d < dims; d++)
                            w[d] += step * x[i][d];
                        w[dims] += step;
                        change = Math.Max(change, Math.Abs(step));
                    }
                    if (change < 1e-4)
                        break;
                }
                weights[c] = w;
            }
        }

        private double[] Standardize(double[] row)
        {
            double[] x = new double[row.Length];
            for (int d = 0; d < row.Length; d++)
                x[d] = (row[d] - means[d]) / deviations[d];
            return x;
        }

        /// <summary>
        /// Decision value of each class (in the order of classes): positive when the class is voted
        /// for against the rest.
        /// </summary>
        protected double[] Decisions(double[] row)
        {
            double[] x = Standardize(row);
            return weights.Select(w => w[x.Length] + x.Select((v, d) => v * w[d]).Sum()).ToArray();
        }

        /// <summary>
        /// Confidence of each class: the softmax of the scaled decision values, so they lie in
        /// [0, 1] and sum to 1.
        /// </summary>
        protected double[] Confidences(double[] row)
        {
            double[] scores = Decisions(row).Select(v => SOFTNESS * v).ToArray();
            double max = scores.Max();
            double[] e = scores.Select(v => Math.Exp(v - max)).ToArray();
            return e.Select(v => v / e.Sum()).ToArray();
        }

        /// <summary>
        /// The most confident label, e.g. the mode of a stroke (1 text, 0 shape).
        /// </summary>
        public double Classify(double[] features)
        {
            double[] confidences = Confidences(features);
            return double.Parse(classes[Array.IndexOf(confidences, confidences.Max())], CultureInfo.InvariantCulture);
        }

        public int Classify2(short[] features)
        {
            return (int)Classify(features.Select(f => (double)f).ToArray());
        }
    }
}
