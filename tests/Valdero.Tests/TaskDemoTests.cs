using System;
using System.Collections.Generic;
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
    /// Starts a master and a worker container (stubs/ValderoHost with its services files) on free
    /// ports, each in its own temp directory.
    /// </summary>
    public abstract class ContainerTest : TempDirTest
    {
        protected static readonly string Root = FindRoot();
        protected readonly Output MasterOut = new Output(), WorkerOut = new Output();
        private readonly List<Process> nodes = new List<Process>();

        /// <summary>The worker's node Id (a provisioned node joins under the Id its pool gave).</summary>
        protected string WorkerId = "worker";

        static ContainerTest()
        {
            // The clients' remoting calls hold pool threads, on which the nodes' output is read too.
            ThreadPool.SetMinThreads(32, 32);
        }

        /// <summary>
        /// Waits up to 10 s for the text in a node's output (read on other threads); gives whether it came.
        /// </summary>
        protected static bool Logged(Output output, string text)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                if (output.ToString().Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A process's output, appended on the threads that read it and read on the test's.
        /// </summary>
        protected sealed class Output
        {
            private readonly StringBuilder text = new StringBuilder();

            public void AppendLine(string line)
            {
                lock (text)
                {
                    text.AppendLine(line);
                }
            }

            public override string ToString()
            {
                lock (text)
                {
                    return text.ToString();
                }
            }
        }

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

        protected static Process Start(string exe, string args, string dir, Output output)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process process = Process.Start(info);
            DataReceivedEventHandler collect = (s, e) => output.AppendLine(e.Data);
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Writes a node's configuration (with the extra elements) and its services file, the one
        /// in stubs/ValderoHost changed by the edit if one is given.
        /// </summary>
        private string Node(string name, int port, bool master, string extra, Func<string, string> edit)
        {
            string dir = Directory.CreateDirectory(T(name)).FullName;
            string services = File.ReadAllText(Path.Combine(Root, "stubs", "ValderoHost", name + ".services.xml"));
            File.WriteAllText(Path.Combine(dir, name + ".services.xml"), edit == null ? services : edit(services));
            File.WriteAllText(Path.Combine(dir, name + ".xml"), "<?xml version=\"1.0\"?><Configuration><Id>" + (master ? name : WorkerId)
                + "</Id><HeartbeatInterval>1000</HeartbeatInterval><Port>" + port + "</Port><NodeType>"
                + (master ? "Master" : "Worker") + "</NodeType><PublicIP>127.0.0.1</PublicIP>"
                + extra + "</Configuration>");
            return dir;
        }

        /// <summary>
        /// Starts the master, then the worker registered with it; gives the master's URI. The
        /// edits change the nodes' services files; the extra elements go into both configurations.
        /// </summary>
        protected string StartContainers(Func<string, string> masterEdit = null, Func<string, string> workerEdit = null, string extra = "")
        {
            string host = Path.Combine(Root, "stubs", "ValderoHost", "bin", "Debug", "ValderoHost.exe");
            int masterPort = FreePort(), workerPort = FreePort();
            string masterUri = "tcp://127.0.0.1:" + masterPort + "/Valdero";
            string masterDir = Node("master", masterPort, true, extra, masterEdit);
            string workerDir = Node("worker", workerPort, false, extra + "<IndexServerUri>" + masterUri + "</IndexServerUri><Queue>1</Queue>", workerEdit);
            nodes.Add(Start(host, "master.xml", masterDir, MasterOut));
            Thread.Sleep(2000);
            nodes.Add(Start(host, "worker.xml", workerDir, WorkerOut));
            return masterUri;
        }

        /// <summary>
        /// Starts the containers and gives the configuration of a client of their master.
        /// </summary>
        protected Valdero.Entity.Configuration StartContainersForClient(Func<string, string> masterEdit = null, Func<string, string> workerEdit = null, string extra = "")
        {
            Valdero.Entity.Configuration configuration = new Valdero.Entity.Configuration();
            configuration.SchedulerUri = new Uri(StartContainers(masterEdit, workerEdit, extra));
            configuration.UserCredential = new Valdero.Security.UserCredentials("demo", "demo");
            configuration.UseFileTransfer = false;
            configuration.SingleSubmission = false;
            configuration.PollingTime = 200;
            configuration.Workspace = Dir;
            return configuration;
        }

        /// <summary>
        /// Kills the containers still running.
        /// </summary>
        protected void StopContainers()
        {
            foreach (Process node in nodes)
            {
                if (!node.HasExited)
                {
                    node.Kill();
                }
            }
        }
    }

    /// <summary>
    /// The task demo (001) run as its user runs it, against a master and a worker container.
    /// </summary>
    public class TaskDemoTests : ContainerTest
    {
        [Fact]
        public void DemoRunsItsTaskOnTheWorkerAndEnds()
        {
            string demo = Path.Combine(Root, "ValderoTaskDemo", "bin", "Debug", "ValderoTaskDemo.exe");
            Output demoOut = new Output();
            try
            {
                string masterUri = StartContainers();
                string conf = File.ReadAllText(Path.Combine(Root, "ValderoTaskDemo", "conf.xml"))
                    .Replace("tcp://127.0.0.1:9090/Valdero", masterUri).Replace("value=\".\"", "value=\"" + T("") + "\"");
                File.WriteAllText(T("conf.xml"), conf);
                Process client = Start(demo, "\"" + T("conf.xml") + "\"", T(""), demoOut);
                bool ended = client.WaitForExit(120000);
                client.WaitForExit();
                string output = demoOut.ToString();
                Assert.True(ended && client.ExitCode == 0, output + MasterOut + WorkerOut);
                Assert.Contains("WorkUnit Finished", output);
                Assert.Contains("hostname : " + Dns.GetHostName(), output);
                Assert.Contains("Application Finished", output);
                Assert.True(Logged(WorkerOut, "ExecutionService: completed execution"), WorkerOut.ToString());
            }
            finally
            {
                StopContainers();
            }
        }
    }
}
