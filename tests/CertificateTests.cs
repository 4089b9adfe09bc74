using System;
using System.Security.Cryptography.X509Certificates;
using CertLib;
using DALib;
using Xunit;

namespace Tests
{
    public class CertificateTests
    {
        [Fact]
        public void EnrollUserCertificateEnrollsOnce()
        {
            Machine.Reset();
            Machine.Plant("DARequestAgent", 0);
            Assert.Equal(TaskDisposition.TaskContinue, new EnrollUserCertificate().Run().Disposition);
            X509Certificate2 certificate = Assert.Single(Machine.Certificates(Machine.UserEku));
            Assert.Equal("1.3.6.1.4.1.311.21.8.1.1", Machine.TemplateOid(certificate));
            Assert.Equal(TaskDisposition.TaskContinue, new EnrollUserCertificate().Run().Disposition);
            Assert.Equal(certificate.Thumbprint, Assert.Single(Machine.Certificates(Machine.UserEku)).Thumbprint);
        }

        [Fact]
        public void ForceEnrollUserCertificateReplacesTheCertificate()
        {
            Machine.Reset();
            Machine.Plant("DARequestAgent", 0);
            AssertReplaced(new ForceEnrollUserCertificate(), 1);
        }

        [Fact]
        public void EnrollUserCertificateRenewsACertificatePastTheAgeLimitWithoutRACertificate()
        {
            Machine.Reset();
            AssertReplaced(new EnrollUserCertificate(), 200);
        }

        /// <summary>
        /// With a user certificate valid from daysAgo, the task leaves one new user certificate.
        /// </summary>
        static void AssertReplaced(DALibBaseTask task, int daysAgo)
        {
            X509Certificate2 old = Machine.Plant("DAUser", daysAgo);
            Assert.Equal(TaskDisposition.TaskContinue, task.Run().Disposition);
            Assert.NotEqual(old.Thumbprint, Assert.Single(Machine.Certificates(Machine.UserEku)).Thumbprint);
        }

        [Fact]
        public void EnrollUserCertificateStopsWithoutRACertificateOrReader()
        {
            Machine.Reset();
            TaskResult result = new EnrollUserCertificate().Run();
            Assert.Equal(BrivivelLog.EventId.Missing_RA_Certificate_Error, result.EventId);
            Assert.Equal("No RA certificate and no smart card: NoReader", result.Message);
        }

        [Fact]
        public void FindCertByEKUJudgesTheNewestCertificateOfTheUser()
        {
            X509Certificate2 found = null;
            FindCert.CertificateState State()
            {
                found = FindCert.FindCertByEKU(new[] { Machine.UserEku }, Enrollment.EnrollmentTarget.MachineStore, 180, false, true, out FindCert.CertificateState state);
                return state;
            }
            Machine.Reset();
            Machine.Plant("DAUser", 0, "CN=someone else");
            Assert.Equal(FindCert.CertificateState.NotFound, State());
            Assert.Null(found);
            Machine.Plant("DAUser", 400);
            Assert.Equal(FindCert.CertificateState.Expired, State());
            Machine.Plant("DAUser", 200);
            Assert.Equal(FindCert.CertificateState.RenewalRequired, State());
            X509Certificate2 newest = Machine.Plant("DAUser", 1);
            Assert.Equal(FindCert.CertificateState.Ok, State());
            Assert.Equal(newest.Thumbprint, found.Thumbprint);
        }
    }
}
