using System;
using System.Collections.Generic;
using Recognizer.HoP;

namespace Recognizer.DiagramEntities
{
    /// <summary>
    /// Relation linking an arrow with its source A and target B, along with the connection type
    /// used at each end.
    /// </summary>
    public class TernaryRelation : IRelation
    {
        public const int RELATION_ARROW_CONNECTION = 1;

        /// <summary>
        /// Constructor por defecto de una relacion ternaria entre flechas y simbolos
        /// </summary>
        /// <param name="Arrow">Instancia de simbolo correspondiente a la flecha reconocida</param>
        /// <param name="A">Origen de la flecha</param>
        /// <param name="CA">Tipo de conexion a la que se ha adherido la flecha en el origen</param>
        /// <param name="B">Destino de la flecha</param>
        /// <param name="CB">tipo de conexion a la que se ha adherido la flecha en el destino</param>
        /// <param name="type">Tipo de relacion</param>
        /// <param name="confidence">Confianza de la realcion</param>
        public TernaryRelation(SymbolInstance Arrow, SymbolInstance A, int CA, SymbolInstance B, int CB, int type, double confidence)
        {
            this.Arrow = Arrow;
            this.A = A;
            this.B = B;
            this.CA = CA;
            this.CB = CB;
            this.Type = type;
            this.Confidence = confidence;
        }

        public int Type { get; set; }
        public SymbolInstance Arrow { get; set; }
        public SymbolInstance A { get; set; }
        public SymbolInstance B { get; set; }
        public int CA { get; set; }     // Connection Type Key
        public int CB { get; set; }     // Connection Type Key
        public double Confidence { get; set; }

        private int arity = 3;
        public int Arity
        { get { return arity; } }

        public string TypeName
        {
            get
            {
                switch (Type)
                {
                    case RELATION_ARROW_CONNECTION:
                        return "Arrow Connection";
                }
                return "Unknown";
            }
        }

        public List<SymbolInstance> SymbolParticipants
        {
            get
            {
                // The order is arrow, source, target.
                return new List<SymbolInstance>() { Arrow, A, B };
            }
        }

        public string CAName
        {
            get
            {
                return ConnectionPoint.GetTypeName(CA).ToLower();
            }
        }

        public string CBName
        {
            get
            {
                return ConnectionPoint.GetTypeName(CB).ToLower();
            }
        }


        public string GetRelationDescription()
        {
            string desc = "";
            switch (Type)
            {
                case RELATION_ARROW_CONNECTION:
                    desc = "arrow_connection";
                    break;
                default:
                    desc = "error";
                    break;
            }
            return desc;
        }

        public override string ToString()
        {
            // Prints as source[connection] -> arrow -> target[connection].
            return "Relation [" + TypeName + "] (" + Confidence.ToString("0.000") + "; " + A.ToString() + "[" + ConnectionPoint.GetTypeName(CA) + "] -> " + Arrow.ToString() + " -> " + B.ToString() + "[" + ConnectionPoint.GetTypeName(CB) + "])";
        }
    }
}
