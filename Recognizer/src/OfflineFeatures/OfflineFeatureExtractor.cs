/*
 * Turns a pen pattern into the output of Normalizer.Normalize followed by 512 direction features.
 * Each stroke segment is rasterised into eight 64 by 64 planes, and the segment's x and y signs
 * decide which planes receive its horizontal, vertical and diagonal steps. SpatialFtr then blurs
 * each plane around an 8 by 8 grid of centres and compresses the sums with a square root. The
 * planes and the sax, say, mat0, mat1 and mat2 fields are overwritten on every call, so calls on
 * one instance must not overlap.
 */
using System;
using System.Linq;

namespace Recognizer.OfflineFeatures
{
    public class OfflineFeatureExtractor
    {
        private Normalizer normalizer;

        /// <summary>
        /// filter[i][j] is the kernel weight for a cell i rows and j columns from a sample centre;
        /// only the first wn rows and columns are filled.
        /// </summary>
        private double[][] filter;
        private int OverCount = 0;


        private int normalizedSize = 64;
        private int type = 8;
        private int divCount = 8;

        /// <summary>
        /// mat holds the planes, indexed x * normalizedSize + y; mat0, mat1 and mat2 are the planes
        /// SetVector picked for the current segment, and sax and say are its x and y step signs.
        /// </summary>
        ushort[][] mat;
        ushort[] mat0, mat1, mat2;
        int sax, say, wn;


        public OfflineFeatureExtractor()
        {

            normalizer = new Normalizer();
            mat = new ushort[type][];

            // wn = 64 / 8 + 1 = 9 cells is the kernel reach, one more than the spacing of the
            // centres.
            wn = normalizedSize / divCount + 1;

            int i, j;
            double[] cdst = new double[100 + 10];

            double temp;
            short myFilterSize;

            // temp is about 3.60 here, so myFilterSize = 2 * 3.60² truncated to 25.
            temp = ((float)(wn - 1)) * 1.414 / 3.1415;

            myFilterSize = (short)(2 * temp * temp);


            for (i = 0; i < wn; i++)
            {
                temp = (i + 0.5) * (i + 0.5);
                // Distances are taken to cell centres: cdst[0] = exp(-0.25 / 25) ≈ 0.99 and
                // cdst[8] = exp(-72.25 / 25) ≈ 0.056.
                cdst[i] = Math.Exp(-(temp / myFilterSize));
            }

            filter = new double[100 + 10][];
            for (i = 0; i < wn; i++)
            {
                filter[i] = new double[100 + 10];
                for (j = 0; j < wn; j++)
                {
                    filter[i][j] = cdst[i] * cdst[j];
                }
            }
        }

        public short[] ExtractOfflineFeatures(Pattern pattern)
        {
            if (pattern.Strokes.Count == 0)
            {
                return null;
            }

            OverCount = 0;

            short[] normalizedFeatures = normalizer.Normalize(pattern, normalizedSize);
            // FeatureExtraction runs on the pattern after Normalize has been given it; the rounded
            // point coordinates are used directly as cell indices, so they must lie between 0 and
            // 63.
            short[] extractedFeatures = FeatureExtraction(pattern);

            return normalizedFeatures.Concat(extractedFeatures).ToArray();
        }



        private short[] FeatureExtraction(Pattern pattern)
        {
            int n = normalizedSize * normalizedSize;

            for (int i = 0; i < 8; i++)
            {
                mat[i] = new ushort[n];
            }

            int i2;
            int x0, x1, y0, y1;


            for (int strokeCount = 0; strokeCount < pattern.Strokes.Count; strokeCount++)
            {
                Point p0 = pattern.Strokes[strokeCount][0];
                x0 = (int)p0.X;
                y0 = (int)p0.Y;

                for (int j = 1; j < pattern.Strokes[strokeCount].Count; j++)
                {
                    Point p1 = pattern.Strokes[strokeCount][j];
                    x1 = (int)p1.X;
                    y1 = (int)p1.Y;

                    SetVector(x0, x1, y0, y1);

                    x0 = x1;
                    y0 = y1;
                }
            }

            for (int j = 0; j < 8; j++)
            {
                ushort[] m = mat[j];
                for (i2 = 0; i2 < n; i2++)
                {
                    // Each step adds 100 per cell, so with this cap a cell hit twice counts as 1.7
                    // rather than 2.0 in SpatialFtr.
                    if (m[i2] > 170)
                    {
                        m[i2] = 170;
                    }
                }
            }

            return SpatialFtr(mat, normalizedSize, normalizedSize, divCount);
        }




        void SetVector(int x0, int x1, int y0, int y1)
        {
            if (x0 == x1 && y0 == y1)
            {
                return;
            }

            if (x0 < x1)
            {
                if (y0 < y1)
                {
                    sax = 1;
                    say = 1;                    
                    mat0 = mat[0];
                    mat1 = mat[1];
                    mat2 = mat[2];
                    // Segments with y1 > y0 go to LineMat1; all others, flat ones included, go to
                    // LineMat1V with say = -1.
                    LineMat1(x0, x1, y0, y1);
                }
                else
                {
                    sax = 1;
                    say = -1;
                    mat0 = mat[0];
                    mat1 = mat[7];
                    mat2 = mat[6];
                    LineMat1V(x0, x1, y0, y1);
                }
            }
            else
            {
                if (y0 < y1)
                {
                    sax = -1;
                    say = 1;
                    mat0 = mat[4];
                    mat1 = mat[3];
                    mat2 = mat[2];
                    LineMat1(x0, x1, y0, y1);
                }
                else
                {
                    sax = -1;
                    say = -1;
                    mat0 = mat[4];
                    mat1 = mat[5];
                    mat2 = mat[6];
                    LineMat1V(x0, x1, y0, y1);
                }
            }
        }



        
        /// <summary>
        /// Walks the segment one column at a time in steps of sax, adding 100 to pairs of cells:
        /// mat0 for a flat step, mat2 for each row climbed, and at each row change the last mat2
        /// pair is moved into mat1 as a diagonal. From (0,0) to (2,2), mat1 gets 100 at (0,0) and
        /// (1,1), then at (1,1) and (2,2), leaving 200 at (1,1) before the cap.
        /// </summary>
        void LineMat1(int x0, int x1, int y0, int y1)
        {
            // dx and dy count the end cell as well, so a run from 0 to 2 spans 3; x_g is the row
            // change per column.
            int dx = x1 - x0 + sax, dy = y1 - y0 + say;
            float x_g = (float)dy / (float)dx;

            int x1_g = x0;
            int y1_g = y0;

            // The added 0.5 makes the int cast of sumx + x2 * x_g round the row to the nearest
            // cell.
            float sumx = (float)(y0 - x_g * x0 + 0.5);

            int sax_t_wid = sax * normalizedSize;

            while (true)
            {
                int x2 = x1_g + sax;
                int y2 = (int)(sumx + x2 * x_g);

                if (y2 >= y1)
                {
                    y2 = y1;
                }

                int x1_g_wid = x1_g * normalizedSize;
                int x2_g_wid = y1_g + x1_g_wid;

                // The end test runs before any marking, so the last cell is only marked as the far
                // cell of a pair.
                if (x1_g == x1 && y1_g == y1)
                {
                    return;
                }

                if (y1_g == y2)
                {
                    mat0[x2_g_wid] += 100;
                    mat0[x2_g_wid + sax_t_wid] += 100;
                }
                else
                {
                    while (y1_g != y2)
                    {
                        x2_g_wid = y1_g + x1_g_wid;
                        mat2[x2_g_wid] += 100;
                        mat2[x2_g_wid + say] += 100;

                        y1_g += say;
                        if (y1_g == y2)
                        {
                            break;
                        }
                    }


                    if (x1_g == x1 && y1_g == y1)
                    {
                        return;
                    }

                    int y2_wid = y2 + x1_g_wid;
                    int x2_mat = y2_wid - say;

                    // The vertical pair just added is taken back out of mat2 and put into mat1 at
                    // the cell before the turn and at the cell in the next column on the new row.
                    mat2[x2_mat] -= 100;
                    mat2[y2_wid] -= 100;
                    mat1[x2_mat] += 100;
                    mat1[y2_wid + sax_t_wid] += 100;
                }

                x1_g = x2;
            }

        }



        /// <summary>
        /// Same walk as LineMat1 for segments whose y does not rise; only the clamp differs,
        /// keeping y2 from going below y1.
        /// </summary>
        void LineMat1V(int x0, int x1, int y0, int y1)
        {
            int dx = x1 - x0 + sax, dy = y1 - y0 + say;
            float x_g = (float)dy / (float)dx;

            int x1_g = x0;
            int y1_g = y0;

            float sumx = (float)(y0 - x_g * x0 + 0.5);

            int sax_t_wid = sax * normalizedSize;

            while (true)
            {
                int x2 = x1_g + sax;
                int y2 = (int)(sumx + x2 * x_g);

                if (y2 < y1)
                {
                    y2 = y1;
                }

                int x1_g_wid = x1_g * normalizedSize;
                int x2_g_wid = y1_g + x1_g_wid;

                if (x1_g == x1 && y1_g == y1)
                {
                    return;
                }

                if (y1_g == y2)
                {
                    mat0[x2_g_wid] += 100;
                    mat0[x2_g_wid + sax_t_wid] += 100;
                }
                else
                {
                    while (y1_g != y2)
                    {
                        x2_g_wid = y1_g + x1_g_wid;
                        mat2[x2_g_wid] += 100;
                        mat2[x2_g_wid + say] += 100;

                        y1_g += say;
                        if (y1_g == y2)
                        {
                            break;
                        }
                    }


                    if (x1_g == x1 && y1_g == y1)
                    {
                        return;
                    }

                    int y2_wid = y2 + x1_g_wid;
                    int x2_mat = y2_wid - say;

                    mat2[x2_mat] -= 100;
                    mat2[y2_wid] -= 100;
                    mat1[x2_mat] += 100;
                    mat1[y2_wid + sax_t_wid] += 100;
                }

                x1_g = x2;
            }

        }







        /// <summary>
        /// Every nonzero cell adds its value over 100, weighted by filter, to each of the zn * zn
        /// centres within wn cells on both axes. The result holds 8 * zn * zn values, plane by
        /// plane, then by row of centres, then by column.
        /// </summary>
        short[] SpatialFtr(ushort[][] mat, int wid, int hei, int zn)
        {

            const double MIN_VALUE = 0.0001;
            const int RANGE = 12;
            const double MAX_VALUE = 23;

            int a, b, n, m;
            uint count2 = 0;

            int[] ySmall = new int[10], xSmall = new int[10];

            int tempXY = wid / zn;
            for (a = 0; a < zn; a++)
            {
                // With wid 64 and zn 8 the centres fall at 4, 12, ..., 60.
                ySmall[a] = a * tempXY + tempXY / 2;
            }
            for (a = 0; a < zn; a++)
            {
                xSmall[a] = a * tempXY + tempXY / 2;
            }

            double[][] mat2 = new double[8][];
            int wh = zn * zn;
            for (count2 = 0; count2 < 8; count2++)
            {
                mat2[count2] = new double[100];
                for (a = 0; a < wh; a++)
                {
                    mat2[count2][a] = 0;
                }
            }


            for (count2 = 0; count2 < 8; count2++)
            {
                for (a = 0; a < hei; a++)
                {
                    for (b = 0; b < wid; b++)
                    {
                        ushort temp;

                        temp = mat[count2][b * hei + a];
                        if (temp != 0)
                        {
                            float tt = (float)(temp / 100.0);
                            for (n = 0; n < zn; n++)
                            {
                                for (m = 0; m < zn; m++)
                                {

                                    int i2, j2;

                                    // Offsets below the centre fold to -d - 1, so rows 3 and 4 are
                                    // both at distance 0 from centre 4, matching the half-cell
                                    // shift in cdst.
                                    i2 = a - ySmall[n];
                                    if (i2 < 0)
                                    {
                                        i2 = (-i2) - 1;
                                    }
                                    j2 = b - xSmall[m];
                                    if (j2 < 0)
                                    {
                                        j2 = (-j2) - 1;
                                    }

                                    if (i2 < wn && j2 < wn)
                                    {
                                        mat2[count2][n * zn + m] += tt * filter[i2][j2];
                                    }
                                }
                            }
                        }
                    }
                }

                if (count2 % 2 == 1)
                {
                    for (a = 0; a < wh; a++)
                    {
                        mat2[count2][a] = mat2[count2][a] * 1.414214;
                    }
                }
            }





            short[] F = new short[8 * wh];
            for (count2 = 0; count2 < 8; count2++)
            {
                for (a = 0; a < wh; a++)
                {
                    // Sums under MIN_VALUE stay 0; the others become round(12 * sqrt(v)), so v = 4
                    // gives 24, and any v of 23 or more is clipped to 57 and counted in OverCount.
                    if (mat2[count2][a] >= MIN_VALUE)
                    {
                        if (mat2[count2][a] >= MAX_VALUE)
                        {
                            F[count2 * wh + a] = (short)(Math.Sqrt(MAX_VALUE) * RANGE);
                            OverCount++;
                        }
                        else
                        {
                            F[count2 * wh + a] = (short)(RANGE * Math.Sqrt(mat2[count2][a]) + 0.5);
                        }
                    }

                }
            }

            return F;
        }







    }
}
