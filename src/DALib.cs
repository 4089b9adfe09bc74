/*
 * Defines a client for a certificate service reached over .NET Remoting IPC, and a set of tasks
 * derived from DALibBaseTask. The tasks check whether the machine and user are enabled, check
 * BitLocker state, and enroll user and machine certificates. Each task takes its TaskName and
 * TaskDescription from BaseStrings.GetString and implements DoTask, which ends with
 * EndTaskContinue on success or EndTaskStop with an event id and a localized message. User
 * enrollment calls FindCert and Enrollment in-process, while the machine tasks and NapReg go
 * through SvcClient, whose certsvcIf proxy exists only after Connect. Each enrollment task first
 * calls CertLib.Configuration.ReadPolicy, which supplies the templates, EKUs, OIDs and age limit
 * it uses.
 */
using CertLib;
using BrivivelCertSvc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Net;
using System.Management;
using System.Security.Principal;
using EventId = CertLib.BrivivelLog.EventId;

namespace DALib
{
    /// <summary>
    /// Holds one IPC client channel and the remote proxy obtained through it. Connect registers the
    /// channel and sets certsvcIf, and Disconnect unregisters that same channel.
    /// </summary>
    public class SvcClient
    {
        /// <summary>
        /// Kept so Disconnect can unregister the exact channel instance that Connect registered; it
        /// is null before Connect and after Disconnect.
        /// </summary>
        private IpcClientChannel chan;
        /// <summary>
        /// Proxy for the remote Interfaces object at the service's ChannelId URL; it stays null
        /// until Connect gets past Activator.GetObject, and every member call on it crosses the IPC
        /// channel.
        /// </summary>
        public Interfaces certsvcIf;

        /// <summary>
        /// Returns true once the channel is registered and the proxy built, and false if any step
        /// throws, with only the exception message written to the console. Activator.GetObject
        /// sends nothing to the server, so true does not prove the service is reachable; an
        /// unreachable service surfaces on the first call through certsvcIf.
        /// </summary>
        public Boolean Connect()
        {
            BinaryClientFormatterSinkProvider clientProv = new BinaryClientFormatterSinkProvider();
            IDictionary props = new System.Collections.Hashtable();
            // A fresh GUID per instance gives each channel a unique name, because ChannelServices
            // refuses to register a second channel under a name already in use.
            props["name"] = Guid.NewGuid().ToString();
            // Secure mode with the process's default credentials and Impersonation level lets the
            // service see, and act as, the calling user.
            props["secure"] = true;
            props["credentials"] = CredentialCache.DefaultCredentials;
            props["tokenImpersonationLevel"] = TokenImpersonationLevel.Impersonation;
            props["typeFilterLevel"] = TypeFilterLevel.Full; // must be or cannot receive objects;

            try
            {
                chan = new IpcClientChannel(props, clientProv);
                // The second argument is ensureSecurity: it is true on the .NET Framework and
                // false on Mono, which is detected by whether the Mono.Runtime type can be
                // resolved.
                ChannelServices.RegisterChannel(chan, Type.GetType("Mono.Runtime") == null);
                // Only builds a transparent proxy for the ChannelId URL; no message reaches the
                // service until a member of certsvcIf is invoked.
                certsvcIf = (Interfaces)Activator.GetObject(
                typeof(Interfaces),
                          BrivivelCertSvc.BrivivelCertSvc.ChannelId
                );
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unregisters the channel and clears the field; a call before Connect, or a second call,
        /// finds chan null and skips unregistration.
        /// </summary>
        public void Disconnect()
        {
            if (chan != null)
            {
                ChannelServices.UnregisterChannel(chan);
            }
            chan = null;
        }
    }

    /// <summary>
    /// Makes sure a valid certificate matching the user template EKU exists, renewing an existing
    /// one or enrolling a new one with the help of an RA certificate or smart card.
    /// </summary>
    public class EnrollUserCertificate : DALibBaseTask
    {
        public override string TaskName
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name);
            }
        }

        public override string TaskDescription
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Description);
            }
        }
        /// <summary>
        /// There are three outcomes: an Ok certificate ends the task with no enrollment;
        /// RenewalRequired renews that certificate after a domain check; every other state needs an
        /// RA certificate or card plus domain connectivity, then enrolls afresh. A renewal or
        /// enrollment is followed by pruning older certificates of the template.
        /// </summary>
        protected override TaskResult DoTask()
        {
            FindCert.CertificateState state;

            CertLib.Configuration policy;
            policy = new CertLib.Configuration();

            string reason = null;
            // Loads the policy values that every later step in this method reads: template names,
            // EKUs, template OID and age limit.
            policy.ReadPolicy();

            // check for the existance of a valid user certificate
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;
            // The search covers the machine store with the configured age limit, and its out
            // state, not the returned certificate, chooses the branch below; the certificate
            // itself is used only when renewal is needed.
            certificate =
                FindCert.FindCertByEKU(
                    policy.UserCertificateTemplateEKU,
                    Enrollment.EnrollmentTarget.MachineStore,
                    policy.CertificateAgeLimit,
                    false,
                    true,
                    out state);

            // if we have a user certificate and it's valid, there is nothing to do
            if (state == FindCert.CertificateState.Ok)
            {
                return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_OK));
            }
            else if (state == FindCert.CertificateState.RenewalRequired)
            {
                // m_State is inherited from DALibBaseTask; failing this check stops the whole task
                // and never falls through to fresh enrollment.
                if (!m_State.CheckDomainConnectivity())
                {
                    return EndTaskStop(EventId.DALib_Enrollement_Error, BaseStrings.GetString(BaseStrings.DALib_Enrollment_No_Domain));
                }
                // _Renew sets reason when it fails, and the failure message embeds both the
                // template name and that reason.
                if (!Enrollment._Renew(certificate, Enrollment.EnrollmentTarget.MachineStore, out reason))
                {
                    return EndTaskStop(EventId.User_Certificate_Enrollment_Error, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_FAILED, policy.UserCertificateTemplate, reason));
                }

                // Pruning is keyed by the template OID and reuses the age limit from the search,
                // and runs only after a successful renewal.
                FindCert.PruneUserCertificates(policy.UserCertificateTemplateOID, policy.CertificateAgeLimit, false);
                return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_OK));
            }

            // is there an RA certificate? 
            System.Security.Cryptography.X509Certificates.X509Certificate2 raCert;
            // Any state other than Ok or RenewalRequired reaches this point. The RA search passes
            // age limit 0 and the opposite pair of flags, and it overwrites state with the RA
            // certificate's own state.
            raCert = FindCert.FindCertByEKU(policy.RACertificateEkus, Enrollment.EnrollmentTarget.MachineStore, 0, true, false, out state);
            // if there is no RA certificate, attempt to find the card reader and see if it's there
            if (raCert == null)
            {
                // The card check result replaces state only when no RA certificate was returned,
                // so the test below judges whichever source was used.
                state = FindCert.CheckCard();
            }
            // Relies on the ordering of CertificateState: any value declared before Ok means
            // failure. The state's name goes into the message so the log shows which state blocked
            // enrollment.
            if (state < FindCert.CertificateState.Ok)
            {
                return EndTaskStop(EventId.Missing_RA_Certificate_Error, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_MISSING_RA_Certificate, state.ToString()));
            }

            if (!m_State.CheckDomainConnectivity())
            {
                return EndTaskStop(EventId.DALib_Enrollement_Error, BaseStrings.GetString(BaseStrings.DALib_Enrollment_No_Domain));
            }
            // Enrolls against the user template in the machine store, passing the RA EKUs; reason
            // carries the failure text into the message below.
            if (!Enrollment._Enroll(policy.UserCertificateTemplate, Enrollment.EnrollmentTarget.MachineStore, policy.RACertificateEkus, true, out reason))
            {

                return EndTaskStop(EventId.User_Certificate_Enrollment_Error, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_FAILED, policy.UserCertificateTemplate, reason));
            }

            // Runs only after a successful enrollment, with the same OID and age limit as the
            // renewal path.
            FindCert.PruneUserCertificates(policy.UserCertificateTemplateOID, policy.CertificateAgeLimit, false);

            return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_OK));
        }
    }

    /// <summary>
    /// Delegates the machine certificate check, enrollment and pruning to the remote service,
    /// identifying the local certificate by thumbprint.
    /// </summary>
    public class EnrollMachineCertificate : DALibBaseTask
    {
        public override string TaskName
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Name);
            }
        }

        public override string TaskDescription
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Description);
            }
        }

        /// <summary>
        /// Lets callers outside the class hierarchy run the protected DoTask directly; its
        /// TaskResult is returned unchanged.
        /// </summary>
        public TaskResult SingleRun()
        {
            return DoTask();
        }
        /// <summary>
        /// Finds the local certificate for the user template EKU and sends its thumbprint to the
        /// service, which reports the machine certificate state. When that state is below Ok, the
        /// service enrolls and then prunes. Any exception thrown inside the try, local or remote,
        /// becomes EndTaskStop with the exception message.
        /// </summary>
        protected override TaskResult DoTask()
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = null;
            FindCert.CertificateState state;

            SvcClient client = new SvcClient();
            CertLib.Configuration policy;
            policy = new CertLib.Configuration();

            policy.ReadPolicy();
            try
            {
                // The out state is not consulted here; only the returned certificate's Thumbprint
                // is passed on to the service.
                certificate =
                    FindCert.FindCertByEKU(
                        policy.UserCertificateTemplateEKU,
                        Enrollment.EnrollmentTarget.MachineStore,
                        policy.CertificateAgeLimit,
                        false,
                        true,
                        out state);

                // A failed Connect leaves certsvcIf null on this new client, so the next call
                // throws and the catch below turns it into a task stop.
                client.Connect();
                // check for the existance of a valid computer certificate

                FindCert.CertificateState result = client.certsvcIf.CheckMachineCertificate(certificate.Thumbprint);

                // Uses the same ordering convention as the user task: Ok and any later state skip
                // enrollment and the task continues.
                if (result < FindCert.CertificateState.Ok)
                {
                    if (!m_State.CheckDomainConnectivity())
                    {
                        return EndTaskStop(EventId.DALib_Enrollement_Error, BaseStrings.GetString(BaseStrings.DALib_Enrollment_No_Domain));
                    }
                    // Enrollment and pruning run in the service process; pruning is reached only
                    // if EnrollMachineCertificate returns without throwing.
                    client.certsvcIf.EnrollMachineCertificate(policy.MachineCertificateTemplate, certificate.Thumbprint);
                    client.certsvcIf.PruneMachineCertificates(policy.MachineCertificateTemplateOID, policy.CertificateAgeLimit, false);
                }
            }
            catch (Exception err)
            {
                // some darn exception
                return EndTaskStop(EventId.Machine_Certificate_Enrollment_Error, BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Name_FAILED, policy.MachineCertificateTemplate, err.Message));
            }

            // Reached both when the existing machine certificate was acceptable and after a remote
            // enrollment and prune.
            return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Name_OK));
        }
    }

    /// <summary>
    /// Follows the fresh-enrollment path of EnrollUserCertificate but skips the
    /// existing-certificate lookup and the domain connectivity check. It enrolls whenever an RA
    /// certificate or card is present.
    /// </summary>
    public class ForceEnrollUserCertificate : DALibBaseTask
    {
        public override string TaskName
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name);
            }
        }

        public override string TaskDescription
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Description);
            }
        }
        protected override TaskResult DoTask()
        {
            FindCert.CertificateState state;

            CertLib.Configuration policy;
            policy = new CertLib.Configuration();

            string reason = null;
            policy.ReadPolicy();

            // is there an RA certificate? 
            System.Security.Cryptography.X509Certificates.X509Certificate2 raCert;
            // Same RA lookup as the regular user task: age limit 0, and state is overwritten with
            // the RA certificate's state.
            raCert = FindCert.FindCertByEKU(policy.RACertificateEkus, Enrollment.EnrollmentTarget.MachineStore, 0, true, false, out state);
            // if there is no RA certificate, attempt to find the card reader and see if it's there
            if (raCert == null)
            {
                state = FindCert.CheckCard();
            }
            // States declared before Ok stop the task, and the state name is included in the
            // message.
            if (state < FindCert.CertificateState.Ok)
            {
                return EndTaskStop(EventId.Missing_RA_Certificate_Error, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_MISSING_RA_Certificate, state.ToString()));
            }

            // Enrollment runs even when a valid user certificate already exists, because no prior
            // search is made.
            if (!Enrollment._Enroll(policy.UserCertificateTemplate, Enrollment.EnrollmentTarget.MachineStore, policy.RACertificateEkus, true, out reason))
            {

                return EndTaskStop(EventId.User_Certificate_Enrollment_Error, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_FAILED, policy.UserCertificateTemplate, reason));
            }

            // Pruning runs only after a successful enrollment.
            FindCert.PruneUserCertificates(policy.UserCertificateTemplateOID, policy.CertificateAgeLimit, false);

            return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_OK));
        }
    }

    /// <summary>
    /// Like EnrollMachineCertificate but without CheckMachineCertificate or a domain check. It
    /// always asks the service to enroll and prune for the local certificate's thumbprint.
    /// </summary>
    public class ForceEnrollMachineCertificate : DALibBaseTask
    {
        public override string TaskName
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Name);
            }
        }

        public override string TaskDescription
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Description);
            }
        }

        public TaskResult SingleRun()
        {
            return DoTask();
        }
        protected override TaskResult DoTask()
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = null;
            FindCert.CertificateState state;

            SvcClient client = new SvcClient();
            CertLib.Configuration policy;
            policy = new CertLib.Configuration();

            policy.ReadPolicy();
            try
            {
                // Only the returned certificate's Thumbprint is used; the out state is ignored.
                certificate =
                    FindCert.FindCertByEKU(
                        policy.UserCertificateTemplateEKU,
                        Enrollment.EnrollmentTarget.MachineStore,
                        policy.CertificateAgeLimit,
                        false,
                        true,
                        out state);

                // A failed Connect leaves certsvcIf null, so the enrollment call throws and is
                // reported through the catch below.
                client.Connect();

                // Pruning is reached only if the remote enrollment returns without throwing.
                client.certsvcIf.EnrollMachineCertificate(policy.MachineCertificateTemplate, certificate.Thumbprint);
                client.certsvcIf.PruneMachineCertificates(policy.MachineCertificateTemplateOID, policy.CertificateAgeLimit, false);
            }
            catch (Exception err)
            {
                // some darn exception
                return EndTaskStop(EventId.Machine_Certificate_Enrollment_Error, BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Name_FAILED, policy.MachineCertificateTemplate, err.Message));
            }

            return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_Machine_Enrollment_Name_OK));
        }
    }

    /// <summary>
    /// Gates the rest of the process with ordered checks: the user must be a domain user, group
    /// policy must exist, the system must be enabled, and the user must be enabled. The first
    /// failure stops the task.
    /// </summary>
    public class EnabledChecks : DALibBaseTask
    {
        public override string TaskName
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_Enabled_Check_Name);
            }
        }

        public override string TaskDescription
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_Enabled_Check_Description);
            }
        }
        /// <summary>
        /// Every check either returns EndTaskStop or passes. Only passing all of them reaches
        /// EndTaskContinue, and any exception becomes an EventId.Exception stop.
        /// </summary>
        protected override TaskResult DoTask()
        {
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                string[] userPieces = user.Name.Split('\\');
                if (String.Equals(userPieces[0], Environment.MachineName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return EndTaskStop(EventId.User_Enablement_Error,
                                                    BaseStrings.GetString(BaseStrings.DALib_Enabled_Not_Domain_User));
                }
                // Checked before any other configuration is read, so a machine without the group
                // policy stops with its own message.
                if (!CertLib.Configuration.HasPolicy())
                {
                    return EndTaskStop(EventId.Missing_Group_Policy_Error,
                                                    BaseStrings.GetString(BaseStrings.DALIB_NO_GROUP_POLICY));
                }
                Configuration.DaBitLockerState bitLockerTaskSequenceState;
                // verify that the entire stack is enabled or not (eg, verify00 policy)
                MachineState.SystemState systemState = MachineState.CheckIfEnabled(out bitLockerTaskSequenceState);
                // Only the returned system state selects the branch here.
                switch (systemState)
                {
                    // NotEnabled is the only system state that stops the task at this point.
                    case MachineState.SystemState.NotEnabled:
                        {
                            // stop everything.  the system is disabled
                            // or whatnot and not every enabled
                            return EndTaskStop(EventId.User_Enablement_Error,
                                                            BaseStrings.GetString(BaseStrings.DALIB_NOT_ENABLED));
                        }

                    case MachineState.SystemState.Ok:
                    case MachineState.SystemState.BitLockerRemediationRequired:
                    // Ok, BitLockerRemediationRequired and any other value all share the user
                    // enable check below.
                    default:
                        {
                            // okay the system is okay
                            // If system is okay or bitlocker remediation 
                            // needed, then proceed.
                            // check if the user has enabled or is enabling 
                            // DAbootstrap
                            if (!Configuration.GetUserEnableState())
                            {
                                // the user is not enabled, do not configure
                                // themsef or proceed from here
                                return EndTaskStop(EventId.User_Enablement_Error,
                                                                BaseStrings.GetString(BaseStrings.DALIB_USER_NOT_ENABLED,
                                                                user.Name));
                            }
                            // Leaves the switch and the try, falling through to the success result
                            // at the end of the method.
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                string exception;
                // When the exception wraps another, the inner exception's message and stack trace
                // are reported instead of the outer ones, joined by a newline.
                exception = string.Format("{0}\n{1}", e.InnerException != null ? e.InnerException.Message : e.Message, e.InnerException != null ? e.InnerException.StackTrace : e.StackTrace);
                return EndTaskStop(EventId.Exception,
                                                BaseStrings.GetString(BaseStrings.DALIB_EXCEPTION,
                                                exception));
            }

            return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_Enabled_Check_Name_OK));
        }
    }

    /// <summary>
    /// A task to verify BitLocker and TPM status
    /// </summary>
    public class BitLockerChecks : DALibBaseTask
    {
        #region Task overrides
        public override string TaskName
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_BitLocker_Check_Name);
            }
        }

        public override string TaskDescription
        {
            get
            {
                return BaseStrings.GetString(BaseStrings.DALib_BitLocker_Check_Description);
            }
        }
        #endregion

        /// <summary>
        /// Perform all of the necessary checks to ensure that the necessary prerequisites for our dabootstrap
        /// installation are in place.
        /// Only if they are and we know that we're going to go ahead and finish, will we set the task outcome to
        /// "continue".
        /// </summary>
        /// <returns>Success only if these requirements are in place, otherwise TaskStop is returned</returns>
        protected override TaskResult DoTask()
        {
            try
            {
                CertLib.Configuration.DaBitLockerState bitLockerTaskSequenceState;
                // Neither the return value nor the out state is examined; the task stops only if
                // CheckIfEnabled throws, and otherwise continues.
                MachineState.CheckIfEnabled(out bitLockerTaskSequenceState);
            }
            catch (Exception e)
            {
                string exception;
                // Inner exception details win over outer ones when present, as in EnabledChecks.
                exception = string.Format("{0}\n{1}", e.InnerException != null ? e.InnerException.Message : e.Message, e.InnerException != null ? e.InnerException.StackTrace : e.StackTrace);
                // we throw an exception. that should halt the install
                return EndTaskStop(EventId.Exception, 
                                                BaseStrings.GetString(BaseStrings.DALIB_EXCEPTION, exception));
            }
            
            // all of these things are pretty much dependent on the BitLocker
            // topics.
            return EndTaskContinue(EventId.Success, BaseStrings.GetString(BaseStrings.DALib_BitLocker_Check_OK));
        }
    }

    /// <summary>
    /// Static helpers that forward NAP settings roll-forward and roll-back to the remote service.
    /// </summary>
    public class NapReg
    {
        /// <summary>
        /// Owns its client for the duration of one call: connect, call, then disconnect. An
        /// exception from the remote call propagates to the caller.
        /// </summary>
        public static void RollForwardNapSettings()
        {
            SvcClient client = new SvcClient();
            client.Connect();
            client.certsvcIf.RollForwardNapSettings();
            client.Disconnect();
        }

        /// <summary>
        /// Uses a client the caller supplies. It must already be connected, since certsvcIf is set
        /// only by Connect, and the caller keeps ownership, including disconnecting it.
        /// </summary>
        public static void RollBackNapSettings(SvcClient client)
        {
            client.certsvcIf.RollBackNapSettings();
        }
    }

    /// <summary>
    /// The task result code is used to show the progress of the tasks
    /// </summary>
    public class TaskResultCode
    {
        /// <summary>
        /// Task result codes, reserved from 15,000 upward.
        /// These represent the results that the tasks may get into
        /// </summary>
        // From AppEngine
        public static int AppEngineCloseForm = 15100;
        /// <summary>
        /// Codes step by 100 within each group, and each group restarts at 15100. So 15100 is
        /// shared by AppEngineCloseForm, RACertificateFoundAndValid and MbtGeneralExceptionFound,
        /// and a code is unique only within its group.
        /// </summary>
        public static int AppUniqueInstanceCheck = 15200;
        public static int AppUniqueInstanceCheckNotOnlyInstance = 15300;

        // From ApplicationRACertificateTask
        public static int RACertificateFoundAndValid = 15100;

        // From ApplicationMBTTask
        public static int MbtGeneralExceptionFound = 15100;
        public static int MbtGeneralExceptionRequiresUserInteraction = 15200;
        public static int MbtGeneralExceptionCheckCancelled = 15300;
        public static int MbtGeneralExceptionCreated = 15400;
    } // class TaskResultCode


    /// <summary>
    /// Constatnt strings used through out the library.  This class is designed to allow localization
    /// to happen easily.  Each constant is the name of a resource in the library's resource file;
    /// parameterized resources are filled in by GetString.
    /// </summary>
    public class BaseStrings
    {
        /// <summary>
        /// Utility function to get a string from the library's resources.
        /// Optional args are provided to fill in any parameters that might be needed, e.g {0} ...
        /// </summary>
        /// <param name="name">The name of the Resource</param>
        /// <param name="args">Optional parameters</param>
        /// <returns>The string</returns>
        public static string GetString(string name, params Object[] args)
        {
            // Empty is only the starting value; both branches below assign the result.
            string resource = String.Empty;
            // A new ResourceManager is built on every call over the DALib.Resource1 resources
            // embedded in this assembly.
            System.Resources.ResourceManager resourceMgr = new System.Resources.ResourceManager("DALib.Resource1",
                    Assembly.GetExecutingAssembly());
            // InvariantCulture makes the lookup return the neutral resources rather than the
            // user's UI culture. It also serves as the format provider for the placeholders.
            System.Globalization.CultureInfo cultureInfo = CultureInfo.InvariantCulture;
            // Add in any arguments that may have been passed
            if ((args != null) && (args.Length > 0))
            {
                string unformattedString;
                // A missing name yields null, which is replaced by an empty format string below.
                // The formatted result is then empty and the args are silently dropped.
                unformattedString = resourceMgr.GetString(name, cultureInfo);
                // In case the name not found, return an empty string
                unformattedString = (!String.IsNullOrEmpty(unformattedString)) ? unformattedString : String.Empty;

                // Fills {0}, {1} and so on from args. For example,
                // DALib_User_Enrollment_Name_FAILED with a template name and a reason places them
                // in that order. String.Format throws FormatException if the resource refers to
                // more placeholders than there are args.
                resource = String.Format(cultureInfo, unformattedString, args);
            }
            else
            {
                // With no args, no formatting happens: braces in the resource come back literally,
                // and a missing name returns null rather than the empty string the other branch
                // produces.
                resource = resourceMgr.GetString(name, cultureInfo);
            }
            return resource;
        }

        /// <summary>
        /// The Application has detected another instance of the application running. Only one instance
        /// can run at a time
        /// </summary>
        public static string DALib_Single_App_Instance = "DALib_Single_App_Instance";

        /// <summary>
        /// The Smart Card is enrolling for an RA certificate if needed
        /// </summary>
        public static string DALib_RA_Enrollment_Description = "DALib_RA_Enrollment_Description";

        /// <summary>
        /// Name of the Enrollment task
        /// </summary>
        public static string DALib_RA_Enrollment_Name = "DALib_RA_Enrollment_Name";

        /// <summary>
        /// Name of the Enrollment do task message
        /// </summary>
        public static string DALib_RA_Enrollment_Do_Task = "DALib_RA_Enrollment_Do_Task";

        /// <summary>
        /// Each key's value equals its own name and is passed to GetString as the resource name, so
        /// renaming a value requires renaming the matching resource entry.
        /// </summary>
        public static string DALib_User_Enrollment_MISSING_RA_Certificate_Cancelled = "DALib_User_Enrollment_MISSING_RA_Certificate_Cancelled";

        public static string DALib_Enabled_Check_Description = "DALib_Enabled_Check_Description";
        public static string DALib_Enabled_Check_Name = "DALib_Enabled_Check_Name";
        public static string DALib_Enabled_Check_Name_OK = "DALib_Enabled_Check_Name_OK";
        public static string DALib_Enabled_Check_Name_Failed_No_Bitlocker = "DALib_Enabled_Check_Name_Failed_No_Bitlocker";
        public static string DALib_Enabled_Check_Name_Failed_No_Hibernate = "DALib_Enabled_Check_Name_Failed_No_Hibernate";
        public static string DALib_Enabled_Not_Domain_User = "DALib_Enabled_Not_Domain_User";
        // BitLocker/TPM Checks
        public static string DALib_BitLocker_Check_Description = "DALib_BitLocker_Check_Description";
        public static string DALib_BitLocker_Check_Name = "DALib_BitLocker_Check_Name";
        public static string DALib_BitLocker_Check_OK = "DALib_BitLocker_Check_OK";

        // Process Errors
        public static string DALib_Enrollment_No_Domain = "DALib_Enrollment_No_Domain";

        // User Enrollment Task
        public static string DALib_User_Enrollment_Description = "DALib_User_Enrollment_Description";
        public static string DALib_User_Enrollment_Name = "DALib_User_Enrollment_Name";
        public static string DALib_User_Enrollment_Name_OK = "DALib_User_Enrollment_Name_OK";
        public static string DALib_User_Enrollment_Name_FAILED = "DALib_User_Enrollment_Name_FAILED";

        // Machine Enrollment Task
        public static string DALib_Machine_Enrollment_Description = "DALib_Machine_Enrollment_Description";
        public static string DALib_Machine_Enrollment_Name = "DALib_Machine_Enrollment_Name";
        public static string DALib_Machine_Enrollment_Name_OK = "DALib_Machine_Enrollment_Name_OK";
        public static string DALib_Machine_Enrollment_Name_FAILED = "DALib_Machine_Enrollment_Name_FAILED";

        public static string DALib_User_Enrollment_RA_Certificate = "DALib_User_Enrollment_RA_Certificate";
        public static string DALib_User_Enrollment_MISSING_RA_Certificate = "DALib_User_Enrollment_MISSING_RA_Certificate";

        public static string DALIB_Insert_Smartcard = "DALIB_Insert_Smartcard";
        public static string DALIB_Waiting_Smartcard = "DALIB_Waiting_Smartcard";
        public static string DALIB_No_Certificate_Found = "DALIB_No_Certificate_Found";

        public static string DALIB_NOT_ENABLED = "DALIB_NOT_ENABLED";
        public static string DALIB_USER_NOT_ENABLED = "DALIB_USER_NOT_ENABLED";
        public static string DALIB_MISSING_CONFIGURATION = "DALIB_MISSING_CONFIGURATION";
        public static string DALIB_NO_GROUP_POLICY = "DALIB_NO_GROUP_POLICY";

        public static string DALIB_EXCEPTION = "DALIB_EXCEPTION";

        /// <summary>
        /// Keys for window titles, step labels and button texts, looked up the same way through
        /// GetString.
        /// </summary>
        public static string BitLockerTitle = "BitLockerTitle";
        public static string BitLockerSubTitle = "BitLockerSubTitle";
        public static string BitLockerContentText = "BitLockerContentText";
        public static string TpmFirmwareSubTitle = "TpmFirmwareSubTitle";
        public static string SetupTitle = "SetupTitle";
        public static string SetupSubTitle = "SetupSubTitle";
        public static string WelcomeStep = "WelcomeStep";
        public static string BitLockerStep = "BitLockerStep";
        public static string SetupStep = "SetupStep";
        public static string CompletionStep = "CompletionStep";
        public static string WelcomeText = "WelcomeText";
        public static string WelcomeSubHeader1 = "WelcomeSubHeader1";
        public static string CompletedTaskLabelFormat = "CompletedTaskLabelFormat";
        public static string AppInstanceAlreadyRunning = "AppInstanceAlreadyRunning";
        public static string CompletionWindowTitle = "CompletionWindowTitle";
        public static string WelcomeStepText = "WelcomeStepText";
        public static string BitLockerSetupStepText = "BitLockerSetupStepText";
        public static string CompletionSetupStepText = "CompletionSetupStepText";
        public static string SetupCompleteTitle = "SetupCompleteTitle";
        public static string WelcomeWindowContent = "WelcomeWindowContent";
        public static string CompletionWindowContent = "CompletionWindowContent";
        public static string WelcomeWindowFinishButton = "WelcomeWindowFinishButton";
        public static string MoreInformationInEventLogFormat = "MoreInformationInEventLogFormat";
        public static string TaskEndedPrematurely = "TaskEndedPrematurely";
        public static string ExecutionWillNotContinue = "ExecutionWillNotContinue";
        public static string PostponeButtonContent = "PostponeButtonContent";
        public static string CompletedSuccessfully = "CompletedSuccessfully";
        public static string EventFormat = "EventFormat";

    }


    /// <summary>
    /// The dispositions a task may end with.
    /// </summary>
    public enum TaskDisposition
    {
        TaskContinue,
        TaskStop,
        TaskRebootRequired
    };
} // DALib namespace
