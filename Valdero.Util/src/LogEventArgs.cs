using System;
using System.Runtime.Serialization;

namespace Valdero
{
	/// <summary>
	///		This class contains the information that is being passed as an argument
	///   to the Log delegate. It is composed by the log level, the message and
	///   the timestamp as long as the optional exception.
	/// </summary>
	[Serializable]
	public class LogEventArgs : EventArgs, ISerializable
	{
		#region Private members

		private DateTime dateTime = DateTime.Now;
		private LogLevel level = LogLevel.Debug;
		private string message = string.Empty;
		private string source = string.Empty;
		private string member = string.Empty;
		private Exception exception;
		#endregion

		#region Public properties

		/// <summary>
		/// 	<para>
		/// 		Gets or sets the time.
		/// 	</para>
		/// </summary>
		/// <value> The time. </value>
		public DateTime Time
		{
			get
			{
				return dateTime;
			}
			set
			{
				dateTime = value;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Gets the level.
		/// 	</para>
		/// </summary>
		/// <value> The level. </value>
		public LogLevel Level
		{
			get
			{
				return level;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Gets the message.
		/// 	</para>
		/// </summary>
		/// <value> The message. </value>
		public string Message
		{
			get
			{
				return message;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Gets the source.
		/// 	</para>
		/// </summary>
		/// <value> The source. </value>
		public string Source
		{
			get
			{
				return source;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Gets the member.
		/// 	</para>
		/// </summary>
		/// <value> The member. </value>
		public string Member
		{
			get
			{
				return member;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Gets the exception, if available.
		/// 	</para>
		/// </summary>
		/// <value> The exception. </value>
		public Exception Exception
		{
			get
			{
				return exception;
			}
		}
		#endregion


		/// <summary>
		/// 	<para>
		/// 		Initializes a new instance of the
		/// 		<see cref="LogEventArgs" />
		/// 		 class.
		/// 	</para>
		/// </summary>
		public LogEventArgs()
		{
		}

		/// <summary>
		/// 	<para>
		/// 		Initializes a new instance of the
		/// 		<see cref="LogEventArgs" />
		/// 		 class.
		/// 	</para>
		/// </summary>
		/// <param name="source"> The source. </param>
		/// <param name="sourceMember"> The source member. </param>
		/// <param name="message"> The message. </param>
		/// <param name="level"> The level. </param>
		/// <param name="ex"> The ex. </param>
		public LogEventArgs( string source, string sourceMember, string message, LogLevel level, Exception ex )
		{
			this.member = sourceMember;
			this.level = level;
			this.message = message;
			this.exception = ex;
			this.source = source;
		}

		/// <summary>
		/// 	<para>
		/// 		Initializes a new instance of the
		/// 		<see cref="LogEventArgs" />
		/// 		 class.
		/// 	</para>
		/// </summary>
		/// <param name="source"> The source. </param>
		/// <param name="sourceMember"> The source member. </param>
		/// <param name="message"> The message. </param>
		/// <param name="level"> The level. </param>
		/// <param name="ex"> The ex. </param>
		/// <param name="dateTime"> The date time. </param>
		public LogEventArgs(string source, string sourceMember, string message, LogLevel level, Exception ex, DateTime dateTime)
		{
			this.member = sourceMember;
			this.level = level;
			this.message = message;
			this.exception = ex;
			this.source = source;
			this.dateTime = dateTime;
		}

		/// <summary>
		/// 	<para>
		/// 		Initializes a new instance of the
		/// 		<see cref="LogEventArgs" />
		/// 		 class.
		/// 	</para>
		/// </summary>
		/// <param name="info"> The info. </param>
		/// <param name="context"> The context. </param>
		public LogEventArgs(SerializationInfo info, StreamingContext context)
		{
			member = info.GetString("member");
			source = info.GetString("source");
			message = info.GetString("message");
			level = (LogLevel)info.GetValue("level", typeof(LogLevel));
			exception = info.GetValue("exception", typeof(Exception)) as Exception;
			dateTime = info.GetDateTime("time");
		}
		
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("member", member);
			info.AddValue("source", source);
			info.AddValue("message", message);
			info.AddValue("level", level);
			info.AddValue("time", dateTime);
			if (exception != null)
			{
				Type excType = exception.GetType();
				if (excType.IsSerializable)
				{
					// we can just serialize it as is.                        
					info.AddValue("exception", exception);
				}
				else
				{
					Exception simplerEx = new Exception(exception.Message);
					info.AddValue("exception", simplerEx);
				}
			}
			else
			{
				info.AddValue("exception", null, typeof(Exception));
			}
		}
	}
}
