using System;
using System.Diagnostics;
using System.IO;

using Xunit;

// Program's static constructor calls DebugLog.Init and DebugLog is static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnifiedIoLauncher.Tests
{
    public class LauncherTests
    {
        private const string TimedOut = "UnifiedIoLauncher timed out. Shutting down.";

        [Fact]
        public void StartOpensTheServiceHostForTheGuidAndShutsDownOnEnter()
        {
            var guid = Guid.NewGuid().ToString();
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(Environment.NewLine));
            typeof(UnifiedIoImpl).Assembly.EntryPoint.Invoke(null, new object[] { new[] { guid } });
            Assert.Contains(string.Format("Service is started with guid '{0}'.", guid), output.ToString());
            Assert.Contains("Shutting down...", output.ToString());
        }

        [Fact]
        public void IdleLauncherTimesOutExitsWithOneAndWritesNoLogWithDebugOff()
        {
            var folder = RunIdleLauncher(false, out var output, out var exitCode);
            Assert.Contains(TimedOut, output);
            Assert.Equal(1, exitCode);
            Assert.Empty(Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DebugRegistryKeySendsTheLauncherMessagesToTheLog()
        {
            var folder = RunIdleLauncher(true, out _, out _);
            var log = File.ReadAllText(Directory.GetFiles(folder, "unifiedio.log", SearchOption.AllDirectories)[0]);
            Assert.Contains("Service is started with guid", log);
            Assert.Contains(TimedOut, log);
            Directory.Delete(folder, true);
        }

        // Runs the launcher under mono in a folder of its own with a short idle timeout and its own registry.
        private static string RunIdleLauncher(bool debugKey, out string output, out int exitCode)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var registry = Path.Combine(folder, "registry");
            Directory.CreateDirectory(Path.Combine(registry, debugKey ? "LocalMachine/software/mellador/hpsatest" : ""));
            foreach (var file in new[] { "UnifiedIoLauncher.exe", "HPUnifiedIODotNET.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }
            File.WriteAllText(
                Path.Combine(folder, "UnifiedIoLauncher.exe.config"),
                "<configuration><appSettings><add key=\"IdleTimeoutMinutes\" value=\"0.02\" /></appSettings></configuration>");

            var start = new ProcessStartInfo("mono", "UnifiedIoLauncher.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var launcher = Process.Start(start))
            {
                output = launcher.StandardOutput.ReadToEnd();
                Assert.True(launcher.WaitForExit(60000));
                exitCode = launcher.ExitCode;
            }
            return folder;
        }
    }
}
