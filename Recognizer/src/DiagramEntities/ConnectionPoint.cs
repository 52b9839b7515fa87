/*
 * Holds a typed anchor point and turns its integer type code into a display name. Each constructor
 * stores the point and the code and sets just one owner reference, leaving the other null. The
 * instance property TypeName and the static GetTypeName use the same code-to-name table. The first
 * reads the stored type, and the second takes any code passed in. ToString builds its text from
 * TypeName, so a point of type 7 prints as "CP (Arrow To)".
 */
using Recognizer.HoP;

namespace Recognizer.DiagramEntities
{
    /// <summary>
    /// A typed anchor on a diagram entity or a symbol instance. Only one of entity and symbol is
    /// set, depending on the constructor used.
    /// </summary>
    public class ConnectionPoint
    {
        /// <summary>
        /// The numbering runs from 1 to 14 and is matched in both name switches below, so add any
        /// new type to both.
        /// </summary>
        public const int CONNECTION_TYPE_CENTER = 1;
        public const int CONNECTION_TYPE_LEFT = 2;
        public const int CONNECTION_TYPE_RIGHT = 3;
        public const int CONNECTION_TYPE_TOP = 4;
        public const int CONNECTION_TYPE_BOTTOM = 5;

        /// <summary>
        /// Codes 6 to 9 mark the start, end, head and text position of an arrow.
        /// </summary>
        public const int CONNECTION_TYPE_ARROW_FROM = 6;
        public const int CONNECTION_TYPE_ARROW_TO = 7;
        public const int CONNECTION_TYPE_ARROW_TO2 = 8;
        public const int CONNECTION_TYPE_ARROW_TEXT = 9;

        /// <summary>
        /// Codes 10 to 13 are the four corners, and their display names begin with "Arrow" even
        /// though the constants say TEXT.
        /// </summary>
        public const int CONNECTION_TYPE_TEXT_LT = 10;
        public const int CONNECTION_TYPE_TEXT_RT = 11;
        public const int CONNECTION_TYPE_TEXT_LB = 12;
        public const int CONNECTION_TYPE_TEXT_RB = 13;

        public const int CONNECTION_TYPE_UNSPECIFIED = 14;


        /// <summary>
        /// These fields are public and can be changed at any time. The type is never checked
        /// against the listed codes, so any int can be stored.
        /// </summary>
        public IDiagramEntity entity;
        public SymbolInstance symbol;
        public Point P;
        public int type;

        /// <summary>
        /// This constructor leaves symbol null, so a caller reading symbol must first know which
        /// constructor built the point.
        /// </summary>
        public ConnectionPoint(IDiagramEntity entity, Point P, int type)
        {
            this.entity = entity;
            this.P = P;
            this.type = type;
        }

        public ConnectionPoint(SymbolInstance symbol, Point P, int type)
        {
            this.symbol = symbol;
            this.P = P;
            this.type = type;
        }

        /// <summary>
        /// Unlisted values give "Unknown" instead of throwing.
        /// </summary>
        public string TypeName
        {
            get
            {
                switch (type)
                {
                    case CONNECTION_TYPE_CENTER: return "Center";
                    case CONNECTION_TYPE_LEFT: return "Left";
                    case CONNECTION_TYPE_RIGHT: return "Right";
                    case CONNECTION_TYPE_TOP: return "Top";
                    case CONNECTION_TYPE_BOTTOM: return "Bottom";
                    case CONNECTION_TYPE_ARROW_FROM: return "Arrow From";
                    case CONNECTION_TYPE_ARROW_TO: return "Arrow To";
                    // Code 8 shows as "Arrow Head", not as a second "Arrow To".
                    case CONNECTION_TYPE_ARROW_TO2: return "Arrow Head";
                    case CONNECTION_TYPE_ARROW_TEXT: return "Arrow Text";
                    case CONNECTION_TYPE_TEXT_LT: return "Arrow LT Corner";
                    case CONNECTION_TYPE_TEXT_RT: return "Arrow RT Corner";
                    case CONNECTION_TYPE_TEXT_LB: return "Arrow LB Corner";
                    case CONNECTION_TYPE_TEXT_RB: return "Arrow RB Corner";
                    case CONNECTION_TYPE_UNSPECIFIED: return "Unspecified";
                    default: return "Unknown";
                }
            }
        }

        public static string GetTypeName(int type)
        {
            // Zero, negative codes and codes above 14 all fall to the default, the same as in
            // TypeName.
            switch (type)
            {
                case CONNECTION_TYPE_CENTER: return "Center";
                case CONNECTION_TYPE_LEFT: return "Left";
                case CONNECTION_TYPE_RIGHT: return "Right";
                case CONNECTION_TYPE_TOP: return "Top";
                case CONNECTION_TYPE_BOTTOM: return "Bottom";
                case CONNECTION_TYPE_ARROW_FROM: return "Arrow From";
                case CONNECTION_TYPE_ARROW_TO: return "Arrow To";
                case CONNECTION_TYPE_ARROW_TO2: return "Arrow Head";
                case CONNECTION_TYPE_ARROW_TEXT: return "Arrow Text";
                case CONNECTION_TYPE_TEXT_LT: return "Arrow LT Corner";
                case CONNECTION_TYPE_TEXT_RT: return "Arrow RT Corner";
                case CONNECTION_TYPE_TEXT_LB: return "Arrow LB Corner";
                case CONNECTION_TYPE_TEXT_RB: return "Arrow RB Corner";
                case CONNECTION_TYPE_UNSPECIFIED: return "Unspecified";
                default: return "Unknown";
            }
        }

        public override string ToString()
        {
            return "CP (" + TypeName + ")";
        }
    }
}
