using System;
using System.Runtime.Serialization;

namespace Valdero {

	/// <summary>
	/// This exception is thrown when a thread is stopped by the user
	/// </summary>
	public class StopThreadException: Exception 
	{
		protected int id;

		/// <summary>
		/// The task identifier
		/// </summary>
		public int Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// Creates an instance given the task identifier and an error message
		/// </summary>
		/// <param name="id">The task identifier</param>
		/// <param name="message">The error message</param>
		public StopThreadException(int id, String message) : base(message) 
		{
			this.id = id;
		}

		/// <summary>
		/// Creates an instance using the specified serialization information and streaming context
		/// </summary>
		/// <param name="info">Serialization information</param>
		/// <param name="ctx">Streaming context</param>
		public StopThreadException(SerializationInfo info, StreamingContext ctx) : base (info, ctx)
		{
			// The identifier is stored under "id" by GetObjectData; both sides must use the same
			// key.
			this.id = info.GetInt32("id");
		}

		/// <summary>
		/// Serializes the exception using the specified serialization information and streaming context
		/// </summary>
		/// <param name="info">Serialization information</param>
		/// <param name="context">Streaming context</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The base data is written first so the message and stack trace survive alongside the
			// identifier.
			info.AddValue("id", id);
		}

	}
}
