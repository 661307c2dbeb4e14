using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The task demo (001) run as its user runs it, against a master and a worker container.
    /// </summary>
    public class TaskDemoTests : TempDirTest
    {
        private static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Valdero.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process Start(string exe, string args, string dir, StringBuilder output)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process process = Process.Start(info);
            DataReceivedEventHandler collect = (s, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private string Node(string name, int port, string extra)
        {
            string dir = Directory.CreateDirectory(T(name)).FullName;
            string services = Path.Combine(Root, "stubs", "ValderoHost", name + ".services.xml");
            File.Copy(services, Path.Combine(dir, name + ".services.xml"));
            File.WriteAllText(Path.Combine(dir, name + ".xml"), "<?xml version=\"1.0\"?><Configuration><Id>" + name
                + "</Id><HeartbeatInterval>1000</HeartbeatInterval><Port>" + port + "</Port><NodeType>"
                + (extra == null ? "Master" : "Worker") + "</NodeType><PublicIP>127.0.0.1</PublicIP>"
                + (extra ?? "") + "</Configuration>");
            return dir;
        }

        [Fact]
        public void DemoRunsItsTaskOnTheWorkerAndEnds()
        {
            string host = Path.Combine(Root, "stubs", "ValderoHost", "bin", "Debug", "ValderoHost.exe");
            string demo = Path.Combine(Root, "001_ValderoTaskDemo", "bin", "Debug", "ValderoTaskDemo.exe");
            int masterPort = FreePort(), workerPort = FreePort();
            string masterUri = "tcp://127.0.0.1:" + masterPort + "/Valdero";
            string masterDir = Node("master", masterPort, null);
            string workerDir = Node("worker", workerPort, "<IndexServerUri>" + masterUri + "</IndexServerUri><Queue>1</Queue>");
            string conf = File.ReadAllText(Path.Combine(Root, "001_ValderoTaskDemo", "conf.xml"))
                .Replace("tcp://127.0.0.1:9090/Valdero", masterUri).Replace("value=\".\"", "value=\"" + T("") + "\"");
            File.WriteAllText(T("conf.xml"), conf);

            StringBuilder masterOut = new StringBuilder(), workerOut = new StringBuilder(), demoOut = new StringBuilder();
            Process master = Start(host, "master.xml", masterDir, masterOut);
            Process worker = null;
            try
            {
                Thread.Sleep(2000);
                worker = Start(host, "worker.xml", workerDir, workerOut);
                Process client = Start(demo, "\"" + T("conf.xml") + "\"", T(""), demoOut);
                bool ended = client.WaitForExit(120000);
                client.WaitForExit();
                string output = demoOut.ToString();
                Assert.True(ended && client.ExitCode == 0, output + masterOut + workerOut);
                Assert.Contains("WorkUnit Finished", output);
                Assert.Contains("hostname : " + Dns.GetHostName(), output);
                Assert.Contains("Application Finished", output);
                Assert.Contains("ExecutionService: completed execution", workerOut.ToString());
            }
            finally
            {
                foreach (Process node in new[] { master, worker })
                {
                    if (node != null && !node.HasExited)
                    {
                        node.Kill();
                    }
                }
            }
        }
    }
}
