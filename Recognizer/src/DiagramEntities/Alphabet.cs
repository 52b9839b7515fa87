namespace Recognizer.DiagramEntities
{
    /// <summary>
    /// Relation types found between symbols; they follow the annotated types 1 (arrow), 2 (arrow
    /// label) and 3 (text inside).
    /// </summary>
    public static class Alphabet
    {
        public enum Relation { INCLUSION = 5, OVERLAP = 6, NONE = 7 }
    }

    /// <summary>
    /// Connection points of a shape, with the ConnectionPoint type codes.
    /// </summary>
    public enum CONPOINT
    {
        LEFT = ConnectionPoint.CONNECTION_TYPE_LEFT,
        RIGHT = ConnectionPoint.CONNECTION_TYPE_RIGHT,
        TOP = ConnectionPoint.CONNECTION_TYPE_TOP,
        BOTTOM = ConnectionPoint.CONNECTION_TYPE_BOTTOM,
        CENTROID = ConnectionPoint.CONNECTION_TYPE_UNSPECIFIED
    }

    /// <summary>
    /// Sign of a relation; POS is the arrow connection.
    /// </summary>
    public enum SIGN { POS = TernaryRelation.RELATION_ARROW_CONNECTION }
}
