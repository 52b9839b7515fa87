using System;
using System.Linq;

using Recognizer.StrokesFilters;
using Microsoft.Ink;
using System.Xml.Serialization;
using Recognizer.HoP;


namespace Recognizer
{
    /// <summary>
    /// holds the list of thresholds used by HoP detector
    /// </summary>
    public class DetectorParameters
    {
        //PARAMETERS DESCRIPTION:
        //RANSAC_CONFIDENCE - RANSAC confidence
        //RANSAC_DISTANCE_THRESHOLD - RANSAC model verification distance threshold
        //RANSAC_LINES_ITER - How many times RANSAC is performed on a candidate e.g. whether there is a line
        //RANSAC_CIRCLES_ITER - How many times RANSAC is performed on a candidate e.g. whether there is a circle
        //LINE_ARCLENGTH_PORTION - Minimum portion of stroke arc length that will be fit by a line.
        //CIRCLE_ARCLENGTH_PORTION - Minimum portion of stroke arc length that will be fit by a circle.
        //ENTROPY_CLASS_BINS	 -	Histogram bins for stroke directions
        //ENTROPY_CLASS_THRESH	 -	Stroke direction entropy threshold for quadrilaterals (non-quadrilaterals have higer entropy)
        //SPATIALNEIGHBOURS_RATIO  -  Computed from average stroke size (agregated to single large value)
        //RECT_LENGTH_RATIO_LOW  -  Opposite rectangel border spatial lengths were compared (low threshold)
        //RECT_LENGTH_RATIO_HIGH  -  Opposite rectangel border spatial lengths were compared (high threshold)
        //RECT_ARCLENGTH_PORTION	 -	Used to compare temporal length of opposite borders
        //RECT_ANGLE_TOLERANCE	 -	Angle tolerance. Used in rectangle detection.
        //RECT_BORDER_LENGTH_RATIO -  Border length ratio. Used in border length comparison
        //DIAMOND_LENGTH_RATIO_LOW - Opposite diamond border spatial lengths were compared (low threshold)
        //DIAMOND_LENGTH_RATIO_HIGH - Opposite diamond border spatial lengths were compared (high threshold)
        //DIAMOND_ARCLENGTH_PORTION  -  Used to compare temporal length of opposite borders
        //DIAMOND_ANGLE_TOLERANCE  -  Angle tolerance. Used in diamond detection.
        //DIAMOND_BORDER_LENGTH_RATIO-  Border length ratio. Used in border length comparison
        //RHOMBOID_LENGTH_RATIO_LOW  -  Opposite rhomboid border spatial lengths were compared (low threshold)
        //RHOMBOID_LENGTH_RATIO_HIGH  -  Opposite rhomboid border spatial lengths were compared (high threshold)
        //RHOMBOID_ARCLENGTH_PORTION   -  Portion of opposite border that is matched to another border portion
        //RHOMBOID_ANGLE_TOLERANCE   -  angle tolerance
        //RHOMBOID_ANGLE   -  angle
        //RHOMBOID_BORDER_LENGTH_RATIO  -  Border length ratio. Used in border length comparison
        //ARROW_ARCLENGTH_PORTION  -	Minimum portion of stroke arc length that will be fit by a arrows.
        //ARROW_ANGLE_TOLERANCE_CLOSE   - angle of arrow head closeness
        //ARROW_ANGLE_TOLERANCE_OPEN   - angle of arrow head openness
        //ARROW_HEAD_LENGTH_RATIO - head length ratio
        //TEXT_PROB_FILTER_THRESH  - confidence treshold for text recognition
        //TEXT_DISTANCE_THRESH - distance threshold for text recognition
        //AVERAGE_POINT_STEP   - if not -1 (noraml), points are got every <AVERAGE_POINT_STEP> seconds.

        public const int PARAMETERS_COUNT = 33;
        /// <summary>
        /// All thresholds live in one array so that every property reads and writes by a fixed
        /// slot; the slot index of each property must stay unique and below PARAMETERS_COUNT. Slot
        /// 6 is never read or written by any property, so it stays 0.
        /// </summary>
        private double[] parameters = new double[PARAMETERS_COUNT];

        /// <summary>
        /// RANSAC confidence [0, 1].
        /// </summary>
        public double RANSAC_CONFIDENCE
        {
            get { return parameters[0]; }
            set { parameters[0] = value; }
        }
        /// <summary>
        /// RANSAC model verification distance threshold
        /// </summary>
        public double RANSAC_DISTANCE_THRESHOLD
        {
            get { return parameters[1]; }
            set { parameters[1] = value; }
        }
        /// <summary>
        /// How many times RANSAC is performed on a candidate e.g. whether there is a line
        /// </summary>
        public int RANSAC_LINES_ITER
        {
            // The int properties store into a double slot and truncate on read, so a value set
            // through the array as 2.7 reads back here as 2.
            get { return (int)parameters[2]; }
            set { parameters[2] = value; }
        }

        /// <summary>
        /// How many times RANSAC is performed on a candidate e.g. whether there is a circle
        /// </summary>
        public int RANSAC_CIRCLES_ITER
        {
            get { return (int)parameters[3]; }
            set { parameters[3] = value; }
        }
        /// <summary>
        /// Minimum portion of stroke arc length that will be fit by a line.
        /// </summary>
        public double LINE_ARCLENGTH_PORTION
        {
            get { return parameters[4]; }
            set { parameters[4] = value; }
        }

        /// <summary>
        /// Minimum portion of stroke arc length that will be fit by a circle.
        /// </summary>
        public double CIRCLE_ARCLENGTH_PORTION
        {
            get { return parameters[5]; }
            set { parameters[5] = value; }
        }


        /// <summary>
        /// Stored in slot 7; slot 6 is skipped, so the index sequence is not contiguous.
        /// </summary>
        public double SPATIALNEIGHBOURS_RATIO
        {
            get { return parameters[7]; }
            set { parameters[7] = value; }
        }


        /// <summary>
        /// Opposite rectangel border spatial lengths were compared (low threshold)
        /// </summary>
        public double RECT_LENGTH_RATIO_LOW
        {
            get { return parameters[8]; }
            set { parameters[8] = value; }
        }
        /// <summary>
        /// Opposite rectangel border spatial lengths were compared (high threshold)
        /// </summary>
        public double RECT_LENGTH_RATIO_HIGH
        {
            get { return parameters[9]; }
            set { parameters[9] = value; }
        }
        /// <summary>
        /// Used to compare temporal length of opposite borders
        /// </summary>
        public double RECT_ARCLENGTH_PORTION
        {
            get { return parameters[10]; }
            set { parameters[10] = value; }
        }
        /// <summary>
        /// Angle tolerance. Used in rectangle detection.
        /// </summary>
        public double RECT_ANGLE_TOLERANCE
        {
            get { return parameters[11]; }
            set { parameters[11] = value; }
        }
        /// <summary>
        /// Border length ratio. Used in border length comparison.
        /// </summary>
        public double RECT_BORDER_LENGTH_RATIO
        {
            get { return parameters[12]; }
            set { parameters[12] = value; }
        }


        /// <summary>
        /// Opposite diamond border spatial lengths were compared (low threshold)
        /// </summary>
        public double DIAMOND_LENGTH_RATIO_LOW
        {
            get { return parameters[13]; }
            set { parameters[13] = value; }
        }
        /// <summary>
        /// Opposite diamond border spatial lengths were compared (high threshold)
        /// </summary>
        public double DIAMOND_LENGTH_RATIO_HIGH
        {
            get { return parameters[14]; }
            set { parameters[14] = value; }
        }
        /// <summary>
        /// Used to compare temporal length of opposite borders
        /// </summary>
        public double DIAMOND_ARCLENGTH_PORTION
        {
            get { return parameters[15]; }
            set { parameters[15] = value; }
        }
        /// <summary>
        /// Angle tolerance. Used in diamond detection.
        /// </summary>
        public double DIAMOND_ANGLE_TOLERANCE
        {
            get { return parameters[16]; }
            set { parameters[16] = value; }
        }
        /// <summary>
        /// Border length ratio. Used in border length comparison.
        /// </summary>
        public double DIAMOND_BORDER_LENGTH_RATIO
        {
            get { return parameters[17]; }
            set { parameters[17] = value; }
        }

        /// <summary>
        /// Opposite rhomboid border spatial lengths were compared (low threshold)
        /// </summary>
        public double RHOMBOID_LENGTH_RATIO_LOW
        {
            get { return parameters[18]; }
            set { parameters[18] = value; }
        }
        /// <summary>
        /// Opposite rhomboid border spatial lengths were compared (high threshold)
        /// </summary>
        public double RHOMBOID_LENGTH_RATIO_HIGH
        {
            get { return parameters[19]; }
            set { parameters[19] = value; }
        }
        /// <summary>
        /// Portion of opposite border that is matched to another border portion.
        /// </summary>
        public double RHOMBOID_ARCLENGTH_PORTION
        {
            get { return parameters[20]; }
            set { parameters[20] = value; }
        }
        /// <summary>
        ///  angle tolerance
        /// </summary>
        public double RHOMBOID_ANGLE_TOLERANCE
        {
            get { return parameters[21]; }
            set { parameters[21] = value; }
        }
        /// <summary>
        /// angle 
        /// </summary>
        public double RHOMBOID_ANGLE
        {
            get { return parameters[22]; }
            set { parameters[22] = value; }
        }
        /// <summary>
        /// Border length ratio. Used in border length comparison.
        /// </summary>
        public double RHOMBOID_BORDER_LENGTH_RATIO
        {
            get { return parameters[23]; }
            set { parameters[23] = value; }
        }

        /// <summary>
        /// Minimum portion of stroke arc length that will be fit by a arrows.
        /// </summary>
        public double ARROW_ARCLENGTH_PORTION
        {
            get { return parameters[24]; }
            set { parameters[24] = value; }
        }

        /// <summary>
        /// angle of arrow head closeness
        /// </summary>
        public double ARROW_ANGLE_TOLERANCE_CLOSE
        {
            get { return parameters[25]; }
            set { parameters[25] = value; }
        }

        /// <summary>
        /// angle of arrow head openness
        /// </summary>
        public double ARROW_ANGLE_TOLERANCE_OPEN
        {
            get { return parameters[26]; }
            set { parameters[26] = value; }
        }

        /// <summary>
        /// head length ratio
        /// </summary>
        public double ARROW_HEAD_LENGTH_RATIO
        {
            get { return parameters[27]; }
            set { parameters[27] = value; }
        }


        /// <summary>
        /// confidence treshold for text recognition
        /// </summary>
        public double TEXT_PROB_FILTER_THRESH
        {
            get { return parameters[28]; }
            set { parameters[28] = value; }
        }


        /// <summary>
        /// distance threshold for text recognition
        /// </summary>
        public double TEXT_DISTANCE_THRESH
        {
            get { return parameters[29]; }
            set { parameters[29] = value; }
        }

        /// <summary>
        /// stroke direction histogram bin count
        /// </summary>
        public int ENTROPY_CLASS_BINS
        {
            get { return (int)parameters[30]; }
            set { parameters[30] = value; }
        }

        /// <summary>
        /// stroke direction entropy treshold which helps to calssify rectangles from other quadrilaterals
        /// </summary>
        public double ENTROPY_CLASS_THRESH
        {
            get { return parameters[31]; }
            set { parameters[31] = value; }
        }


        /// <summary>
        /// if not -1 (noraml), points are got every AVERAGE_POINT_STEP seconds.
        /// </summary>
        public int AVERAGE_POINT_STEP
        {
            get { return (int)parameters[32]; }
            set { parameters[32] = value; }
        }

        /// <summary>
        /// Sets every property default; slot 6 keeps its zero because no property maps to it.
        /// </summary>
        public DetectorParameters()
        {
            //RANSAC 
            this.RANSAC_CONFIDENCE = 0.99;
            // Distance threshold in the same units as the stroke point coordinates.
            this.RANSAC_DISTANCE_THRESHOLD = 10.0;
            this.RANSAC_LINES_ITER = 50;
            this.RANSAC_CIRCLES_ITER = 100;


            // Values above 1 are allowed here: the circle portion is 2.0, so these are not bounded
            // to [0, 1].
            this.LINE_ARCLENGTH_PORTION = 1.0;

            this.CIRCLE_ARCLENGTH_PORTION = 2.0;

            // With 6 bins each bin covers a sixth of the direction range the histogram uses.
            this.ENTROPY_CLASS_BINS = 6;
            this.ENTROPY_CLASS_THRESH = 1.2;

            this.SPATIALNEIGHBOURS_RATIO = 0.1;

            //rectangles
            this.RECT_LENGTH_RATIO_LOW = 0.8;
            // The low and high bounds bracket 1, so opposite borders may differ from 0.8 to 1.4
            // times in length.
            this.RECT_LENGTH_RATIO_HIGH = 1.4;
            this.RECT_ARCLENGTH_PORTION = 0.5;
            // Pi over 8 radians is 22.5 degrees of tolerance; the same value is used for diamonds
            // and rhomboids.
            this.RECT_ANGLE_TOLERANCE = Math.PI / 8.0;
            this.RECT_BORDER_LENGTH_RATIO = 1.2;

            //diamonds
            this.DIAMOND_LENGTH_RATIO_LOW = 0.6;
            // Diamond bounds are wider than rectangle bounds, 0.6 to 1.8 against 0.8 to 1.4.
            this.DIAMOND_LENGTH_RATIO_HIGH = 1.8;
            this.DIAMOND_ARCLENGTH_PORTION = 0.5;
            this.DIAMOND_ANGLE_TOLERANCE = Math.PI / 8.0;
            this.DIAMOND_BORDER_LENGTH_RATIO = 4.8;

            //rhomboids
            this.RHOMBOID_LENGTH_RATIO_LOW = 0.8;
            this.RHOMBOID_LENGTH_RATIO_HIGH = 1.4;
            this.RHOMBOID_ARCLENGTH_PORTION = 0.5;
            this.RHOMBOID_ANGLE_TOLERANCE = Math.PI / 8.0;
            // Pi over 3 radians is 60 degrees.
            this.RHOMBOID_ANGLE = Math.PI / 3;
            this.RHOMBOID_BORDER_LENGTH_RATIO = 1.2;

            //arrows
            this.ARROW_ARCLENGTH_PORTION = 0.5;
            // 0.2 pi radians is 36 degrees, and pi over 6 radians is 30 degrees for the open
            // tolerance.
            this.ARROW_ANGLE_TOLERANCE_CLOSE = Math.PI * 0.2;
            this.ARROW_ANGLE_TOLERANCE_OPEN = Math.PI / 6.0;
            this.ARROW_HEAD_LENGTH_RATIO = 1.5;

            //text
            this.TEXT_PROB_FILTER_THRESH = 0.3;
            this.TEXT_DISTANCE_THRESH = 1000;


            // -1 marks the normal mode; any other value is used as the point step in seconds.
            this.AVERAGE_POINT_STEP = -1;
        }

        /// <summary>
        /// Runs the default constructor first, so only the point step differs from the defaults.
        /// </summary>
        public DetectorParameters(int avgPointStep) : this()
        {
            this.AVERAGE_POINT_STEP = avgPointStep;
        }
    }


    /// <summary>
    /// Numeric values are explicit, so stored or serialized values keep their meaning if members
    /// are reordered.
    /// </summary>
    public enum FormulaInputDevice
    {
        Unknown = 0,
        Mouse = 1,
        Stylus = 2,
        Touch = 3
    }
}
