/*
 * Starts the web application from its own copy of the web folder on a loopback port and stops it
 * again, for use as a shared fixture. The constructor copies the files, optionally rewrites
 * web.config, runs scripts/start.sh with the ports in environment variables, and blocks until the
 * script prints its ready line. Dispose kills the script's whole process group and deletes the
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>
    /// Starts a fresh copy of the assembled web root (scripts/build.sh) with scripts/start.sh on a free loopback port.
    /// </summary>
    public sealed class WebHost : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries to the first folder holding scripts/start.sh; null when
        /// none is found.
        /// </summary>
        public static readonly string Root = FindRoot();
        private readonly Process _process;
        public string WebRoot { get; }
        public string BaseUrl { get; }

        public WebHost() : this(null)
        {
        }

        /// <summary>A web root whose web.config is changed by editWebConfig.</summary>
        internal WebHost(Func<string, string> editWebConfig)
        {
            // A GUID folder under the temp path gives each host its own copy.
            WebRoot = Path.Combine(Path.GetTempPath(), "adhoc-web-" + Guid.NewGuid().ToString("N"));
            // Files ending in .db are not copied, so no database file comes over from the web
            // folder.
            Copy(Path.Combine(Root, "web"), WebRoot);
            if (editWebConfig != null)
            {
                string config = Path.Combine(WebRoot, "web.config");
                File.WriteAllText(config, editWebConfig(File.ReadAllText(config)));
            }
            // One free port for HTTP and a second for FastCGI, both handed to the script through
            // ADHOC_ variables.
            int port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port;
            // setsid starts the script in a new session, making its process id the group id that
            // Dispose signals.
            var info = new ProcessStartInfo("setsid", "bash " + Path.Combine(Root, "scripts", "start.sh"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["ADHOC_WEBROOT"] = WebRoot;
            info.EnvironmentVariables["ADHOC_PORT"] = port.ToString();
            info.EnvironmentVariables["ADHOC_FCGI_PORT"] = FreePort().ToString();
            _process = Process.Start(info);
            var serving = new ManualResetEventSlim();
            // The handler is attached before BeginOutputReadLine so the ready line cannot be
            // missed.
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("Ad Hoc Reporting on"))
                {
                    serving.Set();
                }
            };
            _process.BeginOutputReadLine();
            // Standard error is read as well, keeping its pipe drained.
            _process.BeginErrorReadLine();
            // Three minutes without a line starting with Ad Hoc Reporting on throws
            // TimeoutException.
            if (!serving.Wait(TimeSpan.FromMinutes(3)))
            {
                throw new TimeoutException("web root did not start on port " + port);
            }
        }

        public Session NewSession()
        {
            return new Session(BaseUrl);
        }

        public void Dispose()
        {
            // Any exception during shutdown or deletion is swallowed, so disposal never throws.
            try
            {
                // The negative id after -- sends SIGTERM to the whole process group, then waits up
                // to ten seconds for the script to exit.
                Process.Start("kill", "-TERM -- -" + _process.Id).WaitForExit();
                _process.WaitForExit(10000);
                Directory.Delete(WebRoot, true);
            }
            catch (Exception)
            {
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system assign a free port, which is read and then released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Copy(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                // Target paths come from replacing the source prefix in each path, and directories
                // are created before any file is copied.
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                if (!file.EndsWith(".db"))
                {
                    File.Copy(file, file.Replace(from, to));
                }
            }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "scripts", "start.sh")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
