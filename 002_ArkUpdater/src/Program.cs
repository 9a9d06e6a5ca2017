/*
 * A command-line updater that compares the product version of the local server executable with a
 * version string fetched over HTTP. When the remote version is newer, it replaces the installation
 * in place. Main runs the steps in a fixed order: end the config tool processes, stop the Windows
 * service, download and unpack the release archive over the application folder, then restart the
 * service. All paths come from the updater's own base directory, and any exception aborts the
 * remaining steps and is only logged.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace ArkUpdater
{
    class Program
    {
        static string versionUrl = "http://updates.example/download/fm/version.txt";
        static string downloadUrl = "http://updates.example/download/fm/winupd/Release.zip";

        static string service = "AccessFileServer";
        static string folder = AppDomain.CurrentDomain.BaseDirectory;
        static string pathToExe = folder + "AccessFileServer.exe";

        static string confFileName="AccessFileServerConfig.exe";
        static string pathToExeConf = folder + confFileName;

        static void Main(string[] args)
        {
            try
            {
                var version = CheckVersion(pathToExe);
                // An empty result means no newer version; only then is the config executable's
                // version checked as well, and each check fetches the remote version again.
                if (version == "")
                    version = CheckVersion(pathToExeConf);
                if (version != "")
                {
                    Thread.Sleep(3000);
                    Log("Updating to new version " + version);
                    Kill();
                    StopService();
                    DownloadFiles();
                    StartService();

                    Log("args "+args.Length);
                    // Any command-line argument, whatever its value, makes the updater relaunch
                    // the config tool it ended earlier, starting it from the base directory.
                    if (args.Length >= 1)
                    {
                        Log("Start "+AppDomain.CurrentDomain.BaseDirectory+ " "+ AppDomain.CurrentDomain.BaseDirectory);
                        Process process = new Process();
                        process.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        process.StartInfo.FileName = confFileName;
                        process.Start();
                    }
                }
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
        }

        /// <summary>
        /// Ends every process whose name contains either config tool name. An exception from one
        /// process stops the loop and is only written to the console, so later matches keep
        /// running.
        /// </summary>
        static void Kill()
        {
            try
            {
                var procs = Process.GetProcesses();
                foreach (var proc in procs)
                {
                    if (proc.ProcessName.Contains("AccessFileServerConfig") || proc.ProcessName.Contains("ArkServerConfig"))
                        proc.Kill();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        static void Log(string s)
        {
            Console.WriteLine(s);
            LogUtils.Info(s);
        }

        static string CheckVersion(string path)
        {
            var fileVer = FileVersionInfo.GetVersionInfo(path).ProductVersion;
            Log("Checking newer version than" + fileVer);
            var version = RestApiRequest.WebRequestGET(versionUrl);
            var fileParts = fileVer.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var verParts = version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var fileMajor = 0;
            var fileMinor = 0;
            var fileUpdate = 0;
            var fileRevision = 0;
            var verMajor = 0;
            var verMinor = 0;
            var verUpdate = 0;
            var verRevision = 0;
            if (fileParts.Length > 0)
                int.TryParse(fileParts[0], out fileMajor);
            if (fileParts.Length > 1)
                int.TryParse(fileParts[1], out fileMinor);
            if (fileParts.Length > 2)
                int.TryParse(fileParts[2], out fileUpdate);
            if (fileParts.Length > 3)
                int.TryParse(fileParts[3], out fileRevision);
            if (verParts.Length > 0)
                int.TryParse(verParts[0], out verMajor);
            if (verParts.Length > 1)
                int.TryParse(verParts[1], out verMinor);
            if (verParts.Length > 2)
                int.TryParse(verParts[2], out verUpdate);
            if (verParts.Length > 3)
                int.TryParse(verParts[3], out verRevision);
            
            if (verMajor > fileMajor)
                return version;
            if (verMajor == fileMajor && verMinor > fileMinor)
                return version;
            if (verMajor == fileMajor && verMinor == fileMinor && verUpdate > fileUpdate)
                return version;
            if (verMajor == fileMajor && verMinor == fileMinor && verUpdate == fileUpdate && verRevision > fileRevision)
                return version;
            else
                return "";
        }

        static void StopService()
        {
            Log("Stopping service "+service);
            var sc = new ServiceController(service);
            // Stops the service only if it is running, and blocks with no timeout until it reports
            // Stopped, so extraction begins only after the service has stopped.
            if (sc.Status == ServiceControllerStatus.Running)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            Log("Stopped service " + service);
        }

        static void StartService()
        {
            Log("Starting service "+service);
            var sc = new ServiceController(service);
            // Starts the service only if it is stopped and waits with no timeout for Running.
            // Afterwards any ArkServerConfig processes are ended, and failures are logged rather
            // than thrown.
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running);
            }
            Log("Started service " + service);

            try
            {
                var processes = Process.GetProcessesByName("ArkServerConfig");
                foreach (var process in processes)
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
        }

        /// <summary>
        /// Downloads the archive into the application folder and copies every top-level file there,
        /// the archive included, into a backup folder named by the current time to the second. It
        /// then extracts over the folder and deletes both the archive and the backup. If the
        /// download or extraction throws, the method exits early and the backup folder remains on
        /// disk.
        /// </summary>
        static void DownloadFiles()
        {
            var file = folder + "release.zip";
            var backup = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmss"));
            if(!Directory.Exists(backup))
                Directory.CreateDirectory(backup);

            using (WebClient client = new WebClient())
            {
                client.DownloadFile(downloadUrl, file);
            }

            string[] filePaths = Directory.GetFiles(folder);
            foreach (var filePath in filePaths)
            {
                var backuppath = Path.Combine(backup, Path.GetFileName(filePath));
                Log("Moving file " + filePath+" to "+backuppath);
                System.IO.File.Copy(filePath, backuppath, true);
            }
               
            ExtractToDirectory(file, folder, true);
            File.Delete(file);
            Directory.Delete(backup, true);
        }

        /// <summary>
        /// With overwrite false the library extraction is used, which fails on files that already
        /// exist; with overwrite true each entry is written separately and replaces what is there.
        /// </summary>
        public static void ExtractToDirectory(string archiveFile, string destinationDirectoryName, bool overwrite)
        {
            using (FileStream zipFile = new FileStream(archiveFile, FileMode.Open))
            {
                using (ZipArchive archive = new ZipArchive(zipFile, ZipArchiveMode.Read))
                {
                    if (!overwrite)
                    {
                        archive.ExtractToDirectory(destinationDirectoryName);
                    }
                    else
                    {
                        foreach (ZipArchiveEntry file in archive.Entries)
                        {
                            string completeFileName = Path.Combine(destinationDirectoryName, file.FullName);
                            // An entry with an empty Name is a directory entry, so only its
                            // directory is created and nothing is extracted.
                            if (file.Name == "")
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                                continue;
                            }
                            file.ExtractToFile(completeFileName, true);
                        }
                    }
                }
            }
        }
    }
}
