using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CertificateAuthority;
using Org.BouncyCastle.Asn1;

namespace CertLib
{
    /// <summary>
    /// Finds, judges and prunes certificates, and looks for a smart card.
    /// </summary>
    public static class FindCert
    {
        /// <summary>
        /// Every failure ranks below Ok, and RenewalRequired just below it.
        /// </summary>
        public enum CertificateState
        {
            NoReader,
            NoCard,
            NotFound,
            Expired,
            RenewalRequired,
            Ok
        }

        /// <summary>
        /// The newest certificate in the target store that carries the EKUs (all of them, or any with anyEku),
        /// issued to the current user where currentUserOnly is set; its state is judged against ageLimit days (0: none).
        /// </summary>
        public static X509Certificate2 FindCertByEKU(string[] ekus, Enrollment.EnrollmentTarget target, int ageLimit,
            bool anyEku, bool currentUserOnly, out CertificateState state)
        {
            X509Certificate2 newest = Newest(Certificates(target).Where(c =>
                (!currentUserOnly || c.GetNameInfo(X509NameType.SimpleName, false) == Environment.UserName) &&
                (anyEku ? ekus.Any(Ekus(c).Contains) : ekus.All(Ekus(c).Contains)))).FirstOrDefault();
            state = newest == null ? CertificateState.NotFound : Judge(newest, ageLimit);
            return newest;
        }

        /// <summary>
        /// Removes from the machine store the certificates of the template that a newer one of the same subject
        /// supersedes; with keepValid, those still within the age limit stay.
        /// </summary>
        public static void PruneUserCertificates(string templateOid, int ageLimit, bool keepValid)
        {
            X509Store store = Enrollment.OpenStore(Enrollment.EnrollmentTarget.MachineStore, OpenFlags.ReadWrite);
            foreach (var subject in Certificates(Enrollment.EnrollmentTarget.MachineStore)
                .Where(c => TemplateOid(c) == templateOid).GroupBy(c => c.Subject))
            {
                foreach (X509Certificate2 old in Newest(subject).Skip(1))
                {
                    if (!keepValid || Judge(old, ageLimit) != CertificateState.Ok)
                    {
                        store.Remove(old);
                    }
                }
            }
            store.Close();
        }

        /// <summary>
        /// Ok when PC/SC has a reader with a card in it.
        /// </summary>
        public static CertificateState CheckCard()
        {
            IntPtr context, card, protocol;
            if (SCardEstablishContext(2, IntPtr.Zero, IntPtr.Zero, out context) != 0)
            {
                return CertificateState.NoReader;
            }
            try
            {
                IntPtr length = IntPtr.Zero;
                if (SCardListReaders(context, null, null, ref length) != 0)
                {
                    return CertificateState.NoReader;
                }
                byte[] readers = new byte[length.ToInt32()];
                SCardListReaders(context, null, readers, ref length);
                string reader = Encoding.ASCII.GetString(readers).Split('\0')[0];
                if (SCardConnect(context, reader, 2, 3, out card, out protocol) != 0)
                {
                    return CertificateState.NoCard;
                }
                SCardDisconnect(card, 0);
                return CertificateState.Ok;
            }
            finally
            {
                SCardReleaseContext(context);
            }
        }

        internal static string TemplateOid(X509Certificate2 certificate)
        {
            X509Extension extension = certificate.Extensions[EnterpriseCA.TemplateExtensionOid];
            return extension == null ? null : ((DerObjectIdentifier)Asn1Sequence.GetInstance(extension.RawData)[0]).Id;
        }

        static CertificateState Judge(X509Certificate2 certificate, int ageLimit)
        {
            if (certificate.NotAfter < DateTime.Now)
            {
                return CertificateState.Expired;
            }
            return ageLimit > 0 && certificate.NotBefore.AddDays(ageLimit) < DateTime.Now ? CertificateState.RenewalRequired : CertificateState.Ok;
        }

        static IEnumerable<X509Certificate2> Certificates(Enrollment.EnrollmentTarget target)
        {
            X509Store store = Enrollment.OpenStore(target, OpenFlags.ReadOnly);
            X509Certificate2[] certificates = store.Certificates.Cast<X509Certificate2>().ToArray();
            store.Close();
            return certificates;
        }

        static IEnumerable<X509Certificate2> Newest(IEnumerable<X509Certificate2> certificates)
        {
            return certificates.OrderByDescending(c => c.NotBefore);
        }

        static string[] Ekus(X509Certificate2 certificate)
        {
            return certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                .SelectMany(e => e.EnhancedKeyUsages.Cast<Oid>()).Select(o => o.Value).ToArray();
        }

        [DllImport("winscard.dll")]
        static extern int SCardEstablishContext(int scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);

        [DllImport("winscard.dll", CharSet = CharSet.Ansi)]
        static extern int SCardListReaders(IntPtr context, string groups, byte[] readers, ref IntPtr length);

        [DllImport("winscard.dll", CharSet = CharSet.Ansi)]
        static extern int SCardConnect(IntPtr context, string reader, int shareMode, int protocols, out IntPtr card, out IntPtr protocol);

        [DllImport("winscard.dll")]
        static extern int SCardDisconnect(IntPtr card, int disposition);

        [DllImport("winscard.dll")]
        static extern int SCardReleaseContext(IntPtr context);
    }
}
