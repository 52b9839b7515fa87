/*
 * Holds a relation between two symbols and names it two ways: TypeName gives a readable label for
 * each type code, and GetRelationDescription gives the annotation string, which for arrows depends
 * on the connection point CA.
 */
using System.Collections.Generic;
using Recognizer.HoP;

namespace Recognizer.DiagramEntities
{
    /// <summary>
    /// Relation of two symbols: 1 arrow (CA tells which end of A touches B), 2 arrow label, 3 text
    /// inside, or one of Alphabet.Relation.
    /// </summary>
    public class BinaryRelation2 : IRelation
    {
        /// <summary>
        /// CA and CB are not set here and stay null until assigned, a case GetRelationDescription
        /// allows for.
        /// </summary>
        public BinaryRelation2(SymbolInstance A, SymbolInstance B, int type, double confidence)
        {
            this.A = A;
            this.B = B;
            this.Type = type;
            this.Confidence = confidence;
        }

        public SymbolInstance A { get; set; }
        public SymbolInstance B { get; set; }
        public ConnectionPoint CA { get; set; }
        public ConnectionPoint CB { get; set; }
        public int Type { get; set; }
        public double Confidence { get; set; }

        public int Arity
        {
            get { return 2; }
        }

        public List<SymbolInstance> SymbolParticipants
        {
            // Builds a new list on each call, so changing the list leaves A and B as they are.
            get { return new List<SymbolInstance>() { A, B }; }
        }

        public string TypeName
        {
            get
            {
                switch (Type)
                {
                    case 1: return "Arrow";
                    case 2: return "Arrow Label";
                    case 3: return "Text Inside";
                    case (int)Alphabet.Relation.INCLUSION: return "Inclusion";
                    case (int)Alphabet.Relation.OVERLAP: return "Overlap";
                    case (int)Alphabet.Relation.NONE: return "None";
                }
                // Any code other than 1, 2, 3, 5, 6 or 7 falls through to Unknown.
                return "Unknown";
            }
        }

        /// <summary>
        /// The annotation that InkmlLoader.LoadRelations reads back.
        /// </summary>
        public string GetRelationDescription()
        {
            switch (Type)
            {
                case 1:
                    // Only a CA of the ARROW_FROM type gives arrow_out; a null CA or any other
                    // type gives arrow_in.
                    return CA != null && CA.type == ConnectionPoint.CONNECTION_TYPE_ARROW_FROM ? "arrow_out" : "arrow_in";
                case 2:
                    return "arrow_label";
                case 3:
                    return "text_inside";
            }
            // Other codes use the lowercased TypeName, for example type 6 gives overlap and an
            // unlisted code gives unknown.
            return TypeName.ToLower();
        }
    }
}
