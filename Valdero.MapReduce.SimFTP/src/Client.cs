using System;

using Valdero;
using Valdero.MapReduce;
using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.SimFTP
{
	/// <summary>
	/// Summary description for Client.
	/// Client class, used by worker node.
	/// </summary>
	public class Client
	{
		private string ownerUri;       // local client's unique ID
		private string ownerService;   // queue manager node's name
		private string targetService;  // target managerNode name
		private Logger logger = new Logger();
		/// <summary>
		/// Windows file sharing (the \\host\path share reached through mpr.dll) exists only on
		/// Windows; elsewhere the nodes share one file system and copy to and from the server's path.
		/// </summary>
		private static readonly bool hasFileSharing = Environment.OSVersion.Platform == PlatformID.Win32NT;
		/// <summary>
		/// Setup SimFTP client by specifying owner's service/node info.
		/// </summary>
		/// <param name="ownerUri"></param>
		/// <param name="ownerService"></param>
		/// <param name="targetService"></param>
		public Client(string ownerUri, string ownerService, string targetService)
		{
			this.ownerUri = ownerUri;
			this.ownerService = ownerService;
			this.targetService = targetService;
		}
		#region upload data
		/// <summary>
		/// Upload file. Send upload cmd to queue manager. CM (centeral manager) sends
		/// corresponding server's address and the result tells if the file is permitted
		/// to upload.
		/// If permitted, producer can upload the file to the server. Finally producer
		/// send upload confirm message to queue manager. The message will be sent to
		/// the server, and the server updates its file list.
		/// </summary>
		/// <param name="fileID">file ID, should be unique</param>
		/// <param name="localFile">local file full path</param>
		/// <param name="serverUri">target server's node name</param>
		/// <returns>success</returns>
		public bool UploadFile(string fileID, string localFile, string serverUri)
		{
			// cm send server's info for uploading.
			UploadCmdMessage cmdMsg = new UploadCmdMessage(fileID, ownerService, targetService);
			cmdMsg.InternalMessage = true;
			Message returnMsg = MessageDispatcher.SendMessage(ownerUri, serverUri, cmdMsg);
			UploadReplyMessage uploadReply = null;
			if (returnMsg is UploadReplyMessage)
			{
				uploadReply = (UploadReplyMessage)returnMsg;
			}
			else
			{
				throw new SimFTPException(returnMsg.ToString());
			}
			if (uploadReply.IsPermitted)
			{
				string name;
                bool isConnected = !hasFileSharing || WindowsNetworking.HasNetworkConnection(
                    uploadReply.Host, uploadReply.Name, uploadReply.Passwd, out name);
				if (!isConnected)
				{
                    int errCreateNetwork = WindowsNetworking.CreateNetworkConnection(
						uploadReply.Host, uploadReply.User, uploadReply.Passwd );
					if (errCreateNetwork > 0 && errCreateNetwork != 1219 )
					{
						throw new UploadException(string.Format( "Cannot create network connection on {0} with {1}. " +
							"error {2}", uploadReply.Host, uploadReply.User, errCreateNetwork));
					}
				}
				// here everything is ok to upload file

				string destination = !hasFileSharing ? System.IO.Path.Combine(uploadReply.Path, uploadReply.Name) : string.Format( @"\\{0}\{1}\{2}", 
					uploadReply.Host, uploadReply.Path, uploadReply.Name );

				try
				{
					System.IO.File.Copy(localFile, destination, false);
					logger.Info("Upload Success: [{0} => {1}, {2}]", fileID, uploadReply.Name, serverUri);
				}
				catch (Exception exc)
				{
					logger.Error(string.Format("Upload Failed: [{0} => {1}, {2}]", fileID,
						uploadReply.Name, serverUri), exc);
					throw new UploadException(exc.ToString());
				}
				// send upload confirmation message
				UploadConfirmMessage confirmMsg = new UploadConfirmMessage(fileID,
					ownerService, targetService);
				confirmMsg.Name = uploadReply.Name;
				confirmMsg.InternalMessage = true;
				returnMsg = MessageDispatcher.SendMessage(ownerUri, serverUri, confirmMsg);  // confirm reply message.
				UploadConfirmReplyMessage confirmReply = null;
				if (returnMsg is UploadConfirmReplyMessage)
				{
					confirmReply = (UploadConfirmReplyMessage)returnMsg;
				}
				else
				{
					throw new SimFTPException(returnMsg.ToString());
				}
				return confirmReply.Succeed;
			}
			else
			{
				throw new UploadException(string.Format("Upload {0} to {1} is not Permitted",
					fileID, serverUri));
			}
		}
		#endregion
		#region download data
		/// <summary>
		/// Client download file from one server.
		/// </summary>
		/// <param name="fileID">ID</param>
		/// <param name="localFile">download to local file</param>
		/// <param name="serverUri">server's node name</param>
		/// <returns>sucess</returns>
		public bool DownloadFile(string fileID, string localFile, string serverUri)
		{
			DownloadCmdMessage cmdMsg = new DownloadCmdMessage(fileID, ownerService,
				targetService);
			cmdMsg.InternalMessage = true;
			Message returnMsg = MessageDispatcher.SendMessage(ownerUri, serverUri, cmdMsg);
			DownloadReplyMessage downloadReply = null;
			if (returnMsg is DownloadReplyMessage)
			{
				downloadReply = (DownloadReplyMessage)returnMsg;
			}
			else
			{
				throw new SimFTPException(returnMsg.ToString());
			}

			if (downloadReply.IsPermitted)
			{
				string name;
                bool isConnected =  !hasFileSharing || WindowsNetworking.HasNetworkConnection(
                    downloadReply.Host, downloadReply.Name, downloadReply.Passwd, out name);
				if (!isConnected)
				{
                    int errCreateNetwork = WindowsNetworking.CreateNetworkConnection(
						downloadReply.Host, downloadReply.User, downloadReply.Passwd );
					if (errCreateNetwork > 0 && errCreateNetwork != 1219 )
					{
						throw new DownloadException(string.Format( "Cannot create network connection on {0} with {1}. " +
							"error {2}", downloadReply.Host, downloadReply.User, errCreateNetwork));
					}
				}
				// here everything is ok to download file
				
				string remoteFile = !hasFileSharing ? System.IO.Path.Combine(downloadReply.Path, downloadReply.Name) : string.Format( @"\\{0}\{1}\{2}", 
					downloadReply.Host, downloadReply.Path, downloadReply.Name);
				try
				{
					System.IO.File.Copy(remoteFile, localFile, true);
					logger.Info("Download Success: [{0} => {1}, {2}]", fileID, downloadReply.Name,
						serverUri);
				}
				catch (Exception exc)
				{
					logger.Error(string.Format("Download Failed: [{0} => {1}, {2}]", fileID,
						downloadReply.Name, serverUri), exc);
					throw new DownloadException(exc.ToString());
				}
				// send download confirmation message
				DownloadConfirmMessage confirmMsg = new DownloadConfirmMessage(fileID,
					ownerService, targetService);
				confirmMsg.InternalMessage = true;
				returnMsg = MessageDispatcher.SendMessage(ownerUri, serverUri,
					confirmMsg);  // confirm reply message.
	 
			}
			else
			{
				throw new DownloadException(string.Format( "Download {0} from {1} is not Permitted ",
					fileID, serverUri));
			}
			return true;
		}
		#endregion

		#region remove file methods
		/// <summary>
		/// Remove file from remote server.
		/// </summary>
		/// <param name="fileID">file id</param>
		/// <param name="nodeUri">server's node name</param>
		/// <returns>success</returns>
		public bool RemoveFile(string fileID, string nodeUri)
		{
			DeleteFileMessage cmdMsg = new DeleteFileMessage(fileID, ownerService,
				targetService);
			cmdMsg.InternalMessage = true;
			Message returnMsg = MessageDispatcher.SendMessage(ownerUri, nodeUri, cmdMsg);
			DeleteFileReplyMessage deleteRet = null;
			if ( returnMsg is DeleteFileReplyMessage )
			{
				deleteRet = (DeleteFileReplyMessage)returnMsg;
			}
			else
			{
				throw new SimFTPException(returnMsg.ToString());
			}
			return deleteRet.Success;
		}

		/// <summary>
		/// Delete file locally.
		/// </summary>
		/// <param name="fileID">file id</param>
		/// <returns>success</returns>
		public bool RemoveLocalFile(string fileID)
		{
			DeleteFileMessage cmdMsg = new DeleteFileMessage(fileID, ownerService,
				ownerService);
			cmdMsg.InternalMessage = true;
			Message returnMsg = MessageDispatcher.SendMessage(ownerUri, ownerUri, cmdMsg);
			DeleteFileReplyMessage deleteRet = null;
			if ( returnMsg is DeleteFileReplyMessage )
			{
				deleteRet = (DeleteFileReplyMessage)returnMsg;
			}
			else
			{
				throw new SimFTPException(returnMsg.ToString());
			}
			return deleteRet.Success;
		}

		
		/// <summary>
		/// Delete file locally (given server is local).
		/// </summary>
		/// <param name="fileID"></param>
		/// <param name="server"></param>
		/// <returns></returns>
		public bool RemoveLocalFile(string fileID, Server server)
		{
			return server.RemoveFile(fileID);
		}
		#endregion
		#region local name methods
		/// <summary>
		/// Query on file's local name in a local host.
		/// </summary>
		/// <param name="fileID">file id</param>
		/// <returns>name</returns>
		public string GetLocalName(string fileID)
		{
			LocalNameMessage cmdMsg = new LocalNameMessage(fileID, ownerService,
				ownerService);
			cmdMsg.InternalMessage = true;
			Message returnMsg = MessageDispatcher.SendMessage(ownerUri, ownerUri, cmdMsg);
			LocalNameReplyMessage nameRet = null;
			if (returnMsg is LocalNameReplyMessage)
			{
				nameRet = (LocalNameReplyMessage)returnMsg;
			}
			else
			{
				throw new SimFTPException(returnMsg.ToString());
			}
			return nameRet.Name;
		}
		#endregion

		#region move file methods
		/// <summary>
		/// Move file to a local host.
		/// </summary>
		/// <param name="fileID">file id</param>
		/// <param name="name">file path</param>
		/// <returns>success</returns>
		public bool MoveFile(string fileID, string name)
		{
			MoveFileMessage cmdMsg = new MoveFileMessage(fileID, name, ownerService,
				ownerService);
			cmdMsg.InternalMessage = true;
			Message returnMsg = MessageDispatcher.SendMessage(ownerUri, ownerUri, cmdMsg);
			MoveFileReplyMessage moveRet = null;
			if (returnMsg is MoveFileReplyMessage)
			{
				moveRet = (MoveFileReplyMessage)returnMsg;
			}
			else
			{
				throw new SimFTPException(returnMsg.ToString());
			}
			return moveRet.Success;
		}
		#endregion
	}
	/// <summary>
	/// General FTP client implementation. (Inherit IStorageClient)
	/// </summary>
	public class GeneralFTPClient : Valdero.MapReduce.Protocol.IStorageClient
	{
		private Client ftpClient;
		/// <summary>
		/// Just setup low-level client.
		/// </summary>
		/// <param name="ownerUri"></param>
		/// <param name="ownerService"></param>
		/// <param name="targetService"></param>
		public GeneralFTPClient(string ownerUri, string ownerService,
			string targetService)
		{
			ftpClient = new Client(ownerUri, ownerService, targetService);
		}
		#region IStorageClient Members

		/// <summary>
		/// Upload local file to server.
		/// </summary>
		/// <param name="localFile">local file full path</param>
		/// <param name="fileID">unique file id</param>
		/// <param name="server">target server</param>
		/// <returns></returns>
		public string UploadFile(string localFile, string fileID, string server)
		{
			bool bPermitted = ftpClient.UploadFile(fileID, localFile, server);
			if (bPermitted) return fileID;
			else return null;
		}

		/// <summary>
		/// Download remote file to local.
		/// </summary>
		/// <param name="fileID">unique file id</param>
		/// <param name="localFile">local full path</param>
		/// <param name="server">target server</param>
		/// <returns>file length</returns>
		public long DownloadFile(string fileID, string localFile, string server)
		{
			bool bPermitted = true;
			try
			{
				bPermitted = ftpClient.DownloadFile(fileID, localFile, server);
			}
			catch (Exception ex)
			{
				bPermitted = false;
				throw ex;
			}
			if ( bPermitted )
			{
				System.IO.FileInfo fil = new System.IO.FileInfo(localFile);
				return fil.Length;
			}
			else
				return -1;
		}

		/// <summary>
		/// Delete remote file.
		/// </summary>
		/// <param name="fileID">file's unique id</param>
		/// <param name="server">target server</param>
		/// <returns>success</returns>
		public bool DeleteFile(string fileID, string server)
		{
			return ftpClient.RemoveFile(fileID, server);
		}

		/// <summary>
		/// Move local file. (Will change on its own dir).
		/// </summary>
		/// <param name="localFile">loc file full path</param>
		/// <param name="fileID">file unique id</param>
		/// <returns>name</returns>
		public string MoveFile(string localFile, string fileID)
		{
			bool bPermitted = ftpClient.MoveFile(fileID, localFile);
			if (bPermitted) return fileID;
			else return null;
		}

		/// <summary>
		/// Query local name.
		/// </summary>
		/// <param name="fileID">file's unique if</param>
		/// <returns>name</returns>
		public string GetLocalName(string fileID)
		{
			return ftpClient.GetLocalName(fileID);
		}

		/// <summary>
		/// Delete local file.
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public bool DeleteLocalFile(string fileID)
		{
			return ftpClient.RemoveLocalFile(fileID);
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public string[] QueryLocation(string fileID)
		{
			throw new SimFTPException("This function is not supported by SimFTP");
		}

		#endregion
	}
}
