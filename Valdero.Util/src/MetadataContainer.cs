using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valdero
{
	/// <summary>
	/// Serializable and instantiable class implementing ISerializable interface.
	/// </summary>
	[Serializable]
	public class MetadataContainer: ISerializable
	{
        /// <summary>
        /// The metadata key-value pair store
        /// </summary>
		protected IDictionary<String, String> metadata;

        /// <summary>
        /// Gets the collection of metadata key-value pairs
        /// </summary>
		public IDictionary<String, String> Metadata
		{
			get
			{
				return metadata;
			}
		}

        /// <summary>
        /// Creates an instance using the specified serialization info and streaming context
        /// </summary>
        /// <param name="info">The serialization information</param>
        /// <param name="context">The streaming context</param>
		public MetadataContainer(SerializationInfo info, StreamingContext context)
		{
			// The "keys" count is read first because "metadata" is written only when the count is
			// above zero; reading it unconditionally would fail for an empty container.
			int numkeys = info.GetInt32("keys");
			if (numkeys > 0)
			{
				this.metadata = (IDictionary<String, String>) info.GetValue("metadata",typeof(IDictionary<String, String>));
			}
			else
			{
				metadata = new Dictionary<String, String>();
			}
		}

        /// <summary>
        /// Creates an instance using the specified metadata collection
        /// </summary>
        /// <param name="metadata">The key-value pairs</param>
		public MetadataContainer(IDictionary<String, String> metadata)
		{
			// A null argument yields an empty dictionary, so Metadata is never null and
			// serialization can always read Count.
			this.metadata =  (metadata != null) ?  metadata : new Dictionary<string, string>();
			if (metadata != null)
			{
				Type collectionType = metadata.GetType();
				// The concrete dictionary type is checked because GetObjectData stores this object
				// itself, and a non-serializable implementation would fail only later, when
				// serialized.
				if (!collectionType.IsSerializable)
				{
					throw new ArgumentException("Metadata dictionary implementation must be serializable.","metadata");
				}
				else
				{
					this.metadata = metadata;
				}
			}
		}

        /// <summary>
        /// Serializes the instance's data given the serialization context
        /// </summary>
        /// <param name="info">The serialization information</param>
        /// <param name="context">The streaming context</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// This count is the marker the deserializing constructor uses to decide whether a
			// "metadata" entry exists.
			info.AddValue("keys", metadata.Count);
			if (metadata.Count > 0)
			{
				info.AddValue("metadata",metadata, typeof (IDictionary<String,String>));
			}
		}
	}
}
