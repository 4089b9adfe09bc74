using System;
using Microsoft.Win32;

namespace CertLib
{
    /// <summary>
    /// The policy that Group Policy leaves in the registry, and the user's opt-in.
    /// </summary>
    public class Configuration
    {
        public const string PolicyKey = @"SOFTWARE\Policies\Brivivel\CertLib";
        public const string StateKey = @"SOFTWARE\Brivivel\CertLib";

        /// <summary>
        /// The states of the BitLocker task sequence.
        /// </summary>
        public enum DaBitLockerState
        {
            NotStarted,
            InProgress,
            Completed
        }

        public string UserCertificateTemplate { get; private set; }
        public string UserCertificateTemplateOID { get; private set; }
        public string[] UserCertificateTemplateEKU { get; private set; }
        public string MachineCertificateTemplate { get; private set; }
        public string MachineCertificateTemplateOID { get; private set; }
        public string[] RACertificateEkus { get; private set; }
        public int CertificateAgeLimit { get; private set; }

        public void ReadPolicy()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PolicyKey))
            {
                if (key == null)
                {
                    throw new InvalidOperationException(@"No policy at HKLM\" + PolicyKey);
                }
                UserCertificateTemplate = (string)key.GetValue("UserCertificateTemplate");
                UserCertificateTemplateOID = (string)key.GetValue("UserCertificateTemplateOID");
                UserCertificateTemplateEKU = new string[] { (string)key.GetValue("UserCertificateTemplateEKU") };
                MachineCertificateTemplate = (string)key.GetValue("MachineCertificateTemplate");
                MachineCertificateTemplateOID = (string)key.GetValue("MachineCertificateTemplateOID");
                RACertificateEkus = (string[])key.GetValue("RACertificateEkus", new string[0]);
                CertificateAgeLimit = (int)key.GetValue("CertificateAgeLimit", 0);
            }
        }

        public static bool HasPolicy()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PolicyKey))
            {
                return key != null;
            }
        }

        public static bool GetUserEnableState()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StateKey))
            {
                return key != null && (int)key.GetValue("Enabled", 0) != 0;
            }
        }
    }
}
