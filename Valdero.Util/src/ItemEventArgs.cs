using System;
using System.Runtime.Serialization;

namespace Valdero {
    /// <summary>
    /// Event arguments that are primarly used to notify that an item changed state.
    /// </summary>
    [Serializable]
    public class ItemEventArgs<T> : EventArgs, ISerializable {
        protected T item;

        /// <summary>
        /// Returns the item which raised the event.
        /// </summary>
        public T Item {
            get { return item; }
        }

        /// <summary>
        /// Instatiates a new ItemEventArgs with the specified item.
        /// </summary>
        /// <param name="item">item being passed as part of the event</param>
        public ItemEventArgs(T item) {
            if (item == null) {
                throw new ArgumentNullException("item", "Item cannot be null!");
            }
            this.item = item;
        }

        /// <summary>
        /// Instatiates a new ItemEventArgs with the propertis retrieved from the
        /// serialization
        /// context.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization context</param>
        public ItemEventArgs(SerializationInfo info, StreamingContext context) {
            item = (T) info.GetValue("item", typeof (T));
        }

        /// <summary>
        /// Populates a serialization info for the specified context.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("item", item);
        }
    }
}
