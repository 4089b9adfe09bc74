using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using CertificateAuthority;
using CertLib;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The registry, the machine store and the service that the tests set up; they share the machine.
    /// </summary>
    static class Machine
    {
        public const string UserEku = "1.3.6.1.4.1.311.20.2.2", MachineEku = "1.3.6.1.5.5.7.3.1";

        /// <summary>
        /// Empties the machine store and sets the sample policy, BitLocker state and user opt-in.
        /// </summary>
        public static void Reset(int enabled = 1, string bitLockerState = "Completed", int userEnabled = 1, bool policy = true)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 certificate in store.Certificates.Cast<X509Certificate2>().ToArray())
            {
                store.Remove(certificate);
            }
            store.Close();
            Registry.LocalMachine.DeleteSubKeyTree(Configuration.PolicyKey, false);
            if (policy)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Configuration.PolicyKey))
                {
                    key.SetValue("UserCertificateTemplate", "DAUser");
                    key.SetValue("UserCertificateTemplateOID", "1.3.6.1.4.1.311.21.8.1.1");
                    key.SetValue("UserCertificateTemplateEKU", UserEku);
                    key.SetValue("MachineCertificateTemplate", "DAMachine");
                    key.SetValue("MachineCertificateTemplateOID", "1.3.6.1.4.1.311.21.8.1.2");
                    key.SetValue("RACertificateEkus", new string[] { "1.3.6.1.4.1.311.20.2.1" });
                    key.SetValue("CertificateAgeLimit", 180);
                    key.SetValue("Enabled", enabled);
                }
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Configuration.StateKey))
            {
                key.SetValue("BitLockerState", bitLockerState);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Configuration.StateKey))
            {
                key.SetValue("Enabled", userEnabled);
            }
        }

        /// <summary>
        /// Has the CA issue the template to the subject, valid from daysAgo, into the machine store.
        /// </summary>
        public static X509Certificate2 Plant(string template, int daysAgo, string subject = null)
        {
            X509Certificate2 certificate = EnterpriseCA.Issue(template, subject ?? "CN=" + Environment.UserName, null, DateTime.UtcNow.AddDays(-daysAgo));
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            return certificate;
        }

        /// <summary>
        /// The certificates in the machine store with the EKU.
        /// </summary>
        public static X509Certificate2[] Certificates(string eku)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2[] found = store.Certificates.Cast<X509Certificate2>()
                .Where(c => c.Extensions.OfType<X509EnhancedKeyUsageExtension>().Any(e => e.EnhancedKeyUsages[eku] != null)).ToArray();
            store.Close();
            return found;
        }

        public static string TemplateOid(X509Certificate2 certificate)
        {
            return Asn1Sequence.GetInstance(certificate.Extensions[EnterpriseCA.TemplateExtensionOid].RawData)[0].ToString();
        }

        /// <summary>
        /// Runs the test with the certificate service stand-in started.
        /// </summary>
        public static void WithService(Action test)
        {
            Process service = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrivivelCertSvc.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try
            {
                service.StandardOutput.ReadLine();
                test();
            }
            finally
            {
                service.Kill();
                service.WaitForExit();
            }
        }
    }
}
