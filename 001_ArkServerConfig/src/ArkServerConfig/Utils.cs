/*
 * Decides whether an IP address string is private or local, sets up a locally issued HTTPS
 * certificate, and checks a remote version file for a newer release. The address check turns each
 * reserved CIDR range into a byte mask and compares the address bytes against it. SetUpCert is the
 * entry point for certificates: it looks for an existing server certificate by subject name and
 * either builds a full chain or only restores the port 443 binding. CreateCert must run its steps
 * in order, because the CA's private key from the first step signs the server certificate in the
 * second. Both certificate builders use BouncyCastle and then move the private key into a Windows
 * CSP.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;





namespace ArkServerConfig
{
    public class Utils
    {
        internal const string PFX_FILE = "filehaven.pfx";
        internal const string SUBDOMAIN = "-fs";
        internal const string SITE_SUBDOMAIN = "-access";
        internal const string DOMAIN = ".filehaven.example";
        internal const string URL = "https://fm.entryhub.example/";
        internal const string APPID = "c4970ca7-2023-4bd2-af3f-958d40419d96";
        internal const string SITE_DOMAIN = ".entryhub.example";

        /// <summary>
        /// Plain text holding one dotted version number, fetched by CheckVersion.
        /// </summary>
        private const string versionUrl = "http://www.entryhub.example/download/fm/version.txt";

        /// <summary>
        /// BaseDirectory normally ends with a directory separator, so the file name is appended
        /// without adding one.
        /// </summary>
        static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string pathToExe = $"{folder}AccessFileServer.exe";

        public static bool IsNonRoutableIpAddress(string ipAddress)
        {
            // http://en.wikipedia.org/wiki/Private_network
            if (string.IsNullOrEmpty(ipAddress))
            {
                return true;
            }
            IPAddress ipAddressInfo = null;
            if (!IPAddress.TryParse(ipAddress, out ipAddressInfo))
            {
                return true;
            }

            // Four bytes for IPv4 and sixteen for IPv6, in network order. This matches the masks
            // built in IsIpAddressInRange, and each range is checked only against addresses of its
            // own family.
            byte[] addressBytes = ipAddressInfo.GetAddressBytes();
            //ipv4
            if (ipAddressInfo.AddressFamily == AddressFamily.InterNetwork)
            {
                if (IsIpAddressInRange(addressBytes, "10.0.0.0/8"))
                {
                    return true;
                }
                if (IsIpAddressInRange(addressBytes, "172.16.0.0/12"))
                {
                    return true;
                }
                if (IsIpAddressInRange(addressBytes, "192.168.0.0/16"))
                {
                    return true;
                }
                //We wouldn't expect to see an client request over a loop-back or local link address
                if (IsIpAddressInRange(addressBytes, "127.0.0.0/8"))
                {
                    return true;
                }
                if (IsIpAddressInRange(addressBytes, "0.0.0.0/8"))
                {
                    return true;
                }

                return false;
            }
            //ipv6
            else if (ipAddressInfo.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // The unspecified address and loopback each need an exact match, so both use a
                // full 128-bit prefix.
                if (IsIpAddressInRange(addressBytes, "::/128"))
                {
                    return true;
                }
                if (IsIpAddressInRange(addressBytes, "::1/128"))
                {
                    return true;
                }
                //Documentation
                if (IsIpAddressInRange(addressBytes, "2001:db8::/32"))
                {
                    return true;
                }
                return false;
            }

            return true;
        }
        /// <summary>
        /// Parses a range written as "address/prefix" and reports whether the given address bytes
        /// fall inside it. It gives false when the range is empty, has no single '/', or has an
        /// unparsable address, and also when the bytes are null. A prefix that does not parse
        /// counts as 0, which gives an all-zero mask.
        /// </summary>
        private static bool IsIpAddressInRange(byte[] ipAddressBytes, string reservedIpAddress)
        {
            if (string.IsNullOrEmpty(reservedIpAddress))
            {
                return false;
            }
            if (ipAddressBytes == null)
            {
                return false;
            }
            string[] items = reservedIpAddress.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length != 2)
            {
                return false;
            }
            string reservedIpAddressSplit = items[0];
            IPAddress ipAddressInfo = null;
            if (!IPAddress.TryParse(reservedIpAddressSplit, out ipAddressInfo))
            {
                return false;
            }
            byte[] reservedIpAddressBytes = ipAddressInfo.GetAddressBytes();

            int slashIndex = 0;
            if (!int.TryParse(items[1], out slashIndex))
            {
                slashIndex = 0;
            }
            byte[] subnetMaskBytes = null;
            if (ipAddressInfo.AddressFamily == AddressFamily.InterNetwork)
            {
                // Builds the mask with the high bits set, then reverses it into network order. For
                // /12: MaxValue >> 12 is 0x000FFFFF, its complement is 0xFFF00000, and
                // little-endian GetBytes gives 00 00 F0 FF, which reverses to FF F0 00 00.
                subnetMaskBytes = BitConverter.GetBytes(~(UInt32.MaxValue >> slashIndex)).Reverse().ToArray();
            }
            else if (ipAddressInfo.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // Starting from all zeros, the shift sets the highest slashIndex indices.
                // ConvertToByteArray puts those bits in the last bytes, and reversing moves them
                // to the front. For /32, indices 96 to 127 become bytes 12 to 15 = FF, and after
                // reversal the mask is FF FF FF FF followed by twelve zero bytes.
                BitArray bits = new BitArray(128, false);
                ShiftRight(bits, slashIndex, true);
                subnetMaskBytes = ConvertToByteArray(bits).Reverse().ToArray();
            }

            bool result = true;
            for (int i = 0; i < reservedIpAddressBytes.Length; i++)
            {
                result = result && ((ipAddressBytes[i] & subnetMaskBytes[i]) == reservedIpAddressBytes[i]);
            }
            return result;
        }
        /// <summary>
        /// Moves each bit down by shiftN positions, so index i goes to i - shiftN. It then writes
        /// fillValue into the top shiftN indices. With a shift of 0, the array is left unchanged.
        /// </summary>
        private static void ShiftRight(BitArray bitArray, int shiftN, bool fillValue)
        {
            //Shift bits; This operation is not supported by the BitArray class.
            for (int i = shiftN; i < bitArray.Count; i++)
            {
                bitArray[i - shiftN] = bitArray[i];
            }
            for (int i = (bitArray.Count - shiftN); i < bitArray.Count; i++)
            {
                bitArray[i] = fillValue;
            }
        }
        /// <summary>
        /// GetCert finds the server certificate only by an exact match on CERT_NAME. CA_NAME is
        /// both the CA's subject and the server certificate's issuer.
        /// </summary>
        const string CA_NAME = "CN=AccessServer";
        const string CERT_NAME = "CN=AccessServerCert";
        /// <summary>
        /// Packs bits least significant first: bit i goes to byte i / 8 at position i % 8. The
        /// length rounds up, so 128 bits give 16 bytes and 10 bits would give 2.
        /// </summary>
        private static byte[] ConvertToByteArray(BitArray bitArray)
        {
            byte[] bytes = new byte[(bitArray.Length + 7) / 8];
            int byteIndex = 0;
            int bitIndex = 0;
            for (int i = 0; i < bitArray.Length; i++)
            {
                if (bitArray[i])
                {
                    bytes[byteIndex] |= (byte)(1 << bitIndex);
                }
                bitIndex++;
                if (bitIndex == 8)
                {
                    bitIndex = 0;
                    byteIndex++;
                }
            }
            return bytes;
        }
        /// <summary>
        /// Any exception from any of the three steps is written to the console and stops the
        /// remaining steps, so a failure can leave a CA in the root store with no server
        /// certificate or binding.
        /// </summary>
        public static void CreateCert()
        {
            try
            {
                /////////////1st Step/////////// 
                AsymmetricKeyParameter CaPrivateKey = null;
                // The CA is self-signed. The ref parameter hands back its BouncyCastle private
                // key, which the next step needs to sign the server certificate.
                X509Certificate2 CaCert = GenerateCACertificate(CA_NAME, ref CaPrivateKey);
                //  Add CA cert to the cert store.
                AddCertToStore(CaCert, StoreName.Root, StoreLocation.LocalMachine);
                /////////////2nd Step/////////// 
                //  Create Server Certificate signed by CA
                X509Certificate2 certificate = GenerateSelfSignedCertificate(CERT_NAME, CA_NAME, CaPrivateKey);
                                                                                                                  // Add SSL cert to the cert store.
                AddCertToStore(certificate, StoreName.My, StoreLocation.LocalMachine);
                /////////////3rd Step/////////// 
                //  bind certificate to port 443.
                RunAddCertBind(certificate.GetCertHashString());
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }
        /// <summary>
        /// Despite the name, the certificate is signed with issuerPrivKey, not with its own key. It
        /// receives a fresh 2048-bit RSA key pair, a random serial number between 1 and
        /// Int64.MaxValue, and a validity period from today's UTC midnight to two years later.
        /// </summary>
        public static X509Certificate2 GenerateSelfSignedCertificate(string subjectName, string issuerName, AsymmetricKeyParameter issuerPrivKey)
        {
            var random = new SecureRandom(new CryptoApiRandomGenerator());

            // Generating Random Numbers
            var certificateGenerator = new X509V3CertificateGenerator();
            var serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);
            certificateGenerator.SetSerialNumber(serialNumber);

            // The Signature Algorithm here can be changed
            certificateGenerator.SetSignatureAlgorithm("SHA256WithRSA");

            //Specify the Subject Name and Issuer Name
            var subjectDN = new X509Name(subjectName);
            var issuerDN = new X509Name(issuerName);
            // The issuer name must equal the CA's subject name for the chain to link up.
            certificateGenerator.SetIssuerDN(issuerDN);
            certificateGenerator.SetSubjectDN(subjectDN);

            // Pick dates for Certificate Validity
            var notBefore = DateTime.UtcNow.Date;
            var notAfter = notBefore.AddYears(2);

            certificateGenerator.SetNotBefore(notBefore);
            certificateGenerator.SetNotAfter(notAfter);

            AsymmetricCipherKeyPair subjectKeyPair;
            var keyGenerationParameters = new KeyGenerationParameters(random, 2048);
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            subjectKeyPair = keyPairGenerator.GenerateKeyPair();
            certificateGenerator.SetPublicKey(subjectKeyPair.Public);

            // Signing with the issuer's key while naming the issuer's subject links this
            // certificate to the CA.
            Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(issuerPrivKey, random);
            //Konvert the Cert into a .NET readable format
            var x509 = new X509Certificate2(certificate.GetEncoded(), "123", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            // set the subject key
            var rsa = (RSACryptoServiceProvider)Org.BouncyCastle.Security.DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)subjectKeyPair.Private);
            // The exported private key blob is imported into a machine-level CSP container, and
            // that CSP key is attached as the certificate's PrivateKey, so the certificate placed
            // in the store carries a usable private key.
            var cp = new CspParameters(1, "Microsoft Strong Cryptographic Provider", new Guid().ToString(), new CryptoKeySecurity(), null)
            {
                KeyNumber = 1,
                Flags = CspProviderFlags.UseMachineKeyStore
            };
            var key = new RSACryptoServiceProvider(cp);
            key.ImportCspBlob(rsa.ExportCspBlob(true));
            x509.PrivateKey = key;
            return x509;
        }


        /// <summary>
        /// Builds a self-signed root: the issuer name equals the subject, and the certificate is
        /// signed with its own newly generated 2048-bit key. Serial number and validity are chosen
        /// the same way as for the server certificate.
        /// </summary>
        public static X509Certificate2 GenerateCACertificate(string subjectName, ref AsymmetricKeyParameter CaPrivateKey)
        {            
            SecureRandom random = new SecureRandom(new CryptoApiRandomGenerator());
            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
            BigInteger serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);
            certificateGenerator.SetSerialNumber(serialNumber);
            // The Signature Algorithm here can be changed
            certificateGenerator.SetSignatureAlgorithm("SHA256WithRSA");
            //Specify the Subject Name and Issuer Name
            var subjectDN = new X509Name(subjectName);
            var issuerDN = subjectDN;
            certificateGenerator.SetIssuerDN(issuerDN);
            certificateGenerator.SetSubjectDN(subjectDN);
            // Pick dates for Certificate Validity
            var notBefore = DateTime.UtcNow.Date;
            var notAfter = notBefore.AddYears(2);
            certificateGenerator.SetNotBefore(notBefore);
            certificateGenerator.SetNotAfter(notAfter);
            AsymmetricCipherKeyPair subjectKeyPair;
            var keyGenerationParameters = new KeyGenerationParameters(random, 2048);
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            subjectKeyPair = keyPairGenerator.GenerateKeyPair();
            certificateGenerator.SetPublicKey(subjectKeyPair.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(subjectKeyPair.Private, random);
            var x509 = new X509Certificate2(certificate.GetEncoded());
            // Returned through the ref parameter before the CSP conversion, so the caller gets the
            // raw BouncyCastle key for signing.
            CaPrivateKey = subjectKeyPair.Private;

                                                             // set the subject key
            var rsa = (RSACryptoServiceProvider)Org.BouncyCastle.Security.DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)subjectKeyPair.Private);
            // Unlike the server certificate, this CSP is created without the machine-key-store
            // flag.
            var cp = new CspParameters(1, "Microsoft Strong Cryptographic Provider", new Guid().ToString(), new CryptoKeySecurity(), null);
            var key = new RSACryptoServiceProvider(cp);
            key.ImportCspBlob(rsa.ExportCspBlob(true));
            x509.PrivateKey = key;
            return x509;
        }
        /// <summary>
        /// Opens the chosen store read-write and adds the certificate. Any failure, such as missing
        /// administrator rights, is swallowed and gives false.
        /// </summary>
        public static bool AddCertToStore(X509Certificate2 cert, StoreName st, StoreLocation sl)
        {
            bool bRet = false;
            try
            {
                X509Store store = new X509Store(st, sl);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
                bRet = true;
            }
            catch
            {
            }
            return bRet;
        }
        /// <summary>
        /// Registers the certificate hash with HTTP.sys for every IPv4 address on port 443 under
        /// the fixed application id. The tripled braces in the interpolated string yield the id
        /// wrapped in one pair of braces. A hash longer than 176 characters loses its first
        /// character and is trimmed before use.
        /// </summary>
        public static void RunAddCertBind(string hash)
        {
            if (hash.Length > 64 + 64 + 48)
                hash = hash.Substring(1).Trim();
            string cmd =
                $"http add sslcert ipport=0.0.0.0:443 certhash={hash} appid={{{APPID}}}";

            ProcessStartInfo procStartInfo = new ProcessStartInfo("netsh", cmd)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Waits for netsh to exit and then reads its output. The output is discarded, so a
            // failed binding raises no error here.
            Process proc = Process.Start(procStartInfo);
            proc.WaitForExit();
            proc.StandardOutput.ReadToEnd();
        }
        /// <summary>
        /// Returns the first certificate in the local machine's personal store whose subject is
        /// exactly CERT_NAME. It returns null when none exists or when opening the store throws.
        /// The finally block closes the store on every path, including the early return.
        /// </summary>
        internal static X509Certificate2 GetCert()
        {
            X509Store store = null;
            try
            {
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                if (store.Certificates.Count > 0)
                {
                    X509Certificate2 cert = null;
                    foreach (X509Certificate2 c in store.Certificates)
                        if (c.SubjectName.Name == CERT_NAME)
                        {
                            cert = c;
                            break;
                        }
                    return cert;
                }

            }
            catch
            {
            }
            finally
            {
                if (store != null)
                    store.Close();
            }
            return null;
        }
        internal static bool HasBind()
        {
            string cmd = $"http show sslcert 0.0.0.0:443";
            ProcessStartInfo procStartInfo = new ProcessStartInfo("netsh", cmd)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            Process proc = Process.Start(procStartInfo);
            proc.WaitForExit();
            string result = proc.StandardOutput.ReadToEnd();
            return !result.Contains("cannot find");
        }
        /// <summary>
        /// When no server certificate exists, CreateCert builds the whole chain and binds it
        /// itself, so there is nothing left to do. When a certificate exists, only a missing
        /// binding is restored, using that certificate's hash.
        /// </summary>
        internal static void SetUpCert()
        {
            X509Certificate2 cert = GetCert();
            if (cert == null)
            {
                CreateCert();
                return;
            }
            else
            {
                if (!HasBind())
                {
                    RunAddCertBind(cert.GetCertHashString());
                }
            }
        }

        internal static string CheckVersion()
        {            
            string currentVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            string newVersion = RestApiRequest.WebRequestGET(versionUrl);

            string[] c = currentVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            string[] n = newVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            int c1 = 0;
            int c2 = 0;
            int c3 = 0;
            int c4 = 0;

            int n1 = 0;
            int n2 = 0;
            int n3 = 0;
            int n4 = 0;

            if (c.Length > 0)
                int.TryParse(c[0], out c1);
            if (c.Length > 1)
                int.TryParse(c[1], out c2);
            if (c.Length > 2)
                int.TryParse(c[2], out c3);
            if (c.Length > 3)
                int.TryParse(c[3], out c4);

            if (n.Length > 0)
                int.TryParse(n[0], out n1);
            if (n.Length > 1)
                int.TryParse(n[1], out n2);
            if (n.Length > 2)
                int.TryParse(n[2], out n3);
            if (n.Length > 3)
                int.TryParse(n[3], out n4);

            if (n1 > c1)
                return newVersion;
            else if (n1 == c1 && n2 > c2)
                return newVersion;
            else if (n1 == c1 && n2 == c2 && n3 > c3)
                return newVersion;
            else if (n1 == c1 && n2 == c2 && n3 == c3 && n4 > c4)
                return newVersion;
            else
                return "";
        }        
    }
}
