using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KSoCnplaBD.Tests
{
    // Starts the stand-in server with mono on a free port on localhost, and keeps what it prints.
    public class StandIn : IDisposable
    {
        /// <summary>
        /// Chosen once, so a restart through Start listens on the port the connected clients
        /// already use.
        /// </summary>
        public readonly string Port = FreePort();
        readonly List<string> Lines = new List<string>();
        Process process;
        // tests/bin/<configuration>/net10.0/ -> stubs/KSoCnplaWCF/bin/<configuration>/net48/
        static readonly DirectoryInfo Output = new DirectoryInfo(AppContext.BaseDirectory);
        /// <summary>
        /// Four parents up from the test output is the folder that holds tests and stubs; the
        /// configuration folder's name selects the matching stub build.
        /// </summary>
        static readonly string Exe = Path.Combine(Output.Parent.Parent.Parent.Parent.FullName, "stubs", "KSoCnplaWCF", "bin", Output.Parent.Name, "net48", "KSoCnplaWCF.exe");

        public StandIn() { Start(); }

        public static string FreePort()
        {
            // Port 0 lets the system pick a free port, which is read and then released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Start()
        {
            ManualResetEventSlim listening = new ManualResetEventSlim();
            process = new Process { StartInfo = new ProcessStartInfo("mono", Exe + " " + Port) { RedirectStandardOutput = true } };
            // Lines from every start are kept, including the null that ends each stream; Start
            // returns only once a listening line appears, or throws after 30 seconds.
            process.OutputDataReceived += (sender, e) =>
            {
                lock (Lines) Lines.Add(e.Data);
                if (e.Data != null && e.Data.Contains("listening")) listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("the stand-in server did not start");
        }

        public bool Printed(string line)
        {
            lock (Lines) return Lines.Contains(line);
        }

        public void Stop()
        {
            process.Kill();
            // Waiting for exit makes sure the old process is gone before Start launches another on
            // the same port.
            process.WaitForExit();
        }

        public void Dispose() { Stop(); }
    }
}
