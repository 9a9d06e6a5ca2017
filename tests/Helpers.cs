/*
 * Helpers shared by the tests: fresh temporary folders, self-signed certificates added to and
 * removed from LocalMachine\My, and UpdateServer, which starts a Python HTTP server on a free
 * loopback port. UpdateServer writes the served version before launching the script, waits until
 * the port accepts connections, lets a test change the version later and kills the process on
 * Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ArkServerConfig;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

// The tests share port 80, the machine's certificate store, the registry and the netsh stand-in's bindings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArkTests
{
    static class Helpers
    {
        internal static string NewFolder()
        {
            // The random name gives each caller a folder of its own under the temp path.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// Puts a self-signed certificate for the subject into LocalMachine\My, where AcmeManager and Utils look;
        /// it expires in the given number of years, or expired that long ago when the number is negative.
        /// </summary>
        internal static X509Certificate2 AddCertificate(string subject, int years = 1)
        {
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair keys = keyPairGenerator.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            // The serial number is taken from the current tick count.
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(new X509Name(subject));
            generator.SetSubjectDN(new X509Name(subject));
            // The validity window is always one year long and ends the given number of years from
            // today's UTC date: 1 gives today until next year, -1 gives two years ago until one
            // year ago, so the certificate is expired.
            generator.SetNotBefore(DateTime.UtcNow.Date.AddYears(years - 1));
            generator.SetNotAfter(DateTime.UtcNow.Date.AddYears(years));
            generator.SetPublicKey(keys.Public);
            // Only the encoded certificate is kept, so the returned object carries no private key.
            var cert = new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private)).GetEncoded());
            Utils.AddCertToStore(cert, StoreName.My, StoreLocation.LocalMachine);
            return cert;
        }

        internal static void RemoveCertificate(X509Certificate2 cert)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            // Removal matches the certificate that was added, so other certificates with the same
            // subject stay in the store.
            store.Remove(cert);
            store.Close();
        }
    }

    /// <summary>
    /// Runs stubs/update-server.py on a free port, serving download/fm/version.txt with the given version
    /// and whatever the test puts under Root.
    /// </summary>
    sealed class UpdateServer : IDisposable
    {
        public readonly string Root = Helpers.NewFolder();
        public readonly int Port;
        private readonly Process server;

        public UpdateServer(string version)
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so that
            // the script can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The winupd folder exists so that a test can put Release.zip there before the
            // download starts.
            Directory.CreateDirectory(Path.Combine(Root, "download", "fm", "winupd"));
            Serve(version);
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update-server.py");
            // The script receives the port first and then the root folder.
            server = Process.Start(new ProcessStartInfo("python3", script + " " + Port + " " + Root) { UseShellExecute = false });
            // Tries up to 100 times, 100 ms apart, about ten seconds in total; if the server never
            // answers, the constructor returns anyway and the test fails on its first request.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Serve(string version)
        {
            // Calling this again changes the version served to later requests of the same test.
            File.WriteAllText(Path.Combine(Root, "download", "fm", "version.txt"), version);
        }

        public void Dispose()
        {
            // The process is killed, not asked to stop, and is not waited for.
            server.Kill();
        }
    }
}
