/*
 * Exception types for the SimFTP client: the base type reports an unexpected reply message, and
 * the two subtypes report an upload or download that is refused or fails.
 */
using System;

namespace Valdero.MapReduce.SimFTP
{
	/// <summary>
	/// Summary description for SimFTPException.
	/// </summary>
	[Serializable]
	internal class SimFTPException: Exception
	{
		public SimFTPException(string msg):base(msg)
		{
		}
	}

	[Serializable]
	internal class UploadException : SimFTPException
	{
		public UploadException(string msg):base(msg)
		{
		}
	}

	[Serializable]
	internal class DownloadException : SimFTPException
	{
		public DownloadException(string msg):base(msg)
		{
		}
	}
}
