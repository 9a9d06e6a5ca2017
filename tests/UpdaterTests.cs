using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace ArkTests
{
    public class UpdaterTests
    {
        [Theory]
        [InlineData("1.0.0.1", true)]
        [InlineData("1.0.0.0", false)]
        public void ArkUpdater_ReplacesTheFilesOnlyForAHigherVersion(string version, bool updates)
        {
            string folder = Helpers.NewFolder();
            foreach (string exe in new[] { "ArkUpdater.exe", "AccessFileServer.exe" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), Path.Combine(folder, exe));
            using (var server = new UpdateServer(version))
            {
                using (ZipArchive zip = ZipFile.Open(Path.Combine(server.Root, "download", "fm", "winupd", "Release.zip"), ZipArchiveMode.Create))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry("readme.txt").Open()))
                        writer.Write("new release");
                    // The explicit entry "docs/" makes the archive contain a bare directory entry
                    // as well as a file inside that directory.
                    zip.CreateEntry("docs/");
                    using (var writer = new StreamWriter(zip.CreateEntry("docs/setup.txt").Open()))
                        writer.Write("setup");
                }

                var start = new ProcessStartInfo("mono", "ArkUpdater.exe") { UseShellExecute = false, WorkingDirectory = folder };
                // With http_proxy set, the updater's HTTP requests go to the local server whatever
                // host they name.
                start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + server.Port;
                Process updater = Process.Start(start);
                // The updater must finish within 60 seconds.
                Assert.True(updater.WaitForExit(60000));
            }

            string log = File.ReadAllText(Path.Combine(folder, "akrserverupd.txt"));
            Assert.Equal(updates, File.Exists(Path.Combine(folder, "readme.txt")));
            Assert.Equal(updates, File.Exists(Path.Combine(folder, "docs", "setup.txt")));
            Assert.Equal(updates, log.Contains("Updating to new version " + version));
            // The service is stopped and started again only when an update happens.
            Assert.Equal(updates, log.Contains("Stopped service AccessFileServer") && log.Contains("Started service AccessFileServer"));
            // The downloaded archive must be gone afterwards, whether or not an update took place.
            Assert.False(File.Exists(Path.Combine(folder, "release.zip")));
            // Without an update the folder has no subfolders; with one, only "docs" from the
            // archive.
            Assert.Equal(updates ? new[] { "docs" } : new string[0], Array.ConvertAll(Directory.GetDirectories(folder), Path.GetFileName));
        }
    }
}
