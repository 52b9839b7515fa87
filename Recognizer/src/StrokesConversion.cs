/*
 * Converts strokes between the Microsoft.Ink types and the recognizer's own Stroke and Strokes
 * types, one point at a time. Conversion from ink copies X and Y, reads T from the third packet
 * value when present, and reads P from the fourth. Conversion back keeps only X and Y as integers,
 * so T and P are lost.
 */
using System.Linq;
using Microsoft.Ink;

namespace Recognizer
{
    public static class StrokesConversion
    {
        /// <summary>
        /// Shared Ink that owns the strokes created by the overloads taking no Ink argument.
        /// </summary>
        private static Ink defaultInk = new Ink();

        public static Stroke MicrosoftStrokeToStroke(Microsoft.Ink.Stroke microsoftStroke)
        {
            Point[] points = microsoftStroke.GetPoints().Select(p => new Point(p.X, p.Y)).ToArray();
            // Packet index i is used as the point index, matching packets to points by position.
            if (microsoftStroke.PacketDescription.Length > 2)
            {
                for (int i = 0; i < microsoftStroke.PacketCount; i++)
                {
                    int[] packetData = microsoftStroke.GetPacketData(i);
                    points[i].T = packetData[2];
                    if (microsoftStroke.PacketDescription.Length > 3)
                    {
                        points[i].P = packetData[3];
                    }
                }
            }
            return new Stroke(points);
        }

        public static Microsoft.Ink.Stroke StrokeToMicrosoftStroke(Stroke stroke)
        {
            return StrokeToMicrosoftStroke(stroke, defaultInk);
        }

        public static Microsoft.Ink.Stroke StrokeToMicrosoftStroke(Stroke stroke, Ink ink)
        {
            System.Drawing.Point[] converted = stroke.Points.Select(p => new System.Drawing.Point((int)p.X, (int)p.Y)).ToArray();
            return ink.CreateStroke(converted);
        }

        public static Strokes MicrosoftStrokesToStrokes(Microsoft.Ink.Strokes microsoftStrokes)
        {
            Stroke[] convertedStrokes = new Stroke[microsoftStrokes.Count];
            for (int i = 0; i < convertedStrokes.Length; i++)
            {
                convertedStrokes[i] = MicrosoftStrokeToStroke(microsoftStrokes[i]);
            }
            return new Strokes(convertedStrokes);
        }

        public static Microsoft.Ink.Strokes StrokesToMicrosoftStrokes(Strokes strokes)
        {
            return StrokesToMicrosoftStrokes(strokes, defaultInk);
        }

        public static Microsoft.Ink.Strokes StrokesToMicrosoftStrokes(Strokes strokes, Ink ink)
        {
            // Strokes are created in the given Ink and belong to it, and each converted stroke is
            // added in input order.
            Microsoft.Ink.Strokes convertedStrokes = ink.CreateStrokes();
            foreach (Stroke stroke in strokes)
            {
                convertedStrokes.Add(StrokeToMicrosoftStroke(stroke, ink));
            }
            return convertedStrokes;
        }
    }
}
