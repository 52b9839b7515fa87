using System;
using System.Linq;

namespace Recognizer.HoP
{
    /// <summary>
    /// The 90 values of the exhaustive XY (24), exhaustive A (24), compositions (6, 2, 1: 36) and
    /// 6-bin angles descriptors, in that order.
    /// </summary>
    [Serializable]
    public class DescriptorComposed2 : ValuesDescriptor
    {
        public DescriptorComposed2()
        { }

        public DescriptorComposed2(Strokes strokes)
        {
            description = new DescriptorExhaustiveXY(strokes).Values
                .Concat(new DescriptorExhaustiveA(strokes).Values)
                .Concat(new DescriptorCompositions(strokes, 6, 2, 1).Values)
                .Concat(new DescriptorAngles(strokes, 6).Values).ToArray();
        }

        public override double MaxDistance
        {
            get { return 10; }
        }

        public override int Type
        {
            get { return (int)DescriptorType.COMPOSED2; }
        }
    }

}
