/*
 * Tests the policy checks and the formatting of failure messages. Each test that runs a check
 * first calls Machine.Reset, with at most one named setting overridden. It then runs
 * EnabledChecks, BitLockerChecks or MachineState.CheckIfEnabled and asserts the returned
 * disposition, event id, message or state.
 */
using System;
using CertLib;
using DALib;
using Xunit;

namespace Tests
{
    public class PolicyTests
    {
        [Fact]
        public void GetStringFillsInTheArguments()
        {
            // The expected text shows the arguments filling the template in order: "DAUser" as the
            // template name and "no CA" as the reason.
            Assert.Equal("Enrollment of the template DAUser failed: no CA",
                BaseStrings.GetString(BaseStrings.DALib_User_Enrollment_Name_FAILED, "DAUser", "no CA"));
        }

        [Fact]
        public void EnabledChecksContinuesWhenPolicyMachineAndUserAreEnabled()
        {
            Machine.Reset();
            TaskResult result = new EnabledChecks().Run();
            Assert.Equal(TaskDisposition.TaskContinue, result.Disposition);
            Assert.Equal(BrivivelLog.EventId.Success, result.EventId);
        }

        [Fact]
        public void EnabledChecksStopsWithoutPolicyOrEnablement()
        {
            // Each Reset overrides a single setting, so each assertion isolates one cause of
            // stopping; for the first two causes only the message is compared.
            Machine.Reset(policy: false);
            Assert.Equal("No group policy is set for this machine.", new EnabledChecks().Run().Message);
            Machine.Reset(enabled: 0);
            Assert.Equal("This machine is not enabled.", new EnabledChecks().Run().Message);
            Machine.Reset(userEnabled: 0);
            TaskResult result = new EnabledChecks().Run();
            Assert.Equal(TaskDisposition.TaskStop, result.Disposition);
            // The expected message is built from Environment.UserName, so it matches whichever
            // account runs the tests.
            Assert.Equal("The user " + Environment.UserName + " is not enabled.", result.Message);
        }

        [Fact]
        public void BitLockerChecksStopsOnlyWhenTheStateCannotBeRead()
        {
            // An in-progress BitLocker state still lets the task continue; the "Unknown" state
            // stops it and reports the Exception event id rather than Success.
            Machine.Reset(bitLockerState: "InProgress");
            Assert.Equal(TaskDisposition.TaskContinue, new BitLockerChecks().Run().Disposition);
            Machine.Reset(bitLockerState: "Unknown");
            TaskResult result = new BitLockerChecks().Run();
            Assert.Equal(TaskDisposition.TaskStop, result.Disposition);
            Assert.Equal(BrivivelLog.EventId.Exception, result.EventId);
        }

        [Fact]
        public void CheckIfEnabledGivesTheMachineState()
        {
            Configuration.DaBitLockerState state;
            Machine.Reset(enabled: 0);
            // CheckIfEnabled returns the overall state and passes the BitLocker state back through
            // its out parameter.
            Assert.Equal(MachineState.SystemState.NotEnabled, MachineState.CheckIfEnabled(out state));
            // InProgress, which BitLockerChecks lets continue, makes CheckIfEnabled report
            // BitLockerRemediationRequired, and the out value is the matching enum member.
            Machine.Reset(bitLockerState: "InProgress");
            Assert.Equal(MachineState.SystemState.BitLockerRemediationRequired, MachineState.CheckIfEnabled(out state));
            Assert.Equal(Configuration.DaBitLockerState.InProgress, state);
            Machine.Reset();
            Assert.Equal(MachineState.SystemState.Ok, MachineState.CheckIfEnabled(out state));
        }
    }
}
