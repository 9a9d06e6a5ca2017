using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ArkServerConfig
{
    class AcmeManager
    {
        /// <summary>
        /// Shared by the accept loop, the request callback and Stop.
        /// </summary>
        private HttpListener listener;
        /// <summary>
        /// Name of the challenge file that RunACME last moved into the served folder; empty until a
        /// move succeeds.
        /// </summary>
        public string acmeFile = "";
        /// <summary>
        /// Keeps the accept loop going; set by StartServiceListener and cleared by Stop and by
        /// RunACME's finally block.
        /// </summary>
        private bool run = false;
        internal const string acmePath = "/.well-known/acme-challenge/";
        internal const string rootDomain = ".certportal.example";
        /// <summary>
        /// Text of the last caught exception or parse failure; each catch overwrites it, and any
        /// non-empty value makes RunACME return "Failed:" immediately.
        /// </summary>
        public string error;
        /// <summary>
        /// Directory of the running assembly; both the served challenge folder and the URL-to-file
        /// mapping are based on it.
        /// </summary>
        private string _root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Static so the static output handler can reach it; it also serves as the lock between the
        /// output-reading thread and RunACME. Each RunACME call replaces it with a new builder.
        /// </summary>
        private static StringBuilder acmeOutput;
        /// <summary>
        /// Milliseconds (15 seconds) for each of RunACME's two fixed waits.
        /// </summary>
        private const int sleep = 15000;
        /// <summary>
        /// Inserted between the domain and rootDomain, so domain "srv" gives host "srv-fs" followed
        /// by rootDomain.
        /// </summary>
        internal const string subDomainSuffix = "-fs";
        private BackgroundWorker bgwACME;

        #region HTTPListener
        /// <summary>
        /// The listener starts right away; if that fails, the only sign is the error field, which
        /// then makes RunACME fail.
        /// </summary>
        public AcmeManager(BackgroundWorker b)
        {
            bgwACME = b;
            StartServiceListener();
        }

        private void StartServiceListener()
        {
            try
            {
                // Set before the loop task starts so the loop's first check of run passes.
                run = true;
                listener = new HttpListener();
                listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
                // The "*" prefix accepts any host name on port 80; if Start throws, for example
                // for lack of rights to the prefix, the exception text goes into error.
                listener.Prefixes.Add("http://*:80/");
                listener.Start();
                // LongRunning gives the loop its own thread, since the loop blocks in WaitOne for
                // every request.
                Task.Factory.StartNew(() =>
                {
                    while (run)
                        ProcessRequest();
                }, TaskCreationOptions.LongRunning);

                // Progress 10 is reported only when the listener started without an exception.
                bgwACME.ReportProgress(10);

            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }
        }

        internal void Stop()
        {
            try
            {
                // Cleared before the listener stops so the loop does not begin another accept.
                run = false;
                listener.Stop();
                bgwACME.ReportProgress(100);
            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }
        }


        /// <summary>
        /// Starts one asynchronous accept and blocks the loop thread until it completes, so
        /// requests are accepted one at a time while ListenerCallback handles them.
        /// </summary>
        private void ProcessRequest()
        {
            try
            {
                listener.BeginGetContext(ListenerCallback, listener).AsyncWaitHandle.WaitOne();
            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }
        }

        /// <summary>
        /// Routes by path: challenge paths go to a separate long-running task so the file send does
        /// not hold the callback, and any other path is closed with status 400 and "Not found" as
        /// the status description.
        /// </summary>
        private void ListenerCallback(IAsyncResult result)
        {
            try
            {
                HttpListenerContext context = listener.EndGetContext(result);
                // The prefix test ignores case, so "/.WELL-KNOWN/ACME-CHALLENGE/x" also counts as
                // a challenge path.
                if (context.Request.Url.AbsolutePath.StartsWith(acmePath, StringComparison.OrdinalIgnoreCase))
                    Task.Factory.StartNew((ctx) => SendFileLetEncrypt((HttpListenerContext)ctx), context, TaskCreationOptions.LongRunning);
                else
                    SendResp(context, "Not found", false);
            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }
        }


        private void SendFileLetEncrypt(HttpListenerContext ctx)
        {
            try
            {
                // Maps the URL path onto _root. For example, "/.well-known/acme-challenge/abc"
                // becomes _root + "\.well-known\acme-challenge\abc"; the path's leading "/"
                // supplies the separator.
                string filename = _root + ctx.Request.Url.AbsolutePath.Replace("/", "\\");
                // A request is served only if its path holds no ".." or backslash and the resolved
                // file lies strictly inside the challenge folder; other challenge paths get the
                // same answer as any other path.
                if (!ctx.Request.Url.AbsolutePath.Contains("..") && !ctx.Request.Url.AbsolutePath.Contains("\\") && IsInChallengeFolder(filename))
                {
                    HttpListenerResponse response = ctx.Response;
                    string file = Path.GetFileName(filename);
                    // Sends the file in 64 KiB chunks under a fixed Content-Length taken from the
                    // file size.
                    int chunkSize = 65536;
                    byte[] buffer = new byte[chunkSize];
                    int bytesRead;
                    using (var stream = File.OpenRead(filename))
                    {
                        response.ContentLength64 = stream.Length;
                        response.SendChunked = false;
                        response.ContentType = "application/octet-stream";
                        // Commas are removed because the file name goes into the header unquoted.
                        response.AddHeader("Content-disposition", "attachment; filename=" + file.Replace(",", ""));
                        response.StatusCode = (int)HttpStatusCode.OK;

                        // Disposing the writer also disposes the response output stream, and that
                        // ends the response.
                        using (BinaryWriter writer = new BinaryWriter(response.OutputStream))
                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                writer.Write(buffer, 0, bytesRead);
                                writer.Flush();
                            }
                    }
                }
                else
                    SendResp(ctx, "Not found", false);
            }
            catch (Exception exc)
            {
                // An exception here, such as the file vanishing between the check and the open,
                // answers with 400 and the exception text as the status description.
                error = exc.ToString();
                SendResp(ctx, "Error: " + exc.ToString(), false);
            }
        }

        private bool IsInChallengeFolder(string filename)
        {
            // A trailing separator is forced so that a sibling folder like "acme-challenge2" fails
            // the prefix test. The length test rejects the folder itself:
            // "C:\app\.well-known\acme-challenge\abc" passes, while
            // "C:\app\.well-known\acme-challenge" fails.
            string baseDir = Path.GetFullPath(Path.Combine(_root, ".well-known", "acme-challenge")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(filename);
            return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && full.Length > baseDir.Length;
        }

        /// <summary>
        /// Sends no body: the message travels only as the status description with code 200 or 400,
        /// and closing the output stream completes the response.
        /// </summary>
        private void SendResp(HttpListenerContext ctx, String msg, bool isOK)
        {
            ctx.Response.StatusDescription = msg;
            if (isOK)
                ctx.Response.StatusCode = (int)HttpStatusCode.OK;
            else
                ctx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
            ctx.Response.OutputStream.Close();
        }
        #endregion
        #region LetEncry

        /// <summary>
        /// Blocks its thread for at least two 15-second waits. It returns "Failed: ..." when it
        /// stops early; otherwise it returns the parsed source path (or the unparsed output)
        /// followed by the client's full output.
        /// </summary>
        internal string RunACME(string domain, string email, int port)
        {
            if (string.IsNullOrEmpty(error))
            {
                try
                {
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string cmd = Path.Combine(path, "acme.exe");
                    if (File.Exists(cmd))
                    {
                        // Spaces, tabs, line breaks and quotes are rejected because both values
                        // are pasted into the argument string; an empty value passes this check.
                        if (!IsSafeArgument(domain) || !IsSafeArgument(email))
                            return "Failed: invalid domain or email";

                        acmeOutput = new StringBuilder();

                        Process process = new Process();
                        process.StartInfo.FileName = cmd;
                        // The same host name, domain + "-fs" + rootDomain, is used for -d and,
                        // together with the port, for -b.
                        process.StartInfo.Arguments = "-d " + domain + AcmeManager.subDomainSuffix + AcmeManager.rootDomain + " -c manual-http-01 -a -l machine -m mailto:" + email + " -b '*:" + port + ":" + domain + AcmeManager.subDomainSuffix + AcmeManager.rootDomain + "' -p Test!23";
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.OutputDataReceived += new DataReceivedEventHandler(AcmeOutputHandler);
                        // Any existing .cer file under this name is removed before the client
                        // runs.
                        string certFile = path + "\\" + domain + AcmeManager.rootDomain + ".cer";
                        if (File.Exists(certFile))
                            File.Delete(certFile);
                        // Standard input is redirected so the client's final "Press ENTER" prompt
                        // can be answered later.
                        process.StartInfo.RedirectStandardInput = true;

                        bgwACME.ReportProgress(10, "Running acme");
                        process.Start();
                        StreamWriter sw = process.StandardInput;
                        // From here on, output lines arrive asynchronously through
                        // AcmeOutputHandler into acmeOutput.
                        process.BeginOutputReadLine();
                        bgwACME.ReportProgress(30, "Waiting for let's encrypt to send the validation file...");
                        // A fixed wait instead of a signal: the "Copy ... to ..." instruction must
                        // be printed within 15 seconds or the parse below fails.
                        Thread.Sleep(sleep);

                        string outPutStr;
                        lock (acmeOutput)
                            outPutStr = acmeOutput.ToString();
                        bgwACME.ReportProgress(50, "Received from leet's encrypt: " + outPutStr);
                        bgwACME.ReportProgress(60, "Copy file");
                        // Process:  $modifier$ production: Copy C:\Users\user\AppData\Local\Temp\cs16_w9agj16_.dll to C:\Program Files\IIS Express\.well-known\acme-challenge\75lugJDPNLav1CPI
                        // Process:  Press ENTER to exit
                        int iStart = outPutStr.IndexOf("Copy ");
                        // Both markers must appear after index 0. Every collected line starts with
                        // a newline, so a real match never sits at index 0.
                        int iEnd = outPutStr.IndexOf("Press ENTER");
                        if (iEnd > 0 && iStart > 0)
                        {
                            // Keeps the text after "Copy ", which the next step cuts at the first
                            // " to ". For "Copy C:\T\x.dll to C:\...", this leaves "C:\T\x.dll".
                            outPutStr = outPutStr.Substring(iStart + 5, outPutStr.Length - iStart - 5);
                            iEnd = outPutStr.IndexOf(" to ");
                            if (iEnd > 0)
                            {
                                outPutStr = outPutStr.Substring(0, iEnd).Trim();
                                if (File.Exists(outPutStr))
                                {
                                    // The file keeps its source name in the challenge folder, and
                                    // acmeFile is set only when the source file exists.
                                    acmeFile = Path.GetFileName(outPutStr);
                                    string destFolder = Path.Combine(_root, ".well-known");
                                    if (!Directory.Exists(destFolder))
                                        Directory.CreateDirectory(destFolder);
                                    destFolder = Path.Combine(destFolder, "acme-challenge");
                                    if (!Directory.Exists(destFolder))
                                        Directory.CreateDirectory(destFolder);
                                    string destFile = Path.Combine(destFolder, acmeFile);
                                    if (File.Exists(destFile))
                                        File.Delete(destFile);
                                    // Any same-named destination is deleted first because
                                    // File.Move throws if the target exists.
                                    File.Move(outPutStr, destFile);
                                }
                                else
                                    error = "File " + outPutStr + " not found ( " + outPutStr + ")";
                            }
                            else
                                error = outPutStr;
                        }
                        else
                            error = outPutStr;

                        //Close process by sending an enter in the stream
                        sw.WriteLine();


                        // Reached whether or not the parse worked. The Enter just sent lets the
                        // client continue to validation while the listener serves the moved file;
                        // a parse failure stays in error and blocks later calls.
                        bgwACME.ReportProgress(60, "Waiting for let's encrypt to validate port 80...");
                        Thread.Sleep(sleep);
                        string ok;
                        lock (acmeOutput)
                            ok = acmeOutput.ToString();
                        bgwACME.ReportProgress(100, "Done: " + ok);
                        // Standard input is closed before waiting for the client to exit.
                        sw.Close();

                        process.WaitForExit();
                        process.Close();

                        return outPutStr + " " + ok;
                    }
                    else
                        return "Failed: file acme.exe not found";
                }
                catch (Exception ex)
                {
                    error = ex.ToString();
                    return "Failed: " + error;
                }
                finally
                {
                    // Clearing run ends the accept loop once its current accept completes; the
                    // listener stays started until Stop is called.
                    run = false;
                }
            }
            return "Failed: " + error;
        }

        private static bool IsSafeArgument(string value)
        {
            // Null and empty count as acceptable; otherwise the value must have no whitespace or
            // quote characters.
            return string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '"', '\'' }) < 0;
        }

        /// <summary>
        /// Runs on the process's output-reading thread and takes the same lock RunACME uses for its
        /// reads. Null Data, which marks end of stream, is skipped along with empty lines.
        /// </summary>
        private static void AcmeOutputHandler(object sendingProcess,
                                                        DataReceivedEventArgs outLine)
        {
            // Collect the process output.
            if (!String.IsNullOrEmpty(outLine.Data))
                lock (acmeOutput)
                    acmeOutput.Append(Environment.NewLine + outLine.Data);

        }

        #endregion







        /// <summary>
        /// Searches by thumbprint, not subject. It returns the first match's expiry as a
        /// culture-formatted short date, or "" when nothing matches; with validOnly false, expired
        /// certificates are found too.
        /// </summary>
        internal static string GetCertificateExpiration(string name)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificate = store.Certificates.Find(X509FindType.FindByThumbprint, name, false);
            store.Close();
            if (certificate.Count > 0)
                return certificate[0].NotAfter.ToShortDateString();
            return "";
        }

        /// <summary>
        /// Returns true whenever any certificate matches the name. FindBySubjectName matches
        /// substrings, so "srv" also finds a certificate for "srv2".
        /// </summary>
        internal static bool HasCertificate(string name, out bool isValid)
        {
            isValid = false;
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificate = store.Certificates.Find(X509FindType.FindBySubjectName, name, false);
            store.Close();
            if (certificate.Count > 0)
            {
                // Valid means the newest match has not yet passed its NotAfter date; NotAfter is
                // local time and is compared against UTC.
                isValid = Newest(certificate).NotAfter.CompareTo(DateTime.UtcNow) > 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns DateTime.MinValue when nothing matches, and the newest match's expiry otherwise.
        /// </summary>
        internal static DateTime GetCertificateExpDate(string domain)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificate = store.Certificates.Find(X509FindType.FindBySubjectName, domain, false);
            store.Close();
            if (certificate.Count > 0)
                return Newest(certificate).NotAfter;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns null when nothing matches; MakeBind reports that case as "No certificate".
        /// </summary>
        internal static X509Certificate2 GetCertificate(string name)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificate = store.Certificates.Find(X509FindType.FindBySubjectName, name, false);
            store.Close();
            if (certificate.Count > 0)
                return Newest(certificate);
            return null;
        }

        /// <summary>
        /// A renewal leaves the old certificate in the store under the same name; the one that
        /// expires last is the one to show and bind.
        /// </summary>
        private static X509Certificate2 Newest(X509Certificate2Collection certificates)
        {
            // Callers pass only non-empty collections, since Last throws on an empty one; on equal
            // NotAfter dates, the later item in the sort wins.
            return certificates.Cast<X509Certificate2>().OrderBy(c => c.NotAfter).Last();
        }

        /// <summary>
        /// Any output without "cannot find" counts as an existing binding.
        /// </summary>
        internal static bool HasBind(int port)
        {
            string cmd = "http show sslcert 0.0.0.0:" + port;
            ProcessStartInfo pi = new ProcessStartInfo("netsh", cmd) { UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden, RedirectStandardOutput = true };
            Process netsh = Process.Start(pi);
            netsh.WaitForExit();

            if (netsh.StandardOutput.ReadToEnd().Contains("cannot find"))
                return false;

            return true;
        }

        /// <summary>
        /// Returns "" when no certificate matches.
        /// </summary>
        internal static string CertificateThumb(string name)
        {
            string res = "";
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificate = store.Certificates.Find(X509FindType.FindBySubjectName, name, false);
            if (certificate.Count > 0)
                res = Newest(certificate).Thumbprint;
            store.Close();
            return res;

        }

        /// <summary>
        /// Returns a hash only when the output mentions Utils.APPID. The text between the two
        /// labels has its colons removed, so "Certificate Hash : ab12 ... Application ID" yields
        /// "ab12". If either label is missing, the whole output is returned.
        /// </summary>
        internal static string GetCertBindThumb(int port)
        {
            string cmd = "http show sslcert 0.0.0.0:" + port;
            ProcessStartInfo pi = new ProcessStartInfo("netsh", cmd) { UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true, RedirectStandardOutput = true };
            Process netsh = Process.Start(pi);
            netsh.WaitForExit();

            string res = netsh.StandardOutput.ReadToEnd();
            if (res.Contains("cannot find"))
                return "";

            string start = "Certificate Hash";
            int iStart = res.IndexOf(start);
            int iEnd = res.IndexOf("Application ID");
            if (res.IndexOf(Utils.APPID) > 0)
            {
                if (iStart > 0 && iEnd > 0)
                    res = res.Substring(iStart + start.Length, iEnd - iStart - start.Length).Replace(":", "").Trim();
                return res;
            }
            else
                return "";
        }

        /// <summary>
        /// Success means the lowercased output contains "success"; otherwise the raw output is
        /// passed back in bindErr.
        /// </summary>
        internal static bool DelBind(int port, out string bindErr)
        {
            bindErr = "";
            string cmd = "http delete sslcert ipport=0.0.0.0:" + port;
            ProcessStartInfo pi = new ProcessStartInfo("netsh", cmd) { UseShellExecute = false, RedirectStandardOutput = true };
            Process netsh = Process.Start(pi);
            netsh.WaitForExit();

            string res = netsh.StandardOutput.ReadToEnd();
            if (res != null && res.ToLower().Contains("success"))
                return true;
            bindErr = res;
            return false;
        }

        /// <summary>
        /// Binds the newest certificate matching the domain. It reports "No domain" or "No
        /// certificate" in bindErr before running netsh, and the raw netsh output when the add
        /// fails.
        /// </summary>
        internal static bool MakeBind(int port, string domain, out string bindErr)
        {
            bindErr = "";
            if (!string.IsNullOrEmpty(domain))
            {

                X509Certificate2 cert = AcmeManager.GetCertificate(domain);
                if (cert != null)
                {
                    // The certificate's SHA-1 hash as a hex string, the form netsh takes for
                    // certhash.
                    string thumb = cert.GetCertHashString();

                    // The binding covers all addresses on the port and uses the same application
                    // ID that GetCertBindThumb looks for.
                    string cmd = "http add sslcert ipport=0.0.0.0:" + port + " certhash=" + thumb + " appid={" + Utils.APPID + "} ";

                    ProcessStartInfo pi = new ProcessStartInfo("netsh", cmd) { UseShellExecute = false, RedirectStandardOutput = true };
                    Process netsh = Process.Start(pi);
                    netsh.WaitForExit();
                    string res = netsh.StandardOutput.ReadToEnd();
                    if (res != null && res.ToLower().Contains("success"))
                        return true;
                    else
                        bindErr = res;
                }
                else
                    bindErr = "No certificate";
            }
            else
                bindErr = "No domain";
            return false;
        }
    }
}
