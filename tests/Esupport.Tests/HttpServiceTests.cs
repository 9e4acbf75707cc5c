/*
 * These tests drive the plug-in through the shared TestAgent: they start its HTTP listener, call
 * its endpoints over real HTTP and read the error code out of each JSON reply. All tests share one
 * static agent, container and listener. A test that stops the service or changes settings
 * therefore calls StartListener again first, or restores what it changed. The last test builds its
 * own handler and listener and stops them itself.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.ProjectHelper;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.WebServiceLayer;
using Xunit;

namespace Esupport.Tests
{
    /// <summary>The plug-in as the agent starts it, and its HTTP service as a web page calls it.</summary>
    public class HttpServiceTests
    {
        /// <summary>
        /// One client serves every request, because each test only sends plain requests to
        /// localhost.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Blocks on the request and parses the body, so the listener's reply must be valid JSON.
        /// </summary>
        private static JsonElement Get(string url) => JsonDocument.Parse(Client.GetStringAsync(url).GetAwaiter().GetResult()).RootElement;

        /// <summary>
        /// GetProperty throws when the reply has no Exception object, so a request that
        /// unexpectedly succeeds fails the test here.
        /// </summary>
        private static string ErrorCode(JsonElement response) => response.GetProperty("Exception").GetProperty("Code").GetString();

        [Fact]
        public void PluginReportsItsInfoAndServiceType()
        {
            var info = TestAgent.Processor;
            Assert.Equal(new Guid("f5be3b5e-6206-49cc-a7ee-c3e06f076ab2"), info.GetAgentPluginInfo().PluginGuid);
            Assert.Equal("SupportAssistEsupport Plugin", info.GetAgentPluginInfo().PluginName);
            Assert.Equal(EServiceType.Esupport, info.GetServiceTypeAsync().Result);
        }

        [Fact]
        public void ServiceStartsOnAListedPortAndStopsOnce()
        {
            string url = TestAgent.StartListener();
            // The service takes one of these four ports, whichever it can bind.
            Assert.Contains(new Uri(url).Port, new[] { 8884, 8883, 8886, 8885 });
            var initialization = UnityResolver.ServiceProvider.GetService<IEsupportInitialization>();

            TestAgent.Processor.StopEsupportServiceAsync().Wait();
            Assert.False(initialization.GetHttpListerRunningStatus());
            // Stopping the service also clears the stored user SId.
            Assert.Null(AppConstants.UserSId);
            // A second stop must not throw, and it leaves the listener stopped.
            TestAgent.Processor.StopEsupportServiceAsync().Wait();
            Assert.False(initialization.GetHttpListerRunningStatus());
        }

        [Fact]
        public void ConsentOffKeepsTheServiceDownUnlessTheRegistryGivesIt()
        {
            TestAgent.StartListener();
            TestAgent.Processor.StopEsupportServiceAsync().Wait();
            var initialization = UnityResolver.ServiceProvider.GetService<IEsupportInitialization>();
            var settings = TestAgent.Data.AppSettings;
            string consent = settings["GatherConsentSetting"];
            try
            {
                settings["GatherConsentSetting"] = "false";
                TestAgent.Data.Registry["PrivacyConsentSetting"] = "false";
                // With both the setting and the registry value false, the listener refuses to
                // start.
                Assert.False(initialization.StartHttpListner());

                TestAgent.Data.Registry["PrivacyConsentSetting"] = "True";
                Assert.True(initialization.StartHttpListner());
                Assert.True(SpinWait.SpinUntil(initialization.GetHttpListerRunningStatus, TimeSpan.FromSeconds(10)));
                // Once the registry value is "True", starting the listener writes it back into the
                // app setting as "TRUE".
                Assert.Equal("TRUE", settings["GatherConsentSetting"]);
            }
            finally
            {
                // The agent is shared, so the consent values are put back for the tests that
                // follow.
                settings["GatherConsentSetting"] = consent;
                TestAgent.Data.Registry["PrivacyConsentSetting"] = "false";
            }
        }

        [Fact]
        public void PreflightIsAnsweredWithCorsHeaders()
        {
            var request = new HttpRequestMessage(HttpMethod.Options, TestAgent.StartListener() + "clientservice/isalive");
            request.Headers.Add("Origin", "https://support.example.test");

            var response = Client.Send(request);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("https://support.example.test", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Contains("GET", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
        }

        [Fact]
        public void RequestsFailingACheckAreRefusedAndNotRun()
        {
            string url = TestAgent.StartListener();
            long future = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 300;

            Assert.Equal("1005", ErrorCode(Get(url + "clientservice/rundriverscan")));
            Assert.Equal("1007", ErrorCode(Get(url + "clientservice/rundriverscan?s_id=web")));
            // Expires=100 is a Unix time long past, and it gives 1006 before the signature is
            // checked. A time five minutes ahead with the same signature gives 1007 instead.
            Assert.Equal("1006", ErrorCode(Get(url + "clientservice/rundriverscan?s_id=web&expires=100&signatureM=AAAA")));
            Assert.Equal("1007", ErrorCode(Get(url + $"clientservice/rundriverscan?s_id=web&expires={future}&signatureM=AAAA")));
            Assert.Equal("1007", ErrorCode(Get(url + $"clientservice/isalive?expires={future}&signature=AAAA")));

            // No job id and no app-state entry for a driver scan show that the refused requests
            // never reached the method handler.
            Assert.Null(HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.DriverScan));
            Assert.DoesNotContain(TestAgent.Agent.DataStore.GetCurrentAppStateAsync().Result, s => s.OperationType == EOperationType.DriverScan);
        }

        [Fact]
        public void MethodsTheEditionDoesNotAllowAreRefused()
        {
            // The handler is built here with a CommercialHelper rather than taken from the
            // container. With it, the same s_id request gives 1004 where the agent's service gave
            // 1007.
            var handler = new ClientServiceHandler(new CertificateUtility(), new CommercialHelper(), TestAgent.Methods);
            var listener = new HttpListenerServiceFacade(handler);
            // Start runs on a background thread, so this thread can poll IsListening for up to ten
            // seconds.
            new Thread(() => listener.Start(new List<int> { 8885, 8886, 8883, 8884 })) { IsBackground = true }.Start();
            Assert.True(SpinWait.SpinUntil(() => listener.IsListening, TimeSpan.FromSeconds(10)));
            try
            {
                string url = $"http://localhost:{listener.Port}/";
                Assert.Equal("1004", ErrorCode(Get(url + "clientservice/rundriverscan?s_id=web")));
                Assert.Equal("1006", ErrorCode(Get(url + "clientservice/isalive?expires=100&signature=AAAA")));
            }
            finally
            {
                // Stops this private listener even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
