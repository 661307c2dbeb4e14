/*
 * Contract for uploading, downloading, moving and deleting files addressed by string IDs, mapping
 * IDs to local names and querying where a file is stored.
 */
namespace Valdero.MapReduce.Protocol
{
    public interface IStorageClient
    {
        string UploadFile(string localFile, string fileID, string server);
        long DownloadFile(string fileID, string localFile, string server);
        bool DeleteFile(string fileID, string server);
        string MoveFile(string localFile, string fileID);
        string GetLocalName(string fileID);
        bool DeleteLocalFile(string fileID);
        string[] QueryLocation(string fileID);
    }
}
