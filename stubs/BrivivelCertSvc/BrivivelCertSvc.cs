// Stand-in for the Brivivel certificate service: serves Interfaces on its IPC channel until it is stopped,
// enrolls, judges and prunes the machine certificate through CertLib and the CA stand-in, and keeps
// the NAP client's settings that it rolls forward and back in the registry.
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using CertificateAuthority;
using CertLib;
using Microsoft.Win32;

namespace BrivivelCertSvc
{
    public interface Interfaces
    {
        FindCert.CertificateState CheckMachineCertificate(string thumbprint);
        void EnrollMachineCertificate(string template, string thumbprint);
        void PruneMachineCertificates(string templateOid, int ageLimit, bool keepValid);
        void RollForwardNapSettings();
        void RollBackNapSettings();
    }

    public class BrivivelCertSvc : MarshalByRefObject, Interfaces
    {
        public const string ChannelId = "ipc://BrivivelCertSvc/CertSvc";
        public const string NapKey = @"SOFTWARE\Brivivel\CertSvc\Nap";

        /// <summary>
        /// The state of the machine template's newest certificate in the machine store.
        /// </summary>
        public FindCert.CertificateState CheckMachineCertificate(string thumbprint)
        {
            Authorising(thumbprint);
            Configuration policy = new Configuration();
            policy.ReadPolicy();
            FindCert.CertificateState state;
            FindCert.FindCertByEKU(EnterpriseCA.Templates.First(t => t.Name == policy.MachineCertificateTemplate).Ekus,
                Enrollment.EnrollmentTarget.MachineStore, policy.CertificateAgeLimit, false, false, out state);
            return state;
        }

        public void EnrollMachineCertificate(string template, string thumbprint)
        {
            X509Certificate2 certificate = EnterpriseCA.Issue(template, "CN=" + Environment.MachineName, Authorising(thumbprint), DateTime.UtcNow);
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }

        public void PruneMachineCertificates(string templateOid, int ageLimit, bool keepValid)
        {
            FindCert.PruneUserCertificates(templateOid, ageLimit, keepValid);
        }

        public void RollForwardNapSettings()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(NapKey))
            {
                key.SetValue("PreviousIPsecEnforcement", key.GetValue("IPsecEnforcement", 0));
                key.SetValue("IPsecEnforcement", 1);
            }
        }

        public void RollBackNapSettings()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(NapKey))
            {
                key.SetValue("IPsecEnforcement", key.GetValue("PreviousIPsecEnforcement", 0));
            }
        }

        /// <summary>
        /// The machine store's certificate that authorises a machine enrollment.
        /// </summary>
        static X509Certificate2 Authorising(string thumbprint)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            store.Close();
            if (found.Count == 0)
            {
                throw new UnauthorizedAccessException("Certificate " + thumbprint + " is not in the machine store");
            }
            return found[0];
        }

        static void Main()
        {
            string[] channel = ChannelId.Split('/');
            ChannelServices.RegisterChannel(new IpcServerChannel(channel[2]), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(BrivivelCertSvc), channel[3], WellKnownObjectMode.Singleton);
            Console.WriteLine("Serving " + ChannelId);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
