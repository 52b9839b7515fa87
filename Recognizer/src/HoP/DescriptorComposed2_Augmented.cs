using System;
using System.Linq;

namespace Recognizer.HoP
{
    /// <summary>
    /// DescriptorComposed2 followed by the stroke count, the turning in turns and the width to
    /// height ratio that DescriptorSpecific ends with.
    /// </summary>
    [Serializable]
    public class DescriptorComposed2_Augmented : ValuesDescriptor
    {
        public DescriptorComposed2_Augmented()
        { }

        public DescriptorComposed2_Augmented(Strokes strokes)
        {
            double[] specific = new DescriptorSpecific(strokes).Values;
            description = new DescriptorComposed2(strokes).Values.Concat(specific.Skip(specific.Length - 3)).ToArray();
        }

        public override double MaxDistance
        {
            get { return 10; }
        }

        public override int Type
        {
            get { return (int)DescriptorType.COMPOSED2_AUGMENTED; }
        }
    }
}
