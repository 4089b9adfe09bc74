/*
 * Tests the certificate service's enrollment tasks and the NAP registry roll-forward and roll-back
 * on the local machine. Tests plant certificates with Machine.Plant and run the service-dependent
 * steps inside Machine.WithService. They then inspect the machine-EKU certificates or the registry
 * value. Run outside WithService, enrollment stops with a connection-refused message.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using BrivivelCertSvc;
using DALib;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        [Fact]
        public void EnrollMachineCertificateEnrollsOnce()
        {
            Machine.Reset();
            Machine.Plant("DAUser", 0);
            Machine.WithService(() =>
            {
                // After Run, exactly one machine-EKU certificate must exist, with the expected
                // template OID.
                Assert.Equal(TaskDisposition.TaskContinue, new EnrollMachineCertificate().Run().Disposition);
                X509Certificate2 certificate = Assert.Single(Machine.Certificates(Machine.MachineEku));
                Assert.Equal("1.3.6.1.4.1.311.21.8.1.2", Machine.TemplateOid(certificate));
                // A later SingleRun must still continue and leave that same certificate, compared
                // by thumbprint, so the second pass neither adds nor replaces one.
                Assert.Equal(TaskDisposition.TaskContinue, new EnrollMachineCertificate().SingleRun().Disposition);
                Assert.Equal(certificate.Thumbprint, Assert.Single(Machine.Certificates(Machine.MachineEku)).Thumbprint);
            });
        }

        [Fact]
        public void ForceEnrollMachineCertificateReplacesTheCertificate()
        {
            Machine.Reset();
            Machine.Plant("DAUser", 0);
            // A DAMachine certificate with this machine's subject is planted first, so the forced
            // task has one to replace.
            X509Certificate2 old = Machine.Plant("DAMachine", 1, "CN=" + Environment.MachineName);
            Machine.WithService(() =>
            {
                Assert.Equal(TaskDisposition.TaskContinue, new ForceEnrollMachineCertificate().Run().Disposition);
            });
            // The check runs after WithService returns: one machine-EKU certificate remains, and
            // its thumbprint differs from the planted one.
            Assert.NotEqual(old.Thumbprint, Assert.Single(Machine.Certificates(Machine.MachineEku)).Thumbprint);
        }

        [Fact]
        public void EnrollMachineCertificateStopsWithoutTheService()
        {
            Machine.Reset();
            Machine.Plant("DAUser", 0);
            // No WithService wraps this call, so the enrollment failure comes back as TaskStop
            // with the formatted message naming DAMachine and the refused connection.
            TaskResult result = new EnrollMachineCertificate().Run();
            Assert.Equal(TaskDisposition.TaskStop, result.Disposition);
            Assert.Equal("Enrollment of the template DAMachine failed: Connection refused", result.Message);
        }

        [Fact]
        public void NapSettingsRollForwardAndBack()
        {
            // IPsecEnforcement under NapKey in HKLM is seeded to 0.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BrivivelCertSvc.BrivivelCertSvc.NapKey))
            {
                key.SetValue("IPsecEnforcement", 0);
            }
            Machine.WithService(() =>
            {
                // RollForwardNapSettings needs no client, while RollBackNapSettings takes a
                // SvcClient that is connected before the call and disconnected after it.
                NapReg.RollForwardNapSettings();
                Assert.Equal(1, Nap());
                SvcClient client = new SvcClient();
                client.Connect();
                NapReg.RollBackNapSettings(client);
                client.Disconnect();
                Assert.Equal(0, Nap());
            });
        }

        /// <summary>
        /// The value is returned boxed, and Assert.Equal compares it with the int literals through
        /// object equality.
        /// </summary>
        static object Nap()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(BrivivelCertSvc.BrivivelCertSvc.NapKey))
            {
                return key.GetValue("IPsecEnforcement");
            }
        }
    }
}
