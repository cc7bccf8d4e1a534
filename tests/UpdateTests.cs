/*
 * Runs the built updater end to end. It copies the build output to a temporary folder, sets the
 * installed version to 1.0.0, points the config at a local HTTP server and starts App.exe under
 * mono. The server offers a 1.0.1 manifest with two files, one of them meant for a subfolder. The
 * test passes only with RunThis output, both files in place and SetUp.ini raised to 1.0.1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.Utilities;
using Xunit;

namespace App.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void DownloadsNewerFilesThenStartsMainProgram()
        {
            // Port 0 makes the OS pick a free port, which is then released so HttpListener can
            // bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Dictionary<string, string> pages = new Dictionary<string, string>
            {
                { "/update.xml", "<?xml version=\"1.0\"?><update><Version>1.0.1</Version><UPDATEINFO>"
                    + "<file storeName=\"" + server + "a.txt\" soucrName=\"a.txt\" />"
                    + "<file storeName=\"" + server + "b.txt\" soucrName=\"lib\\b.txt\" /></UPDATEINFO></update>" },
                { "/a.txt", "first file" },
                { "/b.txt", "second file" },
            };
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(server);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener in finally makes GetContext throw, which ends the
                    // thread.
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    byte[] body = Encoding.UTF8.GetBytes(pages[context.Request.Url.AbsolutePath]);
                    // b.txt is sent chunked without a Content-Length, so the download cannot rely
                    // on a known length.
                    if (context.Request.Url.AbsolutePath == "/b.txt") context.Response.SendChunked = true;
                    else context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();

            // The app's build folder is found by swapping tests/bin for src/bin in this test's own
            // output path.
            string built = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("src", "bin"));
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                foreach (string file in Directory.GetFiles(built))
                {
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                }
                File.WriteAllText(Path.Combine(folder, "SetUp.ini"), "[INFO]\r\nVersion=1.0.0\r\n");
                string config = Path.Combine(folder, "App.exe.config");
                // Swaps the default server address in the copied config for this test's listener.
                File.WriteAllText(config, File.ReadAllText(config).Replace("http://localhost:8000/", server));

                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "App.exe") + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.WorkingDirectory = folder;
                using (Process app = Process.Start(start))
                {
                    // After 60 seconds the process is killed and the test fails instead of
                    // hanging.
                    if (!app.WaitForExit(60000))
                    {
                        app.Kill();
                        Assert.Fail("App.exe did not exit");
                    }
                    // RunThis prints this line, so its presence shows the updater started the main
                    // program before exiting.
                    Assert.Contains("RunThis.exe started", app.StandardOutput.ReadToEnd());
                }
                Assert.Equal("first file", File.ReadAllText(Path.Combine(folder, "a.txt")));
                // Only files were copied, not subfolders, so the updater must have created lib
                // itself.
                Assert.Equal("second file", File.ReadAllText(Path.Combine(folder, "lib", "b.txt")));
                Assert.Equal("1.0.1", new IniFile(Path.Combine(folder, "SetUp.ini")).ReadString("INFO", "Version"));
            }
            finally
            {
                listener.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
