using System;
using System.Runtime.Serialization;

namespace Recognizer
{
    //This class aims at letting the user call the getHashCode method with O(1) complexity. The hashCode is
    //calculated only once when the constructor is called and it is stored in an attribute called hashComputed.
    [Serializable()]
    public abstract class HashCached
    {
        protected int hashCode;

        /// <summary>
        /// base.GetHashCode is the object identity hash, so equal contents still give different
        /// hashes.
        /// </summary>
        protected HashCached()
        {
            hashCode = base.GetHashCode();
        }

        [OnDeserialized()]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Deserialization skips the constructor, so the hash is taken again for the new
            // object.
            hashCode = base.GetHashCode();
        }

        public override int GetHashCode()
        {
            return hashCode;
        }
    }
}
