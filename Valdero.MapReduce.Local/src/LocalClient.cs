/*
 * Implements the storage client over a plain directory: each file ID is a file name under one root
 * folder, so upload, download, delete and move become file copies, deletes and renames inside that
 * folder. The server arguments are accepted but never used, and every path is formed by joining
 * the root with the given name.
 */
using System;
using System.IO;
using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.Local
{
    public class LocalClient : IStorageClient
    {
        protected String root;

        public string Root
        {
            get { return root; }
        }

        public LocalClient(String root)
        {
            if (root == null)
            {  
                throw new ArgumentNullException("root", "Root directory cannot be null.");
            }
            if (root == String.Empty)
            {
                this.root = Environment.CurrentDirectory;
            }
            else
            {
                this.root = root;
            }
            // Resolving to a full path fixes the root even if the process later changes its
            // current directory, as the manager does for each task; an empty root therefore means
            // the directory current at construction time.
            this.root = Path.GetFullPath(this.root);
            if (!Directory.Exists(this.root))
            {
                Directory.CreateDirectory(this.root);
            }
        }

        public String UploadFile(String localFile, String fileID, String server)
        {
            String filepath = GetFilePath(fileID);
            // File.Copy is called without overwrite, so it throws if a file with this ID already
            // exists in the root.
            File.Copy(localFile, filepath);
            return fileID;
        }

        public long DownloadFile(String fileID, String localFile, String server)
        {
            String filepath = GetFilePath(fileID);
            File.Copy(filepath, localFile);
            // The length is read from the local copy, which lets callers treat 0 as an empty
            // download.
            FileInfo info = new FileInfo(localFile);
            long length = info.Length;
            return length;
        }

        public bool DeleteFile(String fileID, String server)
        {
            String filepath = GetFilePath(fileID);
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
                return true;
            }
            return false;
        }

        public String MoveFile(String localFile, String fileID)
        {
            // Both names are taken relative to the root, and null is returned when the source file
            // is absent.
            String oldLocal = GetFilePath(localFile);
            String filepath = GetFilePath(fileID);
            if (File.Exists(oldLocal))
            {
                File.Move(oldLocal, filepath);
                return fileID;
            }
            return null;
        }

        public String GetLocalName(String fileID)
        {
            String localfile = GetFilePath(fileID);
            return localfile;
        }

        public bool DeleteLocalFile(String fileID)
        {
            return DeleteFile(fileID, null);
        }

        public String[] QueryLocation(String fileID)
        {
            String filepath = Path.Combine(root, fileID);
            if (File.Exists(filepath))
            {
                return new String[] { "localhost" };
            }
            return null;
        }

        private String GetFilePath(String fileID)
        {
            String filepath = Path.Combine(root, fileID);
            return filepath;
        }
    }
}
