/*
 * Runs the real host end to end and checks the ticker's animation in a browser. It starts
 * stubs/host/run under bash on port 8089 and polls the address until the page answers. It then
 * runs headless Chromium and reads the DOM it dumps. The host is sent SIGTERM in the finally
 * block, whether the test passes or fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace Lorlevo.SPS2007.WebParts.Tests
{
    /// <summary>The ticker as a user opens it: started by stubs/host/run, shown by headless Chromium.</summary>
    public class ScrollerTests
    {
        const string Address = "http://127.0.0.1:8089/";

        /// <summary>
        /// UseShellExecute must be false for both the stdout redirect and the PORT variable to take
        /// effect.
        /// </summary>
        static Process Start(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["PORT"] = "8089";
            return Process.Start(start);
        }

        [Fact]
        public void StartedHost_ScrollsTheNextNoteUpIntoTheBoxAfterTheDelay()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the output folder to the first ancestor holding stubs/host/run. The
            // trailing '/' is trimmed because GetDirectoryName of "a/b/" gives "a/b" itself.
            while (!File.Exists(Path.Combine(root, "stubs/host/run")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Process run = Start("bash", Path.Combine(root, "stubs/host/run"));
            try
            {
                // Tries about once a second. From the 121st failure on, the when filter no longer
                // catches the WebException, so it fails the test.
                for (int tries = 0; ; tries++)
                    try
                    {
                        new WebClient().DownloadString(Address);
                        break;
                    }
                    catch (WebException) when (tries < 120)
                    {
                        Thread.Sleep(1000);
                    }
                // The 5000 ms virtual time budget lets page timers run past the 3000 ms delay
                // given to pausescroller before the DOM is dumped. A fresh profile folder keeps
                // each run separate.
                Process chromium = Start("chromium", "--headless --no-sandbox --disable-gpu --no-first-run " +
                    "--disable-background-networking --disable-component-update --disable-sync " +
                    "--user-data-dir=" + Path.Combine(Path.GetTempPath(), "solrario-chromium-" + Guid.NewGuid().ToString("N")) +
                    " --virtual-time-budget=5000 --dump-dom " + Address);
                // Output is read to its end before WaitForExit, so a full pipe cannot leave
                // Chromium blocked while this test waits.
                string dom = chromium.StandardOutput.ReadToEnd();
                chromium.WaitForExit();

                // After the 3 s delay the first note has scrolled out and waits below the box,
                // and the purchase note stands at its top.
                Assert.Contains("<div id=\"ticker_div\" class=\"websioscroller\" style=\"height:150px;\">" +
                                "<div style=\"top: 100%;\">Trial version expired.</div>" +
                                "<div style=\"top: 0px;\">To purchase SolraRio", dom);
            }
            finally
            {
                // Signals only the bash process, then waits for it to exit.
                Process.Start("kill", "-TERM " + run.Id).WaitForExit();
                run.WaitForExit();
            }
        }
    }
}
