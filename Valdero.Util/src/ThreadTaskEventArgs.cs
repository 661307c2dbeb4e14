using System;

namespace Valdero
{
	/// <summary>
	/// This class wraps the exit task event arguments
	/// </summary>
	public class ThreadTaskEventArgs : EventArgs
	{
		private Int32 id;
		private Exception exception;
		private object[] data;

		/// <summary>
		/// The identifier of the task being handled
		/// </summary>
		public int Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// The exception raised during the task execution - null if no exception was raised
		/// </summary>
		public Exception Exception
		{
			get
			{
				return exception;
			}
		}

		/// <summary>
		/// The data associated to the task being handled
		/// </summary>
		public object[] Parameters
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
			}
		}

		/// <summary>
		/// Creates an event argument given the task identifier
		/// </summary>
		/// <param name="id">The task identifier</param>
		public ThreadTaskEventArgs(Int32 id) : this(id, null, null)
		{
		}

		/// <summary>
		/// Creates an event argument given the task identifier and an exception
		/// </summary>
		/// <param name="id">The task identifier</param>
		/// <param name="ex">The exception</param>
		public ThreadTaskEventArgs(Int32 id, Exception ex) : this(id, ex, null)
		{
		}

		/// <summary>
		/// Creates an event argument given the task identifier and the task parameters
		/// </summary>
		/// <param name="id">The task identifier</param>
		/// <param name="data">The task parameters</param>
		public ThreadTaskEventArgs(Int32 id, object[] data) : this(id,null,data)
		{
		}

		/// <summary>
		/// Creates an event argument given the task identifier, an exception and the task parameters
		/// </summary>
		/// <param name="id">The task identifier</param>
		/// <param name="ex">The exception</param>
		/// <param name="data">The task parameters</param>
		public ThreadTaskEventArgs(Int32 id, Exception ex, object[] data)
		{
			this.id = id;
			this.exception = ex;
			this.data = data;
		}
	}
}
