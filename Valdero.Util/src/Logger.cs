using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Security.Permissions;

namespace Valdero
{
	/// <summary>
	///		This routine allows the logging of Events either on the screen
	///   or on any other favourite logger such as Log4Net.
	/// </summary>
	public class Logger : MarshalByRefObject
	{
		#region Public events

		/// <summary>
		///		This event is fired when the log wants to put a
		/// </summary>
		public static event EventHandler<LogEventArgs> LogEvent;

		#endregion

		#region Public properties

		/// <summary>
		/// 	<para>
		/// 		Gets or sets the log interval.
		/// 	</para>
		/// </summary>
		/// <value> The log interval. </value>
		public static int LogInterval
		{
			get
			{
				return logInterval;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("LogInterval", "The value of the property can only be positive or zero.");
				}
				logInterval = value;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// 	<para>
		/// 		Instantiates the logger.
		/// 	</para>
		/// </summary>
		public Logger()
		{
		}

		/// <summary>
		/// 	<para>
		/// 		Starts this instance of the logger.
		/// 	</para>
		/// </summary>
		public static void Start()
		{
			// Two managers starting at once must not both make the thread.
			lock (typeof(Logger))
			{
			if (loggerThread == null)
			{
				bContinue = true;
				ThreadStart threadStart = Dispatch;
				loggerThread = new Thread(threadStart);
				loggerThread.Priority = ThreadPriority.Lowest;
				loggerThread.Name = "Valdero::Logger Thread";
				loggerThread.Start();
			}
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Logs the specified info message.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The info message. </param>
		public void Info(string msg)
		{
			OnLogEvent(msg, LogLevel.Info, null);
		}

		/// <summary>
		/// 	<para>
		/// 		Logs the info message given optionally a collection
		/// 		of formatting parameters.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The info message. </param>
		public void Info(string msg, params object[] arg)
		{
			string formattedMsg = String.Format(msg, arg);
			OnLogEvent(formattedMsg, LogLevel.Info, null);
		}

		/// <summary>
		/// 	<para>
		/// 		Logs the specified debug message.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The debug message. </param>
		public void Debug(string msg)
		{
			OnLogEvent(msg, LogLevel.Debug, null);
		}

		/// <summary>
		/// 	<para>
		/// 		Logs the specified debug message, eventually with a formatting.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The debug message. </param>
		/// <param name="arg"> The formatting options. </param>
		public void Debug(string msg, params object[] arg)
		{
			string formattedMsg = String.Format(msg, arg);
			OnLogEvent(formattedMsg, LogLevel.Debug, null);
		}

		/// <summary>
		/// 	<para>
		/// 		Logs a debug message given also the occurred exception.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The message. </param>
		/// <param name="ex"> The ex. </param>
		public void Debug(string msg, Exception ex)
		{
			OnLogEvent(msg, LogLevel.Debug, ex);
		}

		/// <summary>
		/// 	<para>
		/// 		Logs an error message and the occurred exception.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The message. </param>
		/// <param name="ex"> The ex. </param>
		public void Error(string msg, Exception ex = null)
		{
			OnLogEvent(msg, LogLevel.Error, ex);
		}

		/// <summary>
		/// 	<para>
		/// 		Logs the specified warn message.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The warn message. </param>
		public void Warn(string msg)
		{
			OnLogEvent(msg, LogLevel.Warn, null);
		}

		/// <summary>
		/// 	<para>
		/// 		Warns the specified msg.
		/// 	</para>
		/// </summary>
		/// <param name="msg"> The MSG. </param>
		/// <param name="ex"> The ex. </param>
		public void Warn(string msg, Exception ex)
		{
			OnLogEvent(msg, LogLevel.Warn, ex);
		}

		/// <summary>
		/// 	<para>
		/// 		Stops this instance of the logger.
		/// 	</para>
		/// </summary>
		public static void Stop()
		{
			bContinue = false;
			int sleep = logInterval/10;
			int elapsed = 0;
			int max = logInterval*2;
			while(elapsed < max)
			{
				Thread.Sleep(sleep);
				if(loggerThread.ThreadState != System.Threading.ThreadState.Stopped)
				{
					elapsed += sleep;					
				}
				else
				{
					break;
				}
			}
			
			if(loggerThread.ThreadState != System.Threading.ThreadState.Stopped)
			{
				loggerThread.Abort();
			}
			loggerThread = null;
		}
		#endregion

		/// <summary>
		/// 	<para>
		/// 		Returns null so that a remote instance of the logger never expires.
		/// 	</para>
		/// </summary>
		/// <returns> Always null. </returns>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
		public override object InitializeLifetimeService()
		{
			return null;
		}
		
		
		#region Private section
		private static void OnLogEvent(string msg, LogLevel level, Exception ex)
		{
			string source = "?source?";
			string member = "?member?";				
			try
			{
				// nobody is listening, hence there is nothing to log
				if( LogEvent == null )
				{
					return;
				}

				// get tracing information in order to verify which member the call was made from
				if( Environment.OSVersion.Platform != PlatformID.Unix )
				{
					StackFrame frame = new StackFrame( 2, true );
					if (frame != null)
					{
						if( frame.GetMethod().DeclaringType != null )
						{
							source = frame.GetMethod().DeclaringType.Name;
						}
						if( frame.GetMethod() != null )
						{
							member = frame.GetMethod().Name;
						}
					}
				}
			}
			catch
			{
			}
			OnLogEvent( msg, level, ex, source, member );
		}
		
		private static void OnLogEvent(string msg, LogLevel level, Exception ex, string source, string member)
		{
			LogEventArgs args = new LogEventArgs(source, member, msg, level, ex);
			lock(synch)
			{
				messages.Enqueue(args);
			}
		}

		private static void Dispatch()
		{			
			int gracePolicy = 2;
			while(gracePolicy > 0)
			{
				LogEventArgs[] events = null;
				lock(synch)
				{
					events = messages.ToArray();
					messages.Clear();
				}
				
				if( events != null && events.Length > 0 )
				{
					if( LogEvent != null )
					{
						for( int i = 0; i < events.Length; i++ )
						{
							LogEventArgs args = events[ i ];
							
							try 
							{
								LogEvent( args.Source, args );
							}
							catch( Exception )
							{
								// Ignore client failures
							}
						}
						
						if( !bContinue )
						{
							// Stop has been called, hence I'm not supposed to continue running, however I
							// still want to dispatch some more messages, hence I'll let it flush only once
							// or twice, then will exit.
							if( gracePolicy > 0 )
							{
								gracePolicy--;								
							}
							else
							{
								return;
							}
						}
						else
						{
							// Stop has not been called yet, hence let's run normally until either Stop is called
							// or when a logger interval expires.
							Thread.Sleep( logInterval );
						}
					}
				}
				else
				{
					if( bContinue )
					{
						// Stop has not been called yet, hence let's run normally until either Stop is called
						// or when a logger interval expires.
						Thread.Sleep( logInterval );
					}
					else
					{
						// Stop has been called, hence I'm not supposed to continue running, however I
						// still want to dispatch some more messages, hence I'll let it flush only once
						// or twice, then will exit.
						if( gracePolicy > 0 )
						{
							gracePolicy--;
						}
					}
				}	
			}
		}
		#endregion

		#region Static members section

		private static Thread loggerThread;
		private static object synch = new object();
		private static bool bContinue;
		private static Queue<LogEventArgs> messages =
			new Queue<LogEventArgs>();
		private static int logInterval = 100;
		#endregion
		
	}
}
