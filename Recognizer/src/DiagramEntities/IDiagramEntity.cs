using System;
using System.Collections.Generic;

namespace Recognizer.DiagramEntities
{
    /// <summary>
    /// Common contract for recognised diagram entities such as arrows and quadrilaterals.
    /// </summary>
    public interface IDiagramEntity
    {
        /// <summary>
        /// identifier of this entity
        /// </summary>
        int ID { get; }

        /// <summary>
        /// type of this entity, use IDeagramEntityTyped interface for specific member access
        /// </summary>
        int Type { get; }

        /// <summary>
        /// corresponding strokes
        /// </summary>
        Strokes Representants { get; }

        /// <summary>
        /// candidate neighbours - possible attachment points(for arrows and quadrilaterals)
        /// </summary>
        List<ConnectionPoint> ConnectionPoints { get;  }

        /// <summary>
        /// Fills ConnectionPoints and CenterConnectionPoint, so call it before reading them.
        /// </summary>
        void ComputePoints();

        /// <summary>
        /// center point(if entity has it)
        /// </summary>
        ConnectionPoint CenterConnectionPoint { get; }

        /// <summary>
        /// detection confidence
        /// </summary>
        double Confidence { get; set; }

    }

    /// <summary>
    /// A relation between symbol instances; Arity gives how many take part.
    /// </summary>
    public interface IRelation
    {
        /// <summary>
        /// relation arity
        /// </summary>
        int Arity { get; }
        /// <summary>
        /// type of the enctity relation represents
        /// </summary>
        int Type { get; }
        /// <summary>
        /// string type name
        /// </summary>
        string TypeName { get; }
        /// <summary>
        /// return symbol instance participants
        /// </summary>
        List<Recognizer.HoP.SymbolInstance> SymbolParticipants { get;  }

        /// <summary>
        /// detection confidence
        /// </summary>
        double Confidence { get; }
    }
}
