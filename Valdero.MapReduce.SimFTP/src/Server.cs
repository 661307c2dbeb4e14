using System;
using System.IO;
using System.Collections.Generic;

using Valdero;
using Valdero.MapReduce;
using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.SimFTP
{	
	#region File Server
	/// <summary>
	/// File server exporting its home directory to clients.
	/// </summary>
	public class Server
	{
		private static Logger logger = new Logger();
		private string host;             // host name
		private string localHostIp;
		private string homeDirectory;    // data home directory
		private string fullPath;         // from homeDirectory, ready to export (setup rights)
		private string localFullPath;    // full disk path. For the convenience of file move.

		private string ownerService;     // service name used as source of reply messages

		private string username;         // default assigned user
		private string password;         // corresponding password

		private IDictionary<string,string> files;          // file id -> file name
		private IDictionary<string,string> uploads;        // uploading file id -> name

		private IDictionary<string,ReferenceCounter> downloads;
        //file id -> download counter
		private IList<string> removeList;  // files waiting for removal

		private bool hasExistingFile;
		private IDictionary<string,long> existingFiles;

		public string BuiltInHome
		{
			get { return homeDirectory; }
		}
		public string OwnerService // change server's owner
		{
			get { return ownerService; }
			set { ownerService = value; }
		}

		public bool HasExistingFiles
		{
			get { return hasExistingFile; }
		}
		public IDictionary<string,long> ExistingFiles
		{
			get { return existingFiles; }
		}

		/// <summary>
		/// Setup File Server on customer specified path
		/// </summary>
		/// <param name="host"></param>
		/// <param name="home"></param>
		/// <param name="user"></param>
		/// <param name="passwd"></param>
		/// <param name="clearHome"></param>
		public Server(string host, string home, string user, string passwd, bool clearHome)
		{
			this.host = host;
			homeDirectory = home;
			username = user;
			password = passwd;
			files = new Dictionary<string, string>();
			uploads = new Dictionary<string, string>();
			downloads = new Dictionary<string, ReferenceCounter>();
			removeList = new List<string>();
			
			hasExistingFile = false;
			existingFiles = null;
			localFullPath = InitilizeHomeDir(clearHome);
			fullPath = localFullPath.Replace(':','$');
			logger.Info("SimFTPServer: home path: {0}", fullPath);
			logger.Info("SimFTPServer: host: {0}", this.host);
		}

		/// <summary>
		/// Start server. Does nothing.
		/// </summary>
		public void Start()
		{
		}

		/// <summary>
		/// Stop server. Does nothing.
		/// </summary>
		public void Stop()
		{
		}

		/// <summary>
		/// Clear simulate server. Does nothing.
		/// </summary>
		public void Clear()
		{
		}

		/// <summary>
		/// Process received message (message is received. It's called by MessageDispatcher's Notify
		/// method).
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public SimFTPMessage ProcessCommand(SimFTPMessage msg)
		{
			SimFTPMessage ret = null;
			if (msg is UploadCmdMessage)
			{
				UploadCmdMessage cmdMsg = (UploadCmdMessage)msg;
				ret = DoUploadFile(cmdMsg);
			}
			else if (msg is UploadConfirmMessage)
			{
				UploadConfirmMessage cmdMsg = (UploadConfirmMessage)msg;
				ret = DoUploadConfirm(cmdMsg);
			}
			else if (msg is DownloadCmdMessage)
			{
				DownloadCmdMessage cmdMsg = (DownloadCmdMessage)msg;
				ret = DoDownloadFile(cmdMsg);
			}
			else if (msg is DownloadConfirmMessage)
			{
				DownloadConfirmMessage cmdMsg = (DownloadConfirmMessage)msg;
				ret = DoDownloadConfirm(cmdMsg);
			}
			else if (msg is LocalNameMessage)
			{
				LocalNameMessage cmdMsg = (LocalNameMessage)msg;
				ret = DoLocalName(cmdMsg);
			}
			else if (msg is MoveFileMessage)
			{
				MoveFileMessage cmdMsg = (MoveFileMessage)msg;
				ret = DoMoveFile(cmdMsg);
			}
			else if (msg is DeleteFileMessage)
			{
				DeleteFileMessage cmdMsg = (DeleteFileMessage)msg;
				ret = DoRemoveFile(cmdMsg);
			}
			return ret;
		}	

		/// <summary>
		/// Request to delete file.
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public bool RemoveFile(string fileID)
		{
			bool bPending = true;
			lock (this.downloads)
			{
				if (downloads.ContainsKey(fileID))  // put fileID in removing list
				{
					lock (this.removeList)
					{
						removeList.Add(fileID);
						bPending = false;  // file is now locked by other client program
					}
				}
			}
			bool success = false;
			// if (! bPending) it's pending, operation will be carried when it's released by DoDownloadConfirm,
			// otherwise, killing file now.
			if (bPending) 
			{
				success = DoRemove(fileID);
			}
			return success;
		}

		/// <summary>
		/// Request to move file
		/// </summary>
		/// <param name="fileID"></param>
		/// <param name="file"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool MoveFile(string fileID, string file, out string name)
		{
			bool success = true;
			name = null;
			lock (files)
			{
				if ( ! files.ContainsKey(fileID) )
				{
					FileInfo innerFile = null;
					try
					{
						innerFile = new FileInfo(file);
					}
					catch(Exception)
					{
						success = false;
					}

					string localFile = null;
					if (success) // local file is set to local disk
					{
						localFile = Path.Combine(localFullPath, innerFile.Name);
						try
						{
							System.IO.File.Move(file, localFile);
						}
						catch (Exception)
						{
							success = false;
						}
					}
					if (success)
					{
						files.Add(fileID, innerFile.Name);
						name = innerFile.Name;
					}
				}
			}
			return success;
		}

		/// <summary>
		/// Locate file.
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public string LocalName(string fileID)
		{
			string name = null;
			lock (files)
			{
				if (files.ContainsKey(fileID))
				{
					string fileName = files[fileID];
					name = Path.Combine(localFullPath, fileName);
				}
			}
			return name;
		}

		#region private methods
		private string InitilizeHomeDir(bool clearHome)
		{
			DirectoryInfo home = new DirectoryInfo(homeDirectory);
			if (home.Exists)
			{
				if (clearHome)
				{
					home.Delete( true );
					Directory.CreateDirectory(home.FullName);
				}
				else  // keep existing files
				{
					FileInfo[] innerFiles = home.GetFiles();
					if (innerFiles != null && innerFiles.Length != 0)
					{
						hasExistingFile = true;
						existingFiles = new Dictionary<string,long>();
						foreach (FileInfo file in innerFiles)
						{
							files.Add(file.Name, file.Name);
							existingFiles.Add(file.Name, file.Length);
						}
					}
				}
			}
			else if (! home.Exists)
			{
				Directory.CreateDirectory(home.FullName);
			}
			return home.FullName;
		}

		/// <summary>
		/// Delete local file.
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		private bool DoRemove(string fileID)
		{
			lock (files)
			{
				if ( files.ContainsKey(fileID) )
				{
					lock (downloads)
					{
						if ( downloads.ContainsKey(fileID) )
						{
							return false;   // file is occupied
						}
						string fileName = files[fileID];
						try
						{
							// no lock on removeList, nearly impossible that when deleting
							// a file, another client removes it from remove list after 
							// consulting this method's returning value
							File.Delete( Path.Combine(localFullPath, fileName) );
							files.Remove( fileID );
						}
						catch (Exception)
						{
							// never fail
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Client download file.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private DownloadReplyMessage DoDownloadFile(DownloadCmdMessage request)
		{
			string fileID = request.FileID;
			DownloadReplyMessage reply = null;
			lock (files)
			{
				if (files.ContainsKey(fileID))
				{
					ReferenceCounter  counter = null;
					lock (downloads)
					{
						if ( downloads.ContainsKey(fileID) )
						{
							counter = downloads[fileID];                        
						}
						else
						{
							counter = new ReferenceCounter();
							downloads.Add(fileID, counter);
						}
						counter.IncreaseCounter();
					}
					reply = new DownloadReplyMessage(fileID, true, ownerService,
						request.SourceService);
					reply.Host = host;
					reply.User = username;
					reply.Passwd = password;
					reply.Path = fullPath;
					reply.Name = files[fileID];
				}
				else
				{
					reply = new DownloadReplyMessage(fileID, false, ownerService,
						request.SourceService);
				}
			}
			return reply;
		}

		/// <summary>
		/// Client download file confirm.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private DownloadReplyMessage DoDownloadConfirm( DownloadConfirmMessage request )
		{
			DownloadReplyMessage reply = null;
			string fileID = request.FileID;
			lock (files)
			lock (downloads)
			{
				if ( downloads.ContainsKey(fileID) ) // client is downloading file
				{
					ReferenceCounter counter = downloads[fileID];
					counter.DecreaseCounter();
					if ( counter.Counter <= 0 )  // no client is downloading file
					{
						downloads.Remove( fileID );
						lock (removeList)
						{
							bool removed = false;
							if ( removeList.Contains(fileID) )
							{
								removed = DoRemove( fileID );
							}
							if (removed)
							{
								removeList.Remove( fileID );
							}
						}
					}
					reply = new DownloadReplyMessage(fileID, true, ownerService, 
						request.SourceService);
				}
				else
				{
					reply = new DownloadReplyMessage(fileID, false, ownerService,
						request.SourceService);
				}
			}
			return reply;
		}

		/// <summary>
		/// Client upload a file.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private UploadReplyMessage DoUploadFile( UploadCmdMessage request )
		{
			UploadReplyMessage reply = null;
			string fileID = request.FileID;
			lock (files)
			{
				lock (uploads)
				{
					if ( ( !files.ContainsKey(fileID) ) 
						&& (! uploads.ContainsKey(fileID)) )
					{
						
						// from now on, no other producer can request to upload the same
						// file
						uploads.Add(fileID, fileID);
						reply = new UploadReplyMessage(fileID, true, ownerService,
							request.SourceService);
						reply.Name = fileID;
					}
					else
					{
						reply = new UploadReplyMessage(fileID, false, ownerService,
							request.SourceService);
					}
					reply.Host = host;
					reply.User = username;
					reply.Passwd = password;
					reply.Path = fullPath;
					reply.Name = fileID;
				}
			}
			return reply;
		}

		/// <summary>
		/// Client upload to server confirm.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private UploadConfirmReplyMessage DoUploadConfirm( UploadConfirmMessage request )
		{
			UploadConfirmReplyMessage reply = null;
			string fileID = request.FileID;
			lock (files)
			lock (uploads)
			{
				if ( uploads.ContainsKey(fileID) )
				{
					uploads.Remove(fileID);
					if ( IsInsideHome(request.Name) )
					{
						lock (files)
						{
							files.Add( fileID, request.Name );
						}
						reply = new UploadConfirmReplyMessage(fileID, true, ownerService,
							request.SourceService);
					}
					else
					{
						reply = new UploadConfirmReplyMessage(fileID, false, ownerService,
							request.SourceService);
					}
				}
			}
			return reply;
		}

		/// <summary>
		/// Check that a file name resolves to a location inside the home directory.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private bool IsInsideHome(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}
			try
			{
				string baseDir = Path.GetFullPath(localFullPath).TrimEnd(
					Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(Path.Combine(localFullPath, name));
				return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Get file's local name(give file id)
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private LocalNameReplyMessage DoLocalName(LocalNameMessage request)
		{
			// no need to lock. Only called locally.
			string name = LocalName( request.FileID );
			LocalNameReplyMessage reply = new LocalNameReplyMessage(request.FileID, name, null,  null);
			return reply;
		}

		/// <summary>
		/// Move file to local(host).
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private MoveFileReplyMessage DoMoveFile(MoveFileMessage request)
		{
			// no need to lock. Only called locally.
			string name;
			bool success = MoveFile( request.FileID, request.Name, out name);
			MoveFileReplyMessage reply = new MoveFileReplyMessage(request.Name, success, name, null, null);
			return reply;
		}

		/// <summary>
		/// Remove file from the server.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private DeleteFileReplyMessage DoRemoveFile(DeleteFileMessage request)
		{
			// no need to lock. Only called locally.
			string fileID = request.FileID;
			bool success = RemoveFile( fileID );
			DeleteFileReplyMessage reply = new DeleteFileReplyMessage(fileID, success,
				null, null );
			return reply;
		}
		#endregion
	}
	#endregion
}
