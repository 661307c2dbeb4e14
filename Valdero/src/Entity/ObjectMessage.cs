/*
 * Generic serializable messages that wrap a payload: ObjectMessage holds one value of type T and
 * CollectionMessage holds a collection of T. Each stores the reference it is given and exposes it
 * only through a getter.
 */
using System;
using System.Collections.Generic;

namespace Valdero.Entity
{
    [Serializable]
    public sealed class ObjectMessage<T> : Message
    {
        private T dataObject;

        public T Data
        {
            get { return dataObject; }
        }

        public ObjectMessage(string sourceService, string targetService, T dataObject)
            : base(sourceService, targetService)
        {
            this.dataObject = dataObject;
        }

        /// <summary>
        /// Fills source and target with the fixed names AnonymousSource and AnonymousTarget for
        /// messages that are not addressed to a particular service.
        /// </summary>
        public ObjectMessage(T dataObject)
            : base("AnonymousSource", "AnonymousTarget")
        {
            this.dataObject = dataObject;
        }
    }

    /// <summary>
    /// The collection reference is stored as passed, so changes the caller makes to that collection
    /// later show through Data.
    /// </summary>
    [Serializable]
    public sealed class CollectionMessage<T> : Message
    {
        private ICollection<T> collections;

        public ICollection<T> Data
        {
            get { return collections; }
        }

        public CollectionMessage(string sourceService, string targetService, ICollection<T> collections)
            : base(sourceService, targetService)
        {
            this.collections = collections;
        }

        public CollectionMessage(ICollection<T> collections)
            : base("AnonymousSource", "AnonymousTarget")
        {
            this.collections = collections;
        }
    }

}
