/*
 * Holds the constants shared by the sequence readers and writers. It also defines the exceptions
 * they throw when a file cannot be opened or created, lacks the header, or carries another format
 * version.
 */
#region Using directives
using System;

#endregion

namespace Valdero.MapReduce.IO
{
	public class SequenceFileException: Exception
	{
		public SequenceFileException(string message): base(message)
		{
		}
	}

	public class VersionMismatchException: SequenceFileException
	{
		private int expected;
		private int detected;

		public int Expected
		{
			get { return expected; }
		}

		private int Detected
		{
			get { return detected; }
		}
		
		public VersionMismatchException(int expected, int detected)
			:base(string.Format("Expected version: {0}; Detected version: {1}", expected, detected))
		{
			this.expected = expected;
			this.detected = detected;
		}
	}

	public static class SequenceFile
	{
		/// <summary>
		/// 16 MiB, which is 16777216 bytes.
		/// </summary>
		public const int DefaultBufferSize = 1024*1024*16;
		public const int VERSION_NUMBER = 0;
		public static byte[] VERSION = { 0x53, 0x45, 0x51, VERSION_NUMBER };
	}
}
