/*
 * Builds numeric feature vectors from ink strokes and writes them as arrays, comma-separated text,
 * or per-symbol matrices for classifiers. The stroke-level methods walk the strokes in order and
 * compute, for each point, its turning angle, its distance to the points before and after it
 * (which can be in the neighbouring stroke), and whether it ends a stroke; they label each stroke
 * with its mode. The symbol-level methods do the same inside each SymbolInstance, or use sorted
 * point coordinates, and label each symbol with a numeric class string. Most methods standardize
 * each feature with its mean and variance, pooled over every point they produced in that call.
 * GetFeaturesSuperultra instead joins whole-stroke descriptors of each stroke and its two
 * neighbours.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using InkML;
using Recognizer;
using Recognizer.HoP;

namespace Recognizer.StrokesClassification
{
    /// <summary>
    /// Static helpers only; no state is shared between calls except the fixed scaling constants
    /// used by GetFeaturesString.
    /// </summary>
    public static class ModeDetectionFeatures
    {
        /// <summary>
        /// Returns one row per stroke: the previous stroke's block, this stroke's block and the
        /// next stroke's block, so a classifier sees each stroke in context. Each block is the
        /// DescriptorComposed2 values of the stroke alone, then a position flag, then its size
        /// relative to the median diagonal of the strokes picked by Largest(0.35).
        /// </summary>
        public static double[][] GetFeaturesSuperultra(Strokes strokes)
        {
            double[][] features = new double[strokes.Count][];
            // Length of the zero block that stands in for a missing neighbour at either end of the
            // sequence; rows have equal length only if every per-stroke block also has exactly
            // this many values.
            int outputsize = 92;
            
            Strokes ls = strokes.Largest(0.35);
            
            // Reference size for relSize; computed once so that every stroke is scaled by the same
            // divisor.
            double mdSize = DiagramRecognizer.GetMedianDiagonal(ls);
            // First pass caches each stroke's block so the second pass can reuse it up to three
            // times without computing the descriptor again.
            List<double>[]temp = new List<double>[strokes.Count];
            for(int i=0;i<strokes.Count;i++)
            {
                // The descriptor takes a Strokes collection, so each stroke is wrapped in a
                // one-stroke collection to describe it alone.
                Strokes sx = new Strokes();
                sx.AddStroke(strokes[i]);
                List<double> vrx = new List<double>();
                vrx.AddRange(new DescriptorComposed2(sx).Values);
                // Position flag: -1 for the first stroke, 1 for the last and 0 between them. A
                // lone stroke gets -1 because i==0 is tested first.
                double compass = 0;
                if(i==0)
                    compass=-1;
                else
                    if(i==strokes.Count-1)
                        compass = 1;
                // Example: a stroke whose bounding-box diagonal is 50 against a median diagonal of
                // 100 gets relSize 0.5.
                double relSize = strokes[i].Bounds.Diagonal()/mdSize;
                vrx.Add(compass);
                vrx.Add(relSize);
                temp[i]=vrx;
            }
            for(int i=0;i<strokes.Count;i++)
            {
                List<double> result = new List<double>();
                // First stroke: zero block before it; the next stroke's block after it, or a
                // second zero block when it is the only stroke, which keeps temp[i+1] from being
                // read past the end.
                if(i==0)
                {
                    result.AddRange(new double[outputsize]);
                    result.AddRange(temp[i]);
                    result.AddRange(strokes.Count > 1 ? temp[i+1].ToArray() : new double[outputsize]);
                }
                else
                    if(i==strokes.Count-1)
                    {
                        result.AddRange(temp[i-1]);
                        result.AddRange(temp[i]);
                        result.AddRange(new double[outputsize]);
                    }
                    else
                    {
                        result.AddRange(temp[i-1]);
                        result.AddRange(temp[i]);
                        result.AddRange(temp[i+1]);
                    }
                // Each row is 3 × the block length long, for example 276 values when a block has
                // 92.
                features[i] = result.ToArray();
            }
            
            return features;

        }


        /// <summary>
        /// Appends one text line and one label per stroke to the two caller-owned lists, so
        /// features[k] and labels[k] stay paired as long as both lists start with the same count.
        /// </summary>
        public static void GetFeaturesStringsSuperultra(Strokes strokes,List<string> features,List<string> labels)
        {
            double[][] temp = GetFeaturesSuperultra(strokes);
            for(int i=0;i<strokes.Count;i++)
            {
                double[] sample = temp[i];
                string output = "";
                for (int j = 0; j < sample.Length; j++)
                {
                    // Invariant culture keeps '.' as the decimal separator whatever the machine's
                    // locale, so the text parses the same everywhere.
                    output += sample[j].ToString(CultureInfo.InvariantCulture);
                    if (j != sample.Length - 1)
                        output += ", ";
                }
                features.Add(output);
                // The label is the stroke's mode as text, in the same order as the feature lines.
                labels.Add(strokes[i].mode.ToString());
            }
        }

       

        /// <summary>
        /// Fixed offsets (mean*) and divisors (var*) for the five raw per-point values of
        /// GetFeaturesString; each value is scaled as (raw − mean) / var. No other method here
        /// reads them.
        /// </summary>
        private const double meansin = 0.436;
        private const double varsin = 0.085;
        private const double meancos=0.6165;
        private const double varcos = 0.3449;
        private const double meandist = 1163.3;
        private const double vardist = 1.3435e7;
        private const double meanbridge = 0.1409;
        private const double varbridge = 0.1210;
        private const double meanind = 198.6845;
        private const double varind = 19464;
        /// <summary>
        /// Writes one line per stroke: for each kept point "sin,cos,distance,bridge,index;"
        /// followed by "|mode" once the stroke's last point is reached. The strokes are treated as
        /// one continuous chain, so the points before and after a stroke's first and last points
        /// are taken from the neighbouring strokes.
        /// </summary>
        public static void GetFeaturesString(Strokes strokes,List<string> output)
        {
            Point vectora= new Point();
            Point vectorb = new Point();
            double angle=0;
            double sin=0, cos=0, distance=0,bridge=0,ind=0;
            
            for (int i = 0; i < strokes.Count; i++)
            {
                string line="";
                for (int j = 0; j < strokes[i].Length; j++)
                {
                    // The very first point of the first stroke and the very last point of the last
                    // stroke have no neighbour on one side, so they produce no values. The second
                    // case still has to close the line with the label.
                    if ((i == 0 && j == 0) || 
                         (i==strokes.Count-1 && j==strokes[i].Length-1))
                    {
                        // Only the last-point case reaches this; it also covers a first stroke
                        // made of a single point, which then yields just "|mode".
                        if(j == strokes[i].Length - 1)
                            line += "|" + strokes[i].mode.ToString();
                    }
                    else
                    {
                        Point p = strokes[i][j];
                        // At a stroke start (j == 0) the previous point is the last point of the
                        // stroke before; inside a stroke it is simply j-1.
                        Point prev = (j == 0) ?
                            ((i == 0) ? new Point() : (strokes[i - 1][strokes[i - 1].Length - 1])) : (strokes[i][j - 1]);
                        // Likewise, at a stroke end the next point is the first point of the
                        // following stroke.
                        Point next = (j == strokes[i].Length - 1) ?
                            ((i == strokes.Count - 1) ? new Point() : (strokes[i + 1][0])) : (strokes[i][j + 1]);
                        vectora.X = p.X - prev.X; vectora.Y = p.Y - prev.Y;
                        vectorb.X = next.X - p.X; vectorb.Y = next.Y - p.Y;
                        // Turning angle between the incoming and outgoing vectors: acos of their
                        // dot product over the product of their lengths. Example: a straight run
                        // (1,0) then (1,0) gives acos(1) = 0; a right turn (1,0) then (0,1) gives
                        // acos(0) = π/2.
                        angle = Math.Acos((vectora.X * vectorb.X + vectora.Y * vectorb.Y) /
                            (Math.Sqrt(vectora.X * vectora.X + vectora.Y * vectora.Y) *
                            Math.Sqrt(vectorb.X * vectorb.X + vectorb.Y * vectorb.Y)));
                        // A repeated point gives a zero-length vector, making the quotient 0/0 and
                        // acos NaN; such points are given angle 0, the same as going straight on.
                        if (double.IsNaN(angle))
                            angle = 0;
                        // Storing sin and cos instead of the raw angle; for the right-turn example
                        // sin = 1 and cos ≈ 0, for a straight run sin = 0 and cos = 1.
                        sin = Math.Sin(angle);
                        cos = Math.Cos(angle);
                        // Sum of the gaps to both neighbours, a local measure of pen speed or
                        // point spacing.
                        distance = p.Distance(prev) + p.Distance(next);
                        // 1 for a point at either end of its stroke, where one of the two vectors
                        // crosses the pen-up gap to another stroke, otherwise 0.
                        bridge = (j == 0 || j == strokes[i].Length - 1) ? 1 : 0;
                        // The stroke's position in the sequence, as a double so it can be scaled
                        // with the others.
                        ind = 1.0*i;

                        // Each feature is shifted by its fixed mean and divided by its fixed var
                        // constant; for example a bridge value of 1 becomes (1 − 0.1409) / 0.1210
                        // ≈ 7.1.
                        sin = (sin - meansin) / varsin;
                        cos = (cos - meancos) / varcos;
                        distance = (distance - meandist)/vardist;
                        bridge = (bridge - meanbridge)/varbridge;
                        ind = (ind - meanind)/varind;

                        line += sin.ToString(CultureInfo.InvariantCulture) + "," + cos.ToString(CultureInfo.InvariantCulture) + "," + distance.ToString(CultureInfo.InvariantCulture) + "," + bridge.ToString(CultureInfo.InvariantCulture) + "," + ind.ToString(CultureInfo.InvariantCulture) + ";";
                        
                        
                        if (j == strokes[i].Length - 1)//ak stroke konci -> znacka na koniec pridam pripadny label
                            line += "|" + strokes[i].mode.ToString();
                            
                    }

                }
                // One line is added per stroke, including strokes that contributed no points.
                output.Add(line);
            }
        }

        /// <summary>
        /// Computes the same five raw per-point features as GetFeaturesString, with the same
        /// skipped end points, but without any scaling. Each feature goes into its own caller-owned
        /// list, so entry k of all five lists describes the same point.
        /// </summary>
        public static void GetFeaturesStringSeparate(Strokes strokes, List<string> sin, List<string> cos, List<string> dist, List<string> bridge, List<string> ind)
        {
            Point vectora = new Point();
            Point vectorb = new Point();
            double angle = 0;

            for (int i = 0; i < strokes.Count; i++)
            {
                string line = "";
                for (int j = 0; j < strokes[i].Length; j++)
                {
                    if ((i == 0 && j == 0) ||
                         (i == strokes.Count - 1 && j == strokes[i].Length - 1))
                    {
                        if (j == strokes[i].Length - 1)
                            line += "|" + strokes[i].mode.ToString();
                    }
                    else
                    {
                        Point p = strokes[i][j];
                        Point prev = (j == 0) ?
                            ((i == 0) ? new Point() : (strokes[i - 1][strokes[i - 1].Length - 1])) : (strokes[i][j - 1]);
                        Point next = (j == strokes[i].Length - 1) ?
                            ((i == strokes.Count - 1) ? new Point() : (strokes[i + 1][0])) : (strokes[i][j + 1]);
                        vectora.X = p.X - prev.X; vectora.Y = p.Y - prev.Y;
                        vectorb.X = next.X - p.X; vectorb.Y = next.Y - p.Y;
                        angle = Math.Acos((vectora.X * vectorb.X + vectora.Y * vectorb.Y) /
                            (Math.Sqrt(vectora.X * vectora.X + vectora.Y * vectora.Y) *
                            Math.Sqrt(vectorb.X * vectorb.X + vectorb.Y * vectorb.Y)));
                        if (double.IsNaN(angle))
                            angle = 0;
                        var msin = Math.Sin(angle);
                        var mcos = Math.Cos(angle);
                        var mdistance = p.Distance(prev) + p.Distance(next);
                        var mbridge = (j == 0 || j == strokes[i].Length - 1) ? 1 : 0;
                        // Plain ToString uses the current culture here, so the decimal separator
                        // follows the machine's locale, unlike the invariant-culture text of the
                        // other methods.
                        sin.Add(msin.ToString());
                        cos.Add(mcos.ToString());
                        dist.Add(mdistance.ToString());
                        bridge.Add(mbridge.ToString());
                        // The stroke index, as an integer string.
                        ind.Add(i.ToString());

                    }

                }
            }
        }

        /// <summary>
        /// Builds the richest per-point description, with fourteen values per point. The first five
        /// are the ones GetFeaturesString uses; the other nine describe the nearest point in each
        /// of the three closest other strokes. All fourteen are standardized with statistics pooled
        /// over every kept point in this call, and one "values;…|mode" line is written per stroke.
        /// </summary>
        public static void GetFeaturesSuperLocalString(Strokes strokes, List<string> output)
        {
            Point vectora = new Point();
            Point vectorb = new Point();
            double angle = 0;
            double msin = 0, mcos = 0, mdistance = 0, mbridge = 0, mind = 0;
            double sin, cos, distance, bridge, ind;

            double mindist, mindistcand,mindistcand2;
            int minindex, minstroke,minstrokecand2,minindexcand2,minindexcand,minstrokecand;

            // One list per feature, each holding one inner list per stroke. li1–li5 hold sin, cos,
            // distance, bridge and stroke index; li6–li8 hold dx, dy and stroke-index difference
            // to the nearest point in another stroke; li9–li11 and li12–li14 hold the same for the
            // second and third closest strokes.
            List<List<double>> li1=new List<List<double>>();
            List<List<double>> li2 = new List<List<double>>();
            List<List<double>> li3 = new List<List<double>>();
            List<List<double>> li4 = new List<List<double>>();
            List<List<double>> li5 = new List<List<double>>();
            List<List<double>> li6 = new List<List<double>>();
            List<List<double>> li7 = new List<List<double>>();
            List<List<double>> li8 = new List<List<double>>();
            List<List<double>> li9 = new List<List<double>>();
            List<List<double>> li10 = new List<List<double>>();
            List<List<double>> li11 = new List<List<double>>();
            List<List<double>> li12 = new List<List<double>>();
            List<List<double>> li13 = new List<List<double>>();
            List<List<double>> li14 = new List<List<double>>();

            double sinn, cosinus, distnd,bridg,indnd;


            for (int i = 0; i < strokes.Count; i++)
            {
                // An inner list is added for every stroke, even one that ends up with no kept
                // points, so the indices of these lists match stroke indices.
                li1.Add(new List<double>());
                li2.Add(new List<double>());
                li3.Add(new List<double>());
                li4.Add(new List<double>());
                li5.Add(new List<double>());
                li6.Add(new List<double>());
                li7.Add(new List<double>());
                li8.Add(new List<double>());
                li9.Add(new List<double>());
                li10.Add(new List<double>());
                li11.Add(new List<double>());
                li12.Add(new List<double>());
                li13.Add(new List<double>());
                li14.Add(new List<double>());
                for (int j = 0; j < strokes[i].Length; j++)
                {
                    // Same exclusion as the other methods: the chain's very first and very last
                    // points have a neighbour on one side only.
                    if (!(i == 0 && j == 0) && !(i == strokes.Count - 1 && j == strokes[i].Length - 1))
                    {
                        {

                            Point p = strokes[i][j];
                            Point prev = (j == 0) ?
                                ((i == 0) ? new Point() : (strokes[i - 1][strokes[i - 1].Length - 1])) : (strokes[i][j - 1]);
                            Point next = (j == strokes[i].Length - 1) ?
                                ((i == strokes.Count - 1) ? new Point() : (strokes[i + 1][0])) : (strokes[i][j + 1]);
                            vectora.X = p.X - prev.X; vectora.Y = p.Y - prev.Y;
                            vectorb.X = next.X - p.X; vectorb.Y = next.Y - p.Y;
                            angle = Math.Acos((vectora.X * vectorb.X + vectora.Y * vectorb.Y) /
                                (Math.Sqrt(vectora.X * vectora.X + vectora.Y * vectora.Y) *
                                Math.Sqrt(vectorb.X * vectorb.X + vectorb.Y * vectorb.Y)));
                            if (double.IsNaN(angle))
                                angle = 0;
                            msin = Math.Sin(angle);
                            mcos = Math.Cos(angle);
                            mdistance = p.Distance(prev) + p.Distance(next);
                            mbridge = (j == 0 || j == strokes[i].Length - 1) ? 1 : 0;
                            mind = 1.0 * i;
                            li1[i].Add(msin);
                            li2[i].Add(mcos);
                            li3[i].Add(mdistance);
                            li4[i].Add(mbridge);
                            li5[i].Add(mind);
                            
                            //minimalna vzdialenost
                            //find first
                            mindist = Double.MaxValue;
                            // Nearest point over all strokes except the current one. This search
                            // and the two below scan every point of every other stroke, so the
                            // work grows with the square of the total point count.
                            minstroke = 0;
                            minindex = 0;
                            for (int k = 0; k < strokes.Count; k++)
                            {
                                // Points of the point's own stroke are never candidates.
                                if (k != i)
                                {
                                    for (int l = 0; l < strokes[k].Length; l++)
                                    {
                                        var tmpp = p.Distance(strokes[k][l]);
                                        if (tmpp < mindist)
                                        {
                                            mindist = tmpp;
                                            minstroke = k;
                                            minindex = l;
                                        }
                                    }
                                }
                            }
                           
                            // Second search skips the current stroke and the winning stroke, so it
                            // finds the nearest point in a different stroke.
                            mindistcand = Double.MaxValue;
                            minstrokecand = 0;
                            minindexcand = 0;
                            for (int k = 0; k < strokes.Count; k++)
                            {
                                if (k != i && k != minstroke)
                                {
                                    for (int l = 0; l < strokes[k].Length; l++)
                                    {
                                        var tmpp = p.Distance(strokes[k][l]);
                                        if (tmpp < mindistcand)
                                        {
                                            mindistcand = tmpp;
                                            minstrokecand = k;
                                            minindexcand = l;
                                        }
                                    }
                                }
                            }

                            // Third search also skips the second stroke. When there are fewer than
                            // four strokes a search may find nothing; its stroke and point indices
                            // then stay 0, and the offsets below are taken to the first point of
                            // stroke 0.
                            mindistcand2 = Double.MaxValue;
                            minstrokecand2 = 0;
                            minindexcand2 = 0;
                            for (int k = 0; k < strokes.Count; k++)
                            {
                                if (k != i && k != minstroke && k!=minstrokecand)
                                {
                                    for (int l = 0; l < strokes[k].Length; l++)
                                    {
                                        var tmpp = p.Distance(strokes[k][l]);
                                        if (tmpp < mindistcand2)
                                        {
                                            mindistcand2 = tmpp;
                                            minstrokecand2 = k;
                                            minindexcand2 = l;
                                        }
                                    }
                                }
                            }

                            // Example: p = (10,10) with the nearest point (13,6) in stroke 2 while
                            // i = 4 gives dx 3, dy −4 and stroke difference −2.
                            var mmax = strokes[minstroke][minindex];
                            var mmaxcand = strokes[minstrokecand][minindexcand];
                            var mmax2cand = strokes[minstrokecand2][minindexcand2];
                            li6[i].Add(mmax.X - p.X);
                            li7[i].Add(mmax.Y - p.Y);
                            li8[i].Add(minstroke - i);

                            li9[i].Add(mmaxcand.X - p.X);
                            li10[i].Add(mmaxcand.Y - p.Y);
                            li11[i].Add(minstrokecand - i);

                            li12[i].Add(mmax2cand.X - p.X);
                            li13[i].Add(mmax2cand.Y - p.Y);
                            li14[i].Add(minstrokecand2 - i);
                            
                        }
                    }
                }
            }

            sinn = 0;
            cosinus = 0;
            distnd = 0;
            bridg = 0;
            indnd = 0;
            var mdistx = 0.0;
            var mdisty = 0.0;
            var mdiststr = 0.0;
            var mdistsx = 0.0;
            var mdistsy = 0.0;
            var mdiststrs = 0.0;
            var mdists2x = 0.0;
            var mdists2y = 0.0;
            var mdiststrs2 = 0.0;
            var counter = 0;
            // First pass: means of all fourteen features over every kept point of every stroke.
            // With no kept points at all, counter stays 0 and the means become NaN.
            for(int i=0; i<li1.Count;i++)
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counter++;
                    sinn += li1[i][j];
                    cosinus += li2[i][j];
                    distnd += li3[i][j];
                    bridg += li4[i][j];
                    indnd += li5[i][j];
                    mdistx += li6[i][j];
                    mdisty += li7[i][j];
                    mdiststr += li8[i][j];
                    mdistsx += li9[i][j];
                    mdistsy += li10[i][j];
                    mdiststrs += li11[i][j];
                    mdists2x += li12[i][j];
                    mdists2y += li13[i][j];
                    mdiststrs2 += li14[i][j];

                }
            
            sinn = sinn / counter;
            cosinus = cosinus / counter;
            distnd = distnd / counter;
            bridg = bridg / counter;
            indnd = indnd / counter;
            mdistx = mdistx / counter;
            mdisty = mdisty / counter;
            mdiststr = mdiststr / counter;
            mdistsx = mdistsx / counter;
            mdistsy = mdistsy / counter;
            mdiststrs = mdiststrs / counter;
            mdists2x = mdists2x / counter;
            mdists2y = mdists2y / counter;
            mdiststrs2 = mdiststrs2 / counter;

            var varisin=0.0;
            var varicos=0.0;
            var varidist=0.0;
            var varibridg=0.0;
            var variind=0.0;
            var variminx=0.0;
            var variminy=0.0;
            var varstr=0.0;
            var varcandx=0.0;
            var varcandy=0.0;
            var varstrs=0.0;
            var varcand2x=0.0;
            var varcand2y=0.0;
            var varstrs2=0.0;
            counter = 0;
            // Second pass: population variance of each feature around the means just found; the
            // sum is divided by the count, not by count − 1.
            for (int i = 0; i < li1.Count; i++)
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counter++;
                    varisin += (li1[i][j] - sinn)*(li1[i][j] - sinn);
                    varicos += (li2[i][j] - cosinus) * (li2[i][j] - cosinus);
                    varidist += (li3[i][j] - distnd) * (li3[i][j] - distnd);
                    varibridg += (li4[i][j] - bridg) * (li4[i][j] - bridg);
                    variind += (li5[i][j] - indnd) * (li5[i][j] - indnd);
                    variminx += (li6[i][j] - mdistx) * (li6[i][j] - mdistx);
                    variminy += (li7[i][j] - mdisty) * (li7[i][j] - mdisty);
                    varstr += (li8[i][j] - mdiststr) * (li8[i][j] - mdiststr);
                    varcandx += (li9[i][j] - mdistsx) * (li9[i][j] - mdistsx);
                    varcandy += (li10[i][j] - mdistsy) * (li10[i][j] - mdistsy);
                    varstrs += (li11[i][j] - mdiststrs) * (li11[i][j] - mdiststrs);
                    varcand2x += (li12[i][j] - mdists2x) * (li12[i][j] - mdists2x);
                    varcand2y += (li13[i][j] - mdists2y) * (li13[i][j] - mdists2y);
                    varstrs2 += (li14[i][j] - mdiststrs2) * (li14[i][j] - mdiststrs2);
                }
            variminx = variminx / counter;
            variminy = variminy / counter;
            varstr = varstr / counter;
            varcandx = varcandx / counter;
            varcandy = varcandy / counter;
            varstrs = varstrs / counter;
            varcand2x = varcand2x / counter;
            varcand2y = varcand2y / counter;
            varstrs2 = varstrs2 / counter;
            varicos = varicos / counter;
            varidist = varidist / counter;
            varibridg = varibridg / counter;
            variind = variind / counter;
            varisin = varisin / counter;
            

            // Each value is written as (value − mean) / variance. A feature that has the same
            // value at every point has variance 0, and its column comes out NaN.
            for(int i =0;i<li1.Count;i++)
            {
            string line = "";
                for(int j=0;j<li1[i].Count;j++)
                {
                    sin = (li1[i][j] - sinn) / varisin;
                    cos = (li2[i][j] - cosinus) / varicos;
                    distance = (li3[i][j] - distnd) / varidist;
                    bridge = (li4[i][j] - bridg) / varibridg;
                    ind = (li5[i][j] - indnd) / variind;



                    var minx = (li6[i][j] - mdistx) / variminx;
                    var miny = (li7[i][j] - mdisty) / variminy;
                    var minstr = (li8[i][j] - mdiststr) / varstr;

                    var mminx = (li9[i][j] - mdistsx) / varcandx;
                    var mminy = (li10[i][j] - mdistsy) / varcandy;
                    var mminstr = (li11[i][j] - mdiststrs) / varstrs;

                    var molminx = (li12[i][j] - mdists2x) / varcand2x;
                    var molminy = (li13[i][j] - mdists2y) / varcand2y;
                    var molminstr = (li14[i][j] - mdiststrs2) / varstrs2;
                    
                    line += sin.ToString(CultureInfo.InvariantCulture) + "," + cos.ToString(CultureInfo.InvariantCulture) + "," + distance.ToString(CultureInfo.InvariantCulture) + "," + bridge.ToString(CultureInfo.InvariantCulture) + "," + ind.ToString(CultureInfo.InvariantCulture) + "," + minx.ToString(CultureInfo.InvariantCulture) + "," + miny.ToString(CultureInfo.InvariantCulture) + "," + minstr.ToString(CultureInfo.InvariantCulture) + ","
                                + mminx.ToString(CultureInfo.InvariantCulture) + "," + mminy.ToString(CultureInfo.InvariantCulture) + "," + mminstr.ToString(CultureInfo.InvariantCulture) + "," + molminx.ToString(CultureInfo.InvariantCulture) + "," + molminy.ToString(CultureInfo.InvariantCulture) + "," + molminstr.ToString(CultureInfo.InvariantCulture) + ";"; 

                }
                // The label is appended to every stroke line, including lines of strokes with no
                // kept points.
                line += "|" + strokes[i].mode.ToString();

                 output.Add(line);
            }
        }

        /// <summary>
        /// Feature matrix for one symbol, with one row per feature and one column per point in
        /// drawing order, plus the symbol's name. Because this is a struct, calling Normalize on a
        /// copy, such as one read from a List, sets normSeq on that copy only.
        /// </summary>
        public struct SymbolSequence
        {
            public double[,] sequence;
            public double[,] normSeq;
            public string name;
            public int id;

            /// <summary>
            /// Fills normSeq by dividing each row by its mean over the columns. Example: row [2, 4]
            /// has mean 3 and becomes [0.667, 1.333]. A row with mean 0 yields NaN or infinities.
            /// </summary>
            public void Normalize()
            {

                normSeq = new double[sequence.GetLength(0), sequence.GetLength(1)];

                double[] means = new double[sequence.GetLength(0)];
                for (int i = 0; i < sequence.GetLength(1); i++)
                    for (int j = 0; j < sequence.GetLength(0); j++)
                        means[j] += sequence[j, i];
                for (int i = 0; i < sequence.GetLength(0); i++)
                    means[i] /= sequence.GetLength(1);

                for (int i = 0; i < sequence.GetLength(1); i++)
                    for (int j = 0; j < sequence.GetLength(0); j++)
                        normSeq[j, i] = sequence[j, i] / means[j];
            }

            /// <summary>
            /// Same as Normalize except that the row sum is used in place of the mean. Example: row
            /// [2, 4] has sum 6 and becomes [0.333, 0.667].
            /// </summary>
            public void Normalize2()
            {
                normSeq = new double[sequence.GetLength(0), sequence.GetLength(1)];

                double[] means = new double[sequence.GetLength(0)];
                for (int i = 0; i < sequence.GetLength(1); i++)
                    for (int j = 0; j < sequence.GetLength(0); j++)
                        means[j] += sequence[j, i];
                

                for (int i = 0; i < sequence.GetLength(1); i++)
                    for (int j = 0; j < sequence.GetLength(0); j++)
                        normSeq[j, i] = sequence[j, i] / means[j];
            }
        }

        /// <summary>
        /// Describes each symbol by its point coordinates relative to the top-left of its bounds,
        /// taken in two orders: once sorted with CompareByX and once with CompareByY. Each line
        /// holds "x,y,x2,y2;" per point and "|classId", with every column standardized over all
        /// symbols together.
        /// </summary>
        public static void GetSymbolFeaturesString(List<SymbolInstance> symbols,List<string> output)
        {
            List<List<double>>li1=new List<List<double>>();
            List<List<double>>li2 = new List<List<double>>();
            List<List<double>>li3 = new List<List<double>>();
            List<List<double>>li4 = new List<List<double>>();

            double pointx, pointy, minx,mx,my;
            
            for (int i = 0; i < symbols.Count; i++)
            {
                // The bounds location serves as the origin, so coordinates are measured from the
                // symbol's own corner and do not depend on where it was drawn.
                minx = symbols[i].Strokes.Bounds.Location.X;

                var min = new Point(minx,symbols[i].Strokes.Bounds.Location.Y);
                li1.Add(new List<double>());
                li2.Add(new List<double>());
                li3.Add(new List<double>());
                li4.Add(new List<double>());

                // Points from all of the symbol's strokes are pooled, so stroke order and
                // boundaries no longer matter here.
                List<Point> points = new List<Point>();
                for (int j = 0; j < symbols[i].Strokes  .Count; j++)
                {
                    points.AddRange(symbols[i].Strokes[j].Points);
                } 
                
                //x sort
                points.Sort(Point.CompareByX);
                for (int j = 0; j < points.Count; j++)
                {
                    var p = points[j];
                    pointx = p.X - min.X;
                    pointy = points[j].Y-min.Y;
                    li1[i].Add(pointx);
                    li2[i].Add(pointy);
                }

               // The list is sorted again in place. List.Sort is not stable, so points with equal
               // Y are not guaranteed to keep their X order.
               points.Sort(Point.CompareByY);
               for (int j = 0; j < points.Count; j++)
               {
                   var p = points[j];
                   pointx = p.X - min.X;
                   pointy = points[j].Y-min.Y;
                   li3[i].Add(pointx);
                   li4[i].Add(pointy);
                }
            }

            // Means and variances are taken over every point of every symbol, so one symbol's
            // values depend on the whole batch passed in.
            mx=0.0;
            my=0.0;
            var mxy = 0.0;
            var myy = 0.0;
            var counterz = 0;

            for (int i = 0; i < li1.Count; i++)
            {
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counterz++;
                    mx += li1[i][j];
                    my += li2[i][j];
                    mxy += li3[i][j];
                    myy += li4[i][j];

                }
            }
            mx = mx / counterz;
            my = my / counterz;
            mxy = mxy / counterz;
            myy = myy / counterz;

            var vx = 0.0;
            var vy = 0.0;
            var vxy = 0.0;
            var vyy = 0.0;
            counterz = 0;

            for (int i = 0; i < li1.Count; i++)
            {
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counterz++;
                    vx += (li1[i][j]-mx) * (li1[i][j]-mx);
                    vy += (li2[i][j]-my) * (li2[i][j]-my);
                    vxy += (li3[i][j]-mxy) * (li3[i][j]-mxy);
                    vyy += (li4[i][j]-myy) * (li4[i][j]-myy);

                }
            }
            vx = vx / counterz;
            vy = vy / counterz;
            vxy = vxy / counterz;
            vyy = vyy / counterz;


            for (int i = 0; i < li1.Count; i++)
            {
                string line = "";

                for (int j = 0; j < li1[i].Count; j++)
                {
                    // Standardized as (value − mean) / variance; a batch in which a coordinate has
                    // the same value at every point gives variance 0 and NaN values.
                    pointx = (li1[i][j]-mx)/vx;
                    pointy = (li2[i][j] - my) / vy;
                    var pointx2 = (li3[i][j] - mxy) / vxy;
                    var pointy2 = (li4[i][j] - myy) / vyy;
                    line += pointx.ToString(CultureInfo.InvariantCulture) + "," + pointy.ToString(CultureInfo.InvariantCulture) + "," + pointx2.ToString(CultureInfo.InvariantCulture) + "," + pointy2.ToString(CultureInfo.InvariantCulture) + ";";
                    
                    

                }
                // The class id string comes from the symbol name; see SymbolNameToId for unknown
                // names.
                line += "|"+SymbolNameToId(symbols[i].Name);
                output.Add(line);
            }
        }

        /// <summary>
        /// Produces for each symbol a 5 × n matrix (sin, cos, distance, bridge, stroke Id) over its
        /// points in drawing order and adds it to output as a SymbolSequence. The features are
        /// computed as in GetFeaturesString, but within each symbol's own strokes, and are
        /// standardized with statistics pooled over all symbols.
        /// </summary>
        public static void GetSymbolFeaturesOtteStruct(List<SymbolInstance> symbols, List<SymbolSequence> output)
        {
            Point vectora = new Point();
            Point vectorb = new Point();
            double angle = 0;
            double msin = 0, mcos = 0, mdistance = 0, mbridge = 0, mind = 0;
            double sin, cos, distance, bridge, ind;

            List<List<double>> li1 = new List<List<double>>();
            List<List<double>> li2 = new List<List<double>>();
            List<List<double>> li3 = new List<List<double>>();
            List<List<double>> li4 = new List<List<double>>();
            List<List<double>> li5 = new List<List<double>>();

            double sinn, cosinus, distnd, bridg, indnd;


            for (int i = 0; i < symbols.Count;i++)
            {
                li1.Add(new List<double>());
                li2.Add(new List<double>());
                li3.Add(new List<double>());
                li4.Add(new List<double>());
                li5.Add(new List<double>());
                Strokes cluster = symbols[i].Strokes;
                for (int j = 0; j < cluster.Count; j++)
                {
                    
                    for (int k = 0; k < cluster[j].Length; k++)
                    {
                        // Within a symbol, its strokes form one chain: its first point and its
                        // last point are skipped because each has a neighbour on one side only.
                        if(!(j==0 && k==0) && !(j==cluster.Count-1 && k== cluster[j].Length-1))
                        { 
                        
                        Point p = cluster[j][k];
                        Point prev = (k == 0) ?
                            ((j == 0) ? new Point() : (cluster[j - 1][cluster[j - 1].Length - 1])) : (cluster[j][k - 1]);
                        Point next = (k == cluster[j].Length - 1) ?
                            ((j == cluster.Count - 1) ? new Point() : (cluster[j + 1][0])) : (cluster[j][k + 1]);
                        vectora.X = p.X - prev.X; vectora.Y = p.Y - prev.Y;
                        vectorb.X = next.X - p.X; vectorb.Y = next.Y - p.Y;
                        angle = Math.Acos((vectora.X * vectorb.X + vectora.Y * vectorb.Y) /
                            (Math.Sqrt(vectora.X * vectora.X + vectora.Y * vectora.Y) *
                            Math.Sqrt(vectorb.X * vectorb.X + vectorb.Y * vectorb.Y)));
                        if (double.IsNaN(angle))
                            angle = 0;
                        msin = Math.Sin(angle);
                        mcos = Math.Cos(angle);
                        mdistance = p.Distance(prev) + p.Distance(next);
                        mbridge = (k == 0 || k == cluster[j].Length - 1) ? 1 : 0;
                        // Unlike the stroke-level methods, the fifth feature is the stroke's Id,
                        // not its position within the symbol.
                        mind = 1.0 * cluster[j].Id;
                        li1[i].Add(msin);
                        li2[i].Add(mcos);
                        li3[i].Add(mdistance);
                        li4[i].Add(mbridge);
                        li5[i].Add(mind);
                        }

                    }

                }
            }

            sinn = 0;
            cosinus = 0;
            distnd = 0;
            bridg = 0;
            indnd = 0;
            var counter = 0;
            for (int i = 0; i < li1.Count; i++)
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counter++;
                    sinn += li1[i][j];
                    cosinus += li2[i][j];
                    distnd += li3[i][j];
                    bridg += li4[i][j];
                    indnd += li5[i][j];

                }

            sinn = sinn / counter;
            cosinus = cosinus / counter;
            distnd = distnd / counter;
            bridg = bridg / counter;
            indnd = indnd / counter;

            var varisin = 0.0;
            var varicos = 0.0;
            var varidist = 0.0;
            var varibridg = 0.0;
            var variind = 0.0;
            counter = 0;
            // Population variance: the sum of squared deviations divided by the number of points.
            for (int i = 0; i < li1.Count; i++)
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counter++;
                    varisin += (li1[i][j] - sinn) * (li1[i][j] - sinn);
                    varicos += (li2[i][j] - cosinus) * (li2[i][j] - cosinus);
                    varidist += (li3[i][j] - distnd) * (li3[i][j] - distnd);
                    varibridg += (li4[i][j] - bridg) * (li4[i][j] - bridg);
                    variind += (li5[i][j] - indnd) * (li5[i][j] - indnd);

                }
            
            varicos = varicos / counter;
            varidist = varidist / counter;
            varibridg = varibridg / counter;
            variind = variind / counter;
            varisin = varisin / counter;


            for (int i = 0; i < li1.Count; i++)
            {
                // Row r holds feature r, and column j is the j-th kept point of the symbol; a
                // symbol with no kept points gets a 5 × 0 matrix.
                var localseq = new double[5, li1[i].Count];
                for (int j = 0; j < li1[i].Count; j++)
                {
                    sin = (li1[i][j] - sinn) / varisin;
                    cos = (li2[i][j] - cosinus) / varicos;
                    distance = (li3[i][j] - distnd) / varidist;
                    bridge = (li4[i][j] - bridg) / varibridg;
                    ind = (li5[i][j] - indnd) / variind;
                    localseq[0, j] = sin;
                    localseq[1, j] = cos;
                    localseq[2, j] = distance;
                    localseq[3, j] = bridge;
                    localseq[4, j] = ind;

                }
                // Only sequence and name are filled in; normSeq stays unset until Normalize or
                // Normalize2 is called on the stored value.
                var seq=new SymbolSequence();
                seq.sequence = localseq;
                seq.name = symbols[i].Name;
                output.Add(seq);
            }

        }

        /// <summary>
        /// Same per-symbol, pooled-standardized five-feature sequence as
        /// GetSymbolFeaturesOtteStruct, written as one text line per symbol:
        /// "sin,cos,dist,bridge,id;" for each point, then "|" and the class id. Both methods must
        /// stay in step if the shared feature code changes.
        /// </summary>
        public static void GetSymbolFeaturesOtteString(List<SymbolInstance> symbols, List<string> output)
        {
           
            Point vectora = new Point();
            Point vectorb = new Point();
            double angle = 0;
            double msin = 0, mcos = 0, mdistance = 0, mbridge = 0, mind = 0;
            double sin, cos, distance, bridge, ind;

            List<List<double>> li1 = new List<List<double>>();
            List<List<double>> li2 = new List<List<double>>();
            List<List<double>> li3 = new List<List<double>>();
            List<List<double>> li4 = new List<List<double>>();
            List<List<double>> li5 = new List<List<double>>();

            double sinn, cosinus, distnd, bridg, indnd;


            for (int i = 0; i < symbols.Count; i++)
            {
                li1.Add(new List<double>());
                li2.Add(new List<double>());
                li3.Add(new List<double>());
                li4.Add(new List<double>());
                li5.Add(new List<double>());
                Strokes cluster = symbols[i].Strokes;
                for (int j = 0; j < cluster.Count; j++)
                {

                    for (int k = 0; k < cluster[j].Length; k++)
                    {
                        if (!(j == 0 && k == 0) && !(j == cluster.Count - 1 && k == cluster[j].Length - 1))
                        {

                            Point p = cluster[j][k];
                            Point prev = (k == 0) ?
                                ((j == 0) ? new Point() : (cluster[j - 1][cluster[j - 1].Length - 1])) : (cluster[j][k - 1]);
                            Point next = (k == cluster[j].Length - 1) ?
                                ((j == cluster.Count - 1) ? new Point() : (cluster[j + 1][0])) : (cluster[j][k + 1]);
                            vectora.X = p.X - prev.X; vectora.Y = p.Y - prev.Y;
                            vectorb.X = next.X - p.X; vectorb.Y = next.Y - p.Y;
                            angle = Math.Acos((vectora.X * vectorb.X + vectora.Y * vectorb.Y) /
                                (Math.Sqrt(vectora.X * vectora.X + vectora.Y * vectora.Y) *
                                Math.Sqrt(vectorb.X * vectorb.X + vectorb.Y * vectorb.Y)));
                            if (double.IsNaN(angle))
                                angle = 0;
                            msin = Math.Sin(angle);
                            mcos = Math.Cos(angle);
                            mdistance = p.Distance(prev) + p.Distance(next);
                            mbridge = (k == 0 || k == cluster[j].Length - 1) ? 1 : 0;
                            // Stroke Id, as in the struct variant, so both outputs carry the same
                            // fifth column.
                            mind = 1.0 * cluster[j].Id;
                            li1[i].Add(msin);
                            li2[i].Add(mcos);
                            li3[i].Add(mdistance);
                            li4[i].Add(mbridge);
                            li5[i].Add(mind);
                        }

                    }

                }
            }

            sinn = 0;
            cosinus = 0;
            distnd = 0;
            bridg = 0;
            indnd = 0;
            var counter = 0;
            // Pooled mean over every kept point of every symbol; the text for one symbol therefore
            // depends on the rest of the batch.
            for (int i = 0; i < li1.Count; i++)
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counter++;
                    sinn += li1[i][j];
                    cosinus += li2[i][j];
                    distnd += li3[i][j];
                    bridg += li4[i][j];
                    indnd += li5[i][j];

                }

            sinn = sinn / counter;
            cosinus = cosinus / counter;
            distnd = distnd / counter;
            bridg = bridg / counter;
            indnd = indnd / counter;

            var varisin = 0.0;
            var varicos = 0.0;
            var varidist = 0.0;
            var varibridg = 0.0;
            var variind = 0.0;
            counter = 0;
            for (int i = 0; i < li1.Count; i++)
                for (int j = 0; j < li1[i].Count; j++)
                {
                    counter++;
                    varisin += (li1[i][j] - sinn) * (li1[i][j] - sinn);
                    varicos += (li2[i][j] - cosinus) * (li2[i][j] - cosinus);
                    varidist += (li3[i][j] - distnd) * (li3[i][j] - distnd);
                    varibridg += (li4[i][j] - bridg) * (li4[i][j] - bridg);
                    variind += (li5[i][j] - indnd) * (li5[i][j] - indnd);

                }

            varicos = varicos / counter;
            varidist = varidist / counter;
            varibridg = varibridg / counter;
            variind = variind / counter;
            varisin = varisin / counter;


            // Values are invariant-culture text separated by ',' within a point and ';' between
            // points, with the label after '|'.
            for (int i = 0; i < li1.Count; i++)
            {
                string output_signal = "";
                for (int j = 0; j < li1[i].Count; j++)
                {
                    sin = (li1[i][j] - sinn) / varisin;
                    cos = (li2[i][j] - cosinus) / varicos;
                    distance = (li3[i][j] - distnd) / varidist;
                    bridge = (li4[i][j] - bridg) / varibridg;
                    ind = (li5[i][j] - indnd) / variind;

                    output_signal += sin.ToString(CultureInfo.InvariantCulture) + "," + cos.ToString(CultureInfo.InvariantCulture) + "," + distance.ToString(CultureInfo.InvariantCulture) + "," + bridge.ToString(CultureInfo.InvariantCulture) + "," + ind.ToString(CultureInfo.InvariantCulture) + ";";

                }
                output_signal += "|" + SymbolNameToId(symbols[i].Name);
               
                output.Add(output_signal);
            }
        }

        /// <summary>
        /// Maps a symbol name to a class number written as text with one decimal place, for example
        /// "decision" to "3.0".
        /// </summary>
        private static string SymbolNameToId(string name)
        {
            switch (name)
            {
                case "arrow": return "0.0";//0            
                case "connection": return "1.0";//1            
                case "data": return "2.0";            //2
                case "decision": return "3.0";//3            
                case "process": return "4.0";//4            
                case "terminator": return "5.0";            //5

                // Any name not listed, including null, falls back to "0.0", the same value as
                // "arrow".
                default: return "0.0";
            }
        }
    }
}
