namespace Recognizer.HoP
{
    /// <summary>
    /// Descriptor type codes; the values are SymbolsDatabase's DESCRIPTOR_* constants.
    /// </summary>
    public enum DescriptorType
    {
        XY = 0,
        T = 1,
        BASIC_T = 1,
        XYT = 2,
        EXHAUSTIVE_XY = 3,
        EXHAUSTIVE_A = 4,
        SPECIFIC = 6,
        COMPOSITIONS = 8,
        ANGLE = 10,
        COMPOSED2 = 12,
        COMPOSED2_AUGMENTED = 14,
        OFFLINE = 15
    }

    /// <summary>
    /// Type codes of the shape descriptors.
    /// </summary>
    public enum ShapeDescriptorType
    {
        Mass = 7
    }
}
