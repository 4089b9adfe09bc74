using System;
using System.Security.Cryptography.X509Certificates;
using CertificateAuthority;

namespace CertLib
{
    /// <summary>
    /// Enrolls certificates through the enrollment API and the enterprise CA.
    /// </summary>
    public static class Enrollment
    {
        public enum EnrollmentTarget
        {
            MachineStore
        }

        internal static X509Store OpenStore(EnrollmentTarget target, OpenFlags flags)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(flags);
            return store;
        }

        /// <summary>
        /// Enrolls the current user for the template, authorised by the RA certificate where useRACertificate is set,
        /// and adds the certificate to the target store.
        /// </summary>
        public static bool _Enroll(string template, EnrollmentTarget target, string[] raEkus, bool useRACertificate, out string reason)
        {
            X509Certificate2 raCert = null;
            if (useRACertificate)
            {
                FindCert.CertificateState state;
                raCert = FindCert.FindCertByEKU(raEkus, target, 0, true, false, out state);
                if (raCert == null)
                {
                    reason = "no RA certificate: " + state;
                    return false;
                }
            }
            return Add(template, "CN=" + Environment.UserName, raCert, target, out reason);
        }

        /// <summary>
        /// Enrolls the certificate's template and subject again.
        /// </summary>
        public static bool _Renew(X509Certificate2 certificate, EnrollmentTarget target, out string reason)
        {
            return Add(FindCert.TemplateOid(certificate), certificate.Subject, null, target, out reason);
        }

        static bool Add(string template, string subject, X509Certificate2 authority, EnrollmentTarget target, out string reason)
        {
            try
            {
                X509Certificate2 certificate = EnterpriseCA.Issue(template, subject, authority, DateTime.UtcNow);
                X509Store store = OpenStore(target, OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
                reason = null;
                return true;
            }
            catch (Exception e)
            {
                reason = e.Message;
                return false;
            }
        }
    }
}
