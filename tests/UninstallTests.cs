/*
 * Runs the built uiall.exe under mono against a registry folder and checks what it starts, what it
 * logs and whether a sleeping process named AmbLED is stopped. Each test starts that process,
 * calls RunUiall with a registry folder and arguments, then asserts on the exit code, the trimmed
 * output lines and the log read back from that run's own temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace uiall.Tests
{
    // One class: each run of uiall stops every AmbLED, so the tests must not run side by side.
    public class UninstallTests
    {
        static readonly string binDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Four directories above the test output folder, where the stubs folder is found.
        /// </summary>
        static readonly string repoRoot = Path.GetFullPath(Path.Combine(binDir, "..", "..", "..", ".."));

        static string NewTempDir()
        {
            // A random name gives each run its own folder, so no log from an earlier run is read.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs "mono uiall.exe args" from the repo root, as the README does, with its log in a
        // fresh temp folder. Returns the exit code, the output and the log.
        static int RunUiall(string registry, string args, out string[] output, out string log)
        {
            string tmp = NewTempDir();
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(binDir, "uiall.exe") + "\" " + args)
            {
                WorkingDirectory = repoRoot,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // IOMAP lets the Windows-style paths in the stubs resolve, the registry path points
            // uiall at the stub registry, and TMPDIR moves Path.GetTempPath, and so uiall.log,
            // into tmp.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            psi.EnvironmentVariables["TMPDIR"] = tmp;
            using (var p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child; Trim drops any trailing carriage return.
                output = p.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).ToArray();
                Assert.True(p.WaitForExit(60000));
                string logPath = Path.Combine(tmp, "uiall.log");
                // An empty string stands for a missing log, so Contains checks still run.
                log = File.Exists(logPath) ? File.ReadAllText(logPath) : "";
                return p.ExitCode;
            }
        }

        static Process StartAmbled()
        {
            string dir = NewTempDir();
            string exe = Path.Combine(dir, "AmbLED");
            // A copy of sleep named AmbLED lives for 120 seconds unless uiall kills it.
            File.Copy("/bin/sleep", exe);
            return Process.Start(new ProcessStartInfo(exe, "120") { UseShellExecute = false });
        }

        [Fact]
        public void UninstallAll_RunsEachUninstallerAndStopsHelpers()
        {
            using (var ambled = StartAmbled())
            {
                int code = RunUiall(Path.Combine(repoRoot, "stubs", "registry"), "/s", out string[] output, out string log);

                Assert.Equal(0, code);
                Assert.True(ambled.WaitForExit(5000), "AmbLED still runs");
                Assert.Contains(output, l => l.EndsWith("/stubs/uninstaller.sh /s /f1.\\stubs\\apps\\AppB\\setup_ui.iss -removeonly"));
                // Without a response file, the arguments that ModifyCmd split off or chose go along;
                // the repeated App A does not run.
                Assert.Single(output, l => l.EndsWith("/stubs/uninstaller.sh -runfromtemp -l0x0409 -removeonly"));
                Assert.Single(output, l => l.EndsWith("/stubs/uninstaller.sh -l0x0409 -removeonly"));
                // The SmartTimeLock stop, the daemon call and its uninstaller must come as three
                // lines in a row.
                int stl = Array.FindIndex(output, l => l.EndsWith("/SmartTimeLock/stlServiceCtrl.exe stop"));
                Assert.True(stl >= 0, string.Join("\n", output));
                Assert.EndsWith("/SmartTimeLock/TimeMgmtDaemon.exe /GBSMART6 --Uinstall", output[stl + 1]);
                Assert.EndsWith("/stubs/uninstaller.sh /Mabc /X", output[stl + 2]);

                Assert.Contains("Uninstall App C fail.", log);
                // App A is listed twice but logged once.
                Assert.Single(log.Split('\n'), l => l.Contains("Uninstall App A now"));
                Assert.DoesNotContain("App E", log);
            }
        }

        [Fact]
        public void NothingToRemove_ExitsBeforeStoppingHelpers()
        {
            // An empty folder acts as a registry with nothing to uninstall.
            string empty = NewTempDir();
            using (var ambled = StartAmbled())
            {
                int code = RunUiall(empty, "", out string[] output, out string log);

                Assert.Equal(0, code);
                Assert.Contains("[ex33]", log);
                Assert.DoesNotContain("Uninstall", log);
                // AmbLED must still run, so the test kills it itself.
                Assert.False(ambled.HasExited, "AmbLED was stopped");
                ambled.Kill();
            }
        }
    }
}
