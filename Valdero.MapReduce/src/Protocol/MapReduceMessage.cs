/*
 * Root of the MapReduce protocol messages: it forwards source and target services to Message and
 * writes the base message data through BaseGetObjectData when serialized. Each subclass shown that
 * adds fields overrides GetObjectData, calls this first and then adds its own keys.
 */
using System;
using System.Runtime.Serialization;

using Valdero.Entity;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public abstract class MapReduceMessage : Message, ISerializable
    {
        #region Constructor

        protected MapReduceMessage(string targetService)
            : this("AnonymousSource", targetService)
        {
        }

        protected MapReduceMessage(string sourceService, string targetService)
            : base(sourceService, targetService)
        {
        }

        protected MapReduceMessage(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
        }

        #endregion

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.BaseGetObjectData(info, context);
        }
    }
}
