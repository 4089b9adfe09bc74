using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;

namespace CertLib
{
    /// <summary>
    /// What the machine is set to: enabled or not, its BitLocker state and its domain.
    /// </summary>
    public class MachineState
    {
        public enum SystemState
        {
            NotEnabled,
            Ok,
            BitLockerRemediationRequired
        }

        /// <summary>
        /// NotEnabled unless the policy enables the machine; else BitLockerRemediationRequired
        /// until the BitLocker task sequence has completed. Throws on a state that is no DaBitLockerState.
        /// </summary>
        public static SystemState CheckIfEnabled(out Configuration.DaBitLockerState bitLockerState)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Configuration.StateKey))
            {
                string state = key == null ? null : (string)key.GetValue("BitLockerState");
                bitLockerState = (Configuration.DaBitLockerState)Enum.Parse(typeof(Configuration.DaBitLockerState), state ?? "NotStarted");
            }
            using (RegistryKey policy = Registry.LocalMachine.OpenSubKey(Configuration.PolicyKey))
            {
                if (policy == null || (int)policy.GetValue("Enabled", 0) == 0)
                {
                    return SystemState.NotEnabled;
                }
            }
            return bitLockerState == Configuration.DaBitLockerState.Completed ? SystemState.Ok : SystemState.BitLockerRemediationRequired;
        }

        /// <summary>
        /// True when the computer's domain resolves.
        /// </summary>
        public bool CheckDomainConnectivity()
        {
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            try
            {
                return !String.IsNullOrEmpty(domain) && Dns.GetHostAddresses(domain).Length > 0;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
