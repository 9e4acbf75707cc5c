/*
 * Starts, stops and restarts a local HTTP listener for the Esupport plugin, gated on user consent
 * and tied to the logged-in Windows user. StartHttpListner checks the gather-consent app setting
 * and falls back to the registry privacy value before calling InitializeHttpListner.
 * InitializeHttpListner impersonates the user, launches the listener on a background thread and
 * records the user's SID in the shared AppConstants.UserSId. HandleSessionChange compares that SID
 * with the current user's and restarts the listener when they differ, while StopHttpListner clears
 * it. Failures are logged and reported as a false return rather than thrown.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Principal;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.Utilities;
using System.Threading;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.AgentContracts;
using Microsoft.Extensions.DependencyInjection;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [SupportedOSPlatform("windows")]
    public class EsupportInitialization : IEsupportInitialization
    {
        private readonly IDbHandler _dbhandler;
        private readonly IServiceWindowLauncher _serviceWindowLauncher;
        private readonly IRegistryUtility _registryUtility;
        private readonly IPluginResolver pluginResolver;
        private readonly IHttpListener _httpListener;

        internal readonly ILogger Logger = LogManager.GetLogger(typeof(EsupportInitialization));
        public EsupportInitialization(IDbHandler dbHandler, IServiceWindowLauncher serviceWindowLauncher, IRegistryUtility registryUtility, IPluginResolver _pluginResolver, IHttpListener httpListener)
        {
            _dbhandler = dbHandler;
            _serviceWindowLauncher = serviceWindowLauncher;
            _registryUtility = registryUtility;
            pluginResolver = _pluginResolver;
            _httpListener = Helper.UnityResolver.ServiceProvider.GetService<IHttpListener>();
        }

        public bool StartHttpListner()
        {
            bool isListenerStarted = false;
            try
            {
                // A listener that is already running counts as success, so repeated calls never
                // start a second one.
                if (GetHttpListerRunningStatus())
                {
                    Logger.Info("Service Already running");
                    return true;
                }
                string gatherDataProprtyValue = _dbhandler.GetAppSettingValue(EAppSetting.GatherConsentSetting);
                // An unset gather-consent setting is treated as consent, and so is a value that
                // ExtensionUtility.GetBoolValueFromString reads as true; any other value falls
                // through to the registry check.
                if (string.IsNullOrEmpty(gatherDataProprtyValue) || ExtensionUtility.GetBoolValueFromString(gatherDataProprtyValue))
                {
                    isListenerStarted = InitializeHttpListner();
                }
                else
                {
                    string value = _registryUtility.GetPropertyValue(ERegistryKey.PrivacyConsentSetting.ToString());
                    // The registry privacy value must be the text true in any letter case; a
                    // missing, empty or other value leaves the listener stopped.
                    if (!string.IsNullOrEmpty(value) && value.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        isListenerStarted = InitializeHttpListner();
                        // The registry consent is copied into the app setting in upper case so
                        // later calls take the first branch; the returned task is discarded, so
                        // the save is not awaited and its failure is not caught here.
                        _ = (pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore).SaveAppSettingValueAsync(EAppSetting.GatherConsentSetting, value.ToUpper());
                    }
                    else
                    {
                        Logger.Info("Privacy value was set to false. So not starting the esupport service.");
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from reading the setting or the registry end here and leave the
                // result false.
                Logger.Error("Error occurred while Initializing Esupport service. " + ex.Message);
            }
            return isListenerStarted;
        }

        public bool GetHttpListerRunningStatus() => _httpListener.IsListening;


        public bool StopHttpListner()
        {
            // The method has no failure path and always returns true, so the restart in
            // HandleSessionChange always goes on to StartHttpListner.
            bool IsStopped = true;
            if (_httpListener.IsListening)
            {
                _httpListener.Stop();
                // Clearing the saved SID makes a later HandleSessionChange skip the user
                // comparison until the listener is initialized again.
                AppConstants.UserSId = null;
            }
            return IsStopped;
        }

        private bool InitializeHttpListner()
        {
            List<int> servicePorts;
            bool IsInitialized = false;
            try
            {
                // Impersonate the current logged-in user to retrieve their identity
                using WindowsIdentity impersonatedIdentity = _serviceWindowLauncher.GetImpersonatedIdentity(throwOnFail: true);
                // Both a null identity and an exception from the identity call leave the result
                // false.
                if (impersonatedIdentity != null)
                {
                    servicePorts = new() { 8884, 8883, 8886, 8885 }; 
                    // Start runs on a background thread, so this method returns without waiting
                    // for it and the thread does not keep the process alive.
                    Thread httpServerThread = new(() =>
                    {
                        _httpListener.Start(servicePorts);
                    })
                    { IsBackground = true };
                    httpServerThread.Start();

                    AppConstants.UserSId = impersonatedIdentity.User; // Save users security identifier to check on session update
                    Logger.Info("Initialized the Esupport Service.");
                    // True means the thread was launched, not that the listener bound a port; an
                    // exception inside Start is raised on that thread and is not caught by this
                    // try.
                    IsInitialized = true;
                }
                else
                {
                    Logger.Error("Impersonation failed. Esupport Service Not Initialized");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurRed while Esupport Service starting " + ex.Message);
            }
            return IsInitialized;
        }

        public bool HandleSessionChange()
        {
            bool result = false;
            try
            {
                // For session change or any other scenario, to get the correct user
                // context the current logged-in user is impersonated to retrieve
                // the appropriate user SID
                using WindowsIdentity impersonatedIdentity = _serviceWindowLauncher.GetImpersonatedIdentity(throwOnFail: true);
                // The result stays false while the listener runs under the same SID or when no SID
                // is saved; only a start, or a restart for a different user, can make it true.
                if (impersonatedIdentity != null)
                {
                    // A stopped listener is started through StartHttpListner rather than
                    // InitializeHttpListner, so the consent checks still apply after a session
                    // change.
                    if (!GetHttpListerRunningStatus())
                    {
                        Logger.Info("Starting HTTP server as it is not running");
                        result = StartHttpListner();
                    }
                    else if (AppConstants.UserSId != null && !AppConstants.UserSId.Equals(impersonatedIdentity.User))
                    {
                        // The current user SID differs from the saved one.
                        // Stop the existing HTTP server and start a new one with the updated SID.
                        if (StopHttpListner())
                            result = StartHttpListner();
                    }
                }
                else
                {
                    Logger.Info("Unable to get impersonated identity");
                }
            }
            catch (Exception)
            {
                // The exception detail is not logged, and any failure, including one from the
                // identity call, returns false.
                Logger.Error("Session Change Flow: Impersonation failed. HTTP Server Not Initialized");
            }
            return result;
        }
    }
}
