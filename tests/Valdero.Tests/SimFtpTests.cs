/*
 * Drives the SimFTP server's command handling by passing message objects straight to
 * ProcessCommand and checking the typed replies. Each test instance gets its own server, whose
 * home lies under a fresh temp root, with true as the last constructor argument; Dispose removes
 * the whole root. Upload mimics the client's three steps: request, write the file where the reply
 * says, then confirm. The other tests build on it to check downloads, confirms that point outside
 * the home, deletes held back by an unconfirmed download, moving files in, and a second server
 * built with false that registers files already present.
 */
using System;
using System.IO;
using Valdero.MapReduce.SimFTP;
using Xunit;

namespace Valdero.Tests
{
    public class SimFtpTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own root and home.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
        private readonly string home;
        private readonly Server server;

        public SimFtpTests()
        {
            home = Path.Combine(root, "home");
            server = new Server("127.0.0.1", home, "user", "pw", true);
            server.OwnerService = "MapReduceExecutor";
        }

        public void Dispose()
        {
            // The recursive delete of root also removes files placed beside the home, such as the
            // MoveFile source.
            Directory.Delete(root, true);
        }

        private SimFTPMessage Send(SimFTPMessage msg)
        {
            return server.ProcessCommand(msg);
        }

        /// <summary>
        /// Registers a file the way a client does: upload request, copy into the home, confirm.
        /// </summary>
        private void Upload(string fileID)
        {
            UploadReplyMessage reply = (UploadReplyMessage)Send(new UploadCmdMessage(fileID, "c", "s"));
            Assert.True(reply.IsPermitted);
            // The file's text is its own id, so later asserts can read it back to prove they
            // reached the same file. "kept" is 4 bytes, the size the last test expects.
            File.WriteAllText(Path.Combine(reply.Path, reply.Name), fileID);
            UploadConfirmMessage confirm = new UploadConfirmMessage(fileID, "c", "s");
            confirm.Name = reply.Name;
            Assert.True(((UploadConfirmReplyMessage)Send(confirm)).Succeed);
        }

        [Fact]
        public void Upload_ThenDownload_GivesTheFileLocation()
        {
            Upload("f1");

            // A second upload request for an id that is already registered is refused.
            Assert.False(((UploadReplyMessage)Send(new UploadCmdMessage("f1", "c", "s"))).IsPermitted);
            DownloadReplyMessage down = (DownloadReplyMessage)Send(new DownloadCmdMessage("f1", "c", "s"));
            Assert.True(down.IsPermitted);
            Assert.Equal("c", down.TargetService);
            Assert.Equal("user", down.User);
            Assert.Equal("f1", File.ReadAllText(Path.Combine(down.Path, down.Name)));
            Assert.Equal(Path.Combine(home, "f1"),
                ((LocalNameReplyMessage)Send(new LocalNameMessage("f1", "c", "s"))).Name);
        }

        [Fact]
        public void UploadConfirm_RefusedOutsideHomeAndUnansweredWithoutRequest()
        {
            Send(new UploadCmdMessage("f2", "c", "s"));
            UploadConfirmMessage confirm = new UploadConfirmMessage("f2", "c", "s");
            // A name containing ".." points outside the home, so the confirm fails and the file
            // never becomes downloadable.
            confirm.Name = "../escape";
            Assert.False(((UploadConfirmReplyMessage)Send(confirm)).Succeed);
            Assert.False(((DownloadReplyMessage)Send(new DownloadCmdMessage("f2", "c", "s"))).IsPermitted);

            // The pending upload was used up by the refused confirm.
            confirm.Name = "f2";
            // The pending upload is gone, so ProcessCommand returns null instead of a reply.
            Assert.Null(Send(confirm));
        }

        [Fact]
        public void Delete_WaitsForRunningDownloadToBeConfirmed()
        {
            Upload("idle");
            Upload("busy");
            // The download is requested but not confirmed, so "busy" counts as being downloaded
            // while "idle" does not.
            Send(new DownloadCmdMessage("busy", "c", "s"));

            Assert.True(((DeleteFileReplyMessage)Send(new DeleteFileMessage("idle", "c", "s"))).Success);
            Assert.False(File.Exists(Path.Combine(home, "idle")));

            // The delete of the busy file reports failure and leaves the file. The download
            // confirm below is what removes it, so the delete was deferred rather than dropped.
            Assert.False(((DeleteFileReplyMessage)Send(new DeleteFileMessage("busy", "c", "s"))).Success);
            Assert.True(File.Exists(Path.Combine(home, "busy")));
            Assert.True(((DownloadReplyMessage)Send(new DownloadConfirmMessage("busy", "c", "s"))).IsPermitted);
            Assert.False(File.Exists(Path.Combine(home, "busy")));
            Assert.False(((DownloadReplyMessage)Send(new DownloadCmdMessage("busy", "c", "s"))).IsPermitted);
        }

        [Fact]
        public void MoveFile_TakesATaskOutputIntoTheHome()
        {
            string output = Path.Combine(root, "exec-0");
            File.WriteAllText(output, "partition 0");

            // The source lies in root, outside the home. After the move it is registered as
            // "chunk" and the source is gone, so a second move from the same path fails.
            MoveFileReplyMessage reply = (MoveFileReplyMessage)Send(new MoveFileMessage("chunk", output, "c", "s"));
            Assert.True(reply.Success);
            Assert.False(File.Exists(output));
            Assert.Equal("partition 0", File.ReadAllText(server.LocalName("chunk")));
            Assert.False(((MoveFileReplyMessage)Send(new MoveFileMessage("other", output, "c", "s"))).Success);
        }

        [Fact]
        public void Server_KeepsAndRegistersExistingFilesWhenNotClearing()
        {
            Upload("kept");

            // A second server over the same home, built with false, finds "kept" and records 4,
            // the byte count of its text. It also serves downloads of that file without any
            // upload.
            Server again = new Server("127.0.0.1", home, "user", "pw", false);
            Assert.True(again.HasExistingFiles);
            Assert.Equal(4L, again.ExistingFiles["kept"]);
            Assert.True(((DownloadReplyMessage)again.ProcessCommand(new DownloadCmdMessage("kept", "c", "s"))).IsPermitted);
        }
    }
}
