/*
 * Each Run serves one HTTP request from a loopback listener on a free port and points
 * CHECKFORUPDATES_URL at it. It then calls the CheckForUpdates entry point inside this process
 * with the given arguments and returns what it printed, trimmed. The two facts check that text for
 * the default, a named, an empty and a missing file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SolreVia.Tests
{
    /// <summary>
    /// Runs CheckForUpdates' entry point against an HTTP listener on 127.0.0.1, with
    /// CHECKFORUPDATES_URL pointing at it.
    /// </summary>
    public class CheckForUpdatesTests
    {
        private static string Run(params string[] args)
        {
            // Port 0 lets the system pick a free port; the probe is stopped at once so
            // HttpListener can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task server = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                // Known paths answer 200 with a fixed body ("" for empty.txt), and any other path
                // gets null, which becomes a 404 with no body.
                string body = path == "/download/welvevia-version.txt" ? "1.2.3"
                    : path == "/download/other.txt" ? "other file"
                    : path == "/download/empty.txt" ? "" : null;
                context.Response.StatusCode = body == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Environment.SetEnvironmentVariable("CHECKFORUPDATES_URL", "http://127.0.0.1:" + port + "/download/");
                Console.SetOut(output);
                // The entry point runs in the test process, so everything it writes to Console
                // goes into the swapped StringWriter.
                Assembly.Load("CheckForUpdates").EntryPoint.Invoke(null, new object[] { args });
                server.Wait(5000);
            }
            finally
            {
                // Restored in finally so a throwing entry point doesn't leave Console.Out
                // redirected for later tests.
                Console.SetOut(console);
                listener.Close();
            }
            return output.ToString().Trim();
        }

        [Fact]
        public void PrintsTheDefaultFileOrTheNamedOne()
        {
            // With no argument the default file is fetched, whose body is 1.2.3.
            Assert.Equal("1.2.3", Run());
            Assert.Equal("other file", Run("other.txt"));
        }

        [Fact]
        public void ReportsAnEmptyOrMissingFileAsAnError()
        {
            Assert.Equal("Error: No content found.", Run("empty.txt"));
            // Only the prefix is checked for the 404 case.
            Assert.StartsWith("Error: ", Run("missing.txt"));
        }
    }
}
