/*
 * Checks the client service methods isalive, upgradeclient, getclientsysteminfo and
 * getcyberprotectdetails, and the commercial edition's helper, by calling them through
 * TestAgent.Methods.CallServiceMethod rather than over HTTP. Expected values such as the service
 * tag, versions and WMI readings come from the shared TestAgent.Data machine data. Tests that
 * change that data (the scan time, the TPM presence, the antivirus list) put it back in a finally
 * block, so later tests see the original values.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.ProjectHelper;
using Torritix.SupportAssist.Client.StandIn;
using Xunit;

namespace Esupport.Tests
{
    public class ClientJobTests
    {
        /// <summary>
        /// Builds the argument dictionary from pairs; a key given twice makes ToDictionary throw,
        /// so each key may appear only once.
        /// </summary>
        private static Dictionary<string, string> Args(params (string Key, string Value)[] pairs) => pairs.ToDictionary(p => p.Key, p => p.Value);

        /// <summary>
        /// A null argument dictionary becomes an empty one. IsAssignableFrom fails the test unless
        /// the answer is an ESupportServiceResponse or a derived type, which lets tests read
        /// success and data from any method.
        /// </summary>
        private static ESupportServiceResponse Call(string method, Dictionary<string, string> arguments = null) =>
            Assert.IsAssignableFrom<ESupportServiceResponse>(TestAgent.Methods.CallServiceMethod("clientservice", method, arguments ?? new Dictionary<string, string>()));

        [Fact]
        public void IsAliveAnswersWithTheEditionsClientVersionAndType()
        {
            var response = Assert.IsType<EsupportIsAliveServiceResponse>(TestAgent.Methods.CallServiceMethod("clientservice", "isalive", new Dictionary<string, string>()));

            Assert.True(response.isAlive);
            Assert.True(response.success);
            Assert.Equal("10.0.58.0", response.clientVersion);
            Assert.Equal("SAConsumer", response.Type);
            Assert.Equal("7QK2XW3", response.serviceTag);
            Assert.Equal(TestAgent.Data.DeviceDetails.OperatingSystem, response.OSName);
            Assert.Equal(TestAgent.Data.DeviceDetails.OSVersion, response.OSVersion);
            // The expected admin flag is true only when the tests run as root, so this assertion
            // follows whichever account runs them.
            Assert.Equal(Environment.UserName == "root", response.IsAdmin);
        }

        [Fact]
        public void CommercialEditionReportsItsVersionAndAllowsOnlyIsAlive()
        {
            var helper = new CommercialHelper();

            Assert.Equal(Tuple.Create("20.0.20.0", "SAComm"), helper.PopulateClientVersionAndType());
            Assert.True(helper.CanExecuteESupportAssistRequest("clientservice_isalive"));
            Assert.False(helper.CanExecuteESupportAssistRequest("clientservice_upgradeclient"));
            Assert.False(helper.CanExecuteESupportAssistRequest("clientservice_getclientsysteminfo"));
        }

        [Fact]
        public void UpgradeClientLaunchesTheInstallerWithEsupport()
        {
            string installer = FolderPath.GetExecutableFilePath(EFeaurePath.SA_Installer, TestAgent.Data.InstallDetails.InstallBinDir);
            string marker = installer + ".args";
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            // Writes a shell script at the installer's path that saves its arguments in a marker
            // file, and makes it executable by its owner so the plug-in can start it.
            File.WriteAllText(installer, $"#!/bin/sh\necho \"$@\" > '{marker}'\n");
            File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            try
            {
                var response = Call("upgradeclient");

                Assert.True(response.success);
                Assert.Equal(true, response.data);
                // The test does not assume the script has finished when the call returns; it polls
                // for up to 10 s until the marker holds exactly esupport.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(marker) && File.ReadAllText(marker).Trim() == "esupport", TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Both files are removed even when the test fails, because
                // UpgradeClientWithoutTheInstallerLaunchesNothing depends on no installer being
                // present.
                File.Delete(installer);
                File.Delete(marker);
            }
        }

        [Fact]
        public void UpgradeClientWithoutTheInstallerLaunchesNothing()
        {
            var response = Call("upgradeclient");

            // Nothing exists at the installer path here, so both success and data are false.
            Assert.False(response.success);
            Assert.Equal(false, response.data);
        }

        [Fact]
        public void ClientSystemInfoWithEveryFlagReadsWmiAlertsAndSignsTheTag()
        {
            long savedScanTime = TestAgent.Data.LastHwScanTime;
            TestAgent.Data.LastHwScanTime = 1765400000;
            EsupportClientSysInfoServiceResponse response;
            try
            {
                response = Assert.IsType<EsupportClientSysInfoServiceResponse>(Call("getclientsysteminfo",
                    Args(("includeServiceTag", "TRUE"), ("includeHealthInfo", "True"), ("includeCurrentsystemConfig", "true"))));
            }
            finally
            {
                TestAgent.Data.LastHwScanTime = savedScanTime;
            }

            Assert.True(response.success);
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1765400000).LocalDateTime.ToString(), response.LastDiagScanRunTime);
            var info = Assert.IsType<ClientSystemInformation>(response.data);
            Assert.Equal("7QK2XW3", info.serviceTagData.serviceTag);
            Assert.Equal("8GB", info.systemInformation.freeMemory);
            Assert.Equal("TX-14 Notebook", info.systemInformation.computerSystem.model);
            Assert.Equal("1.18.2", info.currentSystemConfiguration.bios.biosVersion);
            Assert.Equal("Windows 11 Pro", info.currentSystemConfiguration.operatingSystem.caption);
            Assert.Equal("C:", Assert.Single(info.currentSystemConfiguration.logicalDisks).name);
            Assert.Equal("WT64A", info.OSCode);
            // Two alerts are expected: the first has an error code but no component, and the
            // second has a component but no error code.
            Assert.Equal(new[] { "2000-0141", null }, info.hardwareAlerts.Select(a => a.ErrorCode));
            Assert.Equal(new[] { null, "Battery" }, info.hardwareAlerts.Select(a => a.Component));
            var tpm = (TpmHelper)TestAgent.Agent.GetInternalPlugin(typeof(ITpmHelper));
            // The signed text is the response's TimeStamp, a colon and the service tag, and it is
            // verified with the agent's own TpmHelper instance.
            Assert.True(tpm.Verify(info.TimeStamp + ":7QK2XW3", info.SignedTag));
        }

        [Fact]
        public void ClientSystemInfoFlagsOffOrNotTrueLeaveTheirPartsOut()
        {
            var response = Assert.IsType<EsupportClientSysInfoServiceResponse>(Call("getclientsysteminfo",
                Args(("includeServiceTag", "false"), ("includeHealthInfo", "False"), ("includeCurrentsystemConfig", "yes"))));

            var info = Assert.IsType<ClientSystemInformation>(response.data);
            Assert.True(response.success);
            Assert.Null(info.serviceTagData);
            Assert.Null(info.systemInformation);
            Assert.Null(info.currentSystemConfiguration);
            Assert.Null(info.SignedTag);
            Assert.Equal(2, info.hardwareAlerts.Length);
        }

        [Fact]
        public void ClientSystemInfoWithoutTpmLeavesTheTagUnsigned()
        {
            // With no TPM the tag is still returned, but neither SignedTag nor TimeStamp is set;
            // the flag is restored in finally for later tests.
            TestAgent.Data.Tpm.Present = false;
            try
            {
                var info = Assert.IsType<ClientSystemInformation>(Call("getclientsysteminfo", Args(("includeServiceTag", "true"))).data);

                Assert.Equal("7QK2XW3", info.serviceTagData.serviceTag);
                Assert.Null(info.SignedTag);
                Assert.Null(info.TimeStamp);
            }
            finally
            {
                TestAgent.Data.Tpm.Present = true;
            }
        }

        [Fact]
        public void CyberProtectDetailsListTheAntivirusWithTheServiceTag()
        {
            var response = Call("getcyberprotectdetails");

            Assert.True(response.success);
            var details = Assert.IsType<ClientInfo>(response.data);
            Assert.Equal("7QK2XW3", details.Servicetag);
            // CollectionDate is compared with UtcNow, so it must be a UTC time taken during the
            // call.
            Assert.True(DateTime.UtcNow - details.CollectionDate < TimeSpan.FromMinutes(1));
            var av = Assert.Single(details.AVDetails);
            Assert.Equal("Guard Suite", av.ProductName);
            Assert.True(av.IsMcAfee);
            Assert.Equal(27, av.DaysLeft);
        }

        [Fact]
        public void CyberProtectDetailsWithNoAntivirusSucceedWithNullData()
        {
            AntivirusData saved = TestAgent.Data.Antivirus;
            // An AntivirusData with nothing in it yields success with null data rather than an
            // empty list; the saved data is put back in finally.
            TestAgent.Data.Antivirus = new AntivirusData();
            try
            {
                var response = Call("getcyberprotectdetails");

                Assert.True(response.success);
                Assert.Null(response.data);
            }
            finally
            {
                TestAgent.Data.Antivirus = saved;
            }
        }
    }
}
