/*
 * Messages exchanged between the SimFTP client and server, each carrying a file ID plus the source
 * and target services passed to the base message. Transfers are two-step exchanges: a command asks
 * the server for permission and where to copy, the client copies the file itself, then a confirm
 * message tells the server the copy is done. Local name, move and delete are single request and
 * reply pairs. All types are marked serializable.
 */
using System;

namespace Valdero.MapReduce.SimFTP
{
	#region Message
	/// <summary>
	/// Summary description for SimFTPMessage.
	/// </summary>
	[Serializable]
	public class SimFTPMessage: Message
	{
		/// <summary>
		/// Set only by the constructor; the server uses it as the key into its file, upload and
		/// download tables.
		/// </summary>
		private string fileID;
		public string FileID
		{
			get { return fileID; }
		}

		public SimFTPMessage(string fileID, string source, string target):base(source, target)
		{
			this.fileID = fileID;
		}
	}

	/// <summary>
	/// Summary description for UploadCmdMessage.
	/// </summary>
	[Serializable]
	public class UploadCmdMessage: SimFTPMessage
	{
		public UploadCmdMessage(string fileID, string source, string target):base(fileID, source, target)
		{
		}
	}
	/// <summary>
	/// Summary description for UplodReplyMessage.
	/// </summary>
	[Serializable]
	public class UploadReplyMessage: SimFTPMessage
	{
		/// <summary>
		/// The server fills Host, User, Passwd, Path and Name on refused replies too, but the
		/// client reads them only when this is true.
		/// </summary>
		private bool bPermitted;
		public bool IsPermitted
		{
			get { return bPermitted; }
		}

		/// <summary>
		/// The server sets this to the file ID, so an uploaded file is stored under its ID as the
		/// file name.
		/// </summary>
		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private string user;
		public string User
		{
			get { return user; }
			set { user = value; }
		}

		private string passwd;
		public string Passwd
		{
			get { return passwd; }
			set { passwd = value; }
		}

		private string host;
		public string Host
		{
			get { return host; }
			set { host = value; }
		}

		/// <summary>
		/// Under Windows file sharing the client builds \\Host\Path\Name; for a home of C:\data the
		/// server sends C$\data, giving \\host\C$\data\id. Elsewhere Path and Name are joined as a
		/// plain path.
		/// </summary>
		private string path;
		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		public UploadReplyMessage(string fileID, bool permitted, string source, string target):base(fileID, source, target)
		{
			bPermitted = permitted;
		}
	}

	[Serializable]
	public class UploadConfirmMessage: SimFTPMessage
	{
		/// <summary>
		/// The server records the file only if this name resolves inside its home directory.
		/// </summary>
		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public UploadConfirmMessage(string fileID, string source, string target):base(fileID, source, target)
		{
		}
	}

	[Serializable]
	public class UploadConfirmReplyMessage: SimFTPMessage
	{
		private bool success;
		/// <summary>
		/// False when the confirmed name resolves outside the server's home directory.
		/// </summary>
		public bool Succeed
		{
			get { return success; }
		}

		public UploadConfirmReplyMessage(string fileID, bool success, 
			string source, string target):base(fileID, source, target)
		{
			this.success = success;
		}
	}

	[Serializable]
	public class DownloadCmdMessage: SimFTPMessage
	{
		public DownloadCmdMessage(string fileID, string source, string target):
			base(fileID, source, target)
		{
		}
	}

	[Serializable]
	public class DownloadReplyMessage: SimFTPMessage
	{
		/// <summary>
		/// True only when the server knows the file ID; it has then counted one active download,
		/// which the matching confirm releases.
		/// </summary>
		private bool permitted;
		public bool IsPermitted
		{
			get { return permitted; }
		}
		
		private string user;
		public string User
		{
			get { return user; }
			set { user = value; }
		}

		private string passwd;
		public string Passwd
		{
			get { return passwd; }
			set { passwd = value; }
		}

		private string hostOrIp;
		public string Host
		{
			get { return hostOrIp; }
			set { hostOrIp = value; }
		}

		private string path;
		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public DownloadReplyMessage(string fileID, bool permitted, string source, 
			string target):base(fileID, source, target)
		{
			this.permitted = permitted;
		}
	}

	/// <summary>
	/// Lowers the server's download count for the file; at zero, a delete queued meanwhile is
	/// carried out.
	/// </summary>
	[Serializable]
	public class DownloadConfirmMessage: SimFTPMessage
	{
		public DownloadConfirmMessage(string fileID, string source, 
			string target):base(fileID, source, target)
		{
		}
	}

	[Serializable]
	public class LocalNameMessage : SimFTPMessage
	{
		public LocalNameMessage(string fileID, string source, string target):
			base(fileID, source, target)
		{
		}

	}

	[Serializable]
	public class LocalNameReplyMessage : SimFTPMessage
	{
		/// <summary>
		/// Full local path of the file, or null when the server does not know the ID.
		/// </summary>
		private string name;
		public string Name
		{
			get { return name; }
		}

		public LocalNameReplyMessage(string fileID, string name, 
			string source, string target):base(fileID, source, target)
		{
			this.name = name;
		}
	}

	[Serializable]
	public class MoveFileMessage : SimFTPMessage
	{
		/// <summary>
		/// Path of an existing file that the server moves into its home directory.
		/// </summary>
		private string name;
		public string Name
		{
			get { return name; }
		}

		public MoveFileMessage( string fileID, string name, string source, 
			string target ) : base(fileID, source, target)
		{
			this.name = name;
		}
	}

	[Serializable]
	public class MoveFileReplyMessage : SimFTPMessage
	{
		/// <summary>
		/// File name without directory as stored by the server, or null when the move failed.
		/// </summary>
		private string name;
		public string Name
		{
			get { return name; }
		}

		private bool success;
		public bool Success
		{
			get { return success; }
		}

		public MoveFileReplyMessage(string fileID, bool success, string name, string source,
			string target):
			base(fileID, source, target)
		{
			this.success = success;
			this.name = name;
		}
	}

	[Serializable]
	public class DeleteFileMessage : SimFTPMessage
	{
		public DeleteFileMessage( string fileID, string source, string target ):
			base(fileID, source, target)
		{
		}
	}

	[Serializable]
	public class DeleteFileReplyMessage : SimFTPMessage
	{
		/// <summary>
		/// False when downloads are in progress and deletion is deferred; true otherwise, including
		/// for an unknown ID.
		/// </summary>
		private bool success;
		public bool Success
		{
			get { return success; }
		}

		public DeleteFileReplyMessage(string fileID, bool success, string source, string target):
			base(fileID, source, target)
		{
			this.success = success;
		}
	}
	#endregion 
}
