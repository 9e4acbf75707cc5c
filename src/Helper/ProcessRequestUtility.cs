/*
 * Turns domain results into the esupport response models. Driver scan results become ProductDevice
 * update lists, installed driver ids become InstalledUpdates, antivirus records become AVDetails,
 * and hardware alerts become HardwareAlertData. CreateErrorResponse maps each driver-update error
 * code to the code, message and type of a ServiceException on an EsupportDriverServiceResponse. It
 * marks the response as failed, then settles most codes inline and passes the self-update,
 * service-state and scan-conflict groups to three private helpers. SetOperationInfo copies
 * progress data onto the same response type. The static dbHandler is filled by RegisterProperty,
 * which GetTorritixPrivacyProtectDetails calls before reading it.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using Microsoft.Extensions.DependencyInjection;
using DriverFile = Torritix.SupportAssist.Client.Plugin.Esupport.Models.DriverFile;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    public static class ProcessRequestUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ProcessRequestUtility));
        /// <summary>
        /// Null until RegisterProperty runs; only GetTorritixPrivacyProtectDetails calls it.
        /// </summary>
        private static IDbHandler dbHandler;

        /// <summary>
        /// Resolves the handler again on every call, so the value from the current provider is
        /// always the one used.
        /// </summary>
        private static void RegisterProperty()
        {
            dbHandler = UnityResolver.ServiceProvider.GetService<IDbHandler>();

        }
        /// <summary>
        /// The caller's object is changed in place through the local alias. Updates is always
        /// replaced: with null or empty input, UpdatesFound is left as it was and Updates becomes
        /// an empty list.
        /// </summary>
        public static void ConstructDriverResponse(List<DriverScanDetails> drivers, ref Models.ProductDeviceUpdates productDeviceUpdates)
        {
            Logger.Info("Constructing Driver Response");
            Models.ProductDeviceUpdates productDeviceLocal = productDeviceUpdates;
            List<Models.ProductDevice> productDevices = new List<Models.ProductDevice>();
            if (drivers != null && drivers.Count > 0)
            {
                productDeviceLocal.UpdatesFound = true;
                // Makes one ProductDevice per scanned driver. ScanPnpId and DriverLastUpdateDate
                // are fixed to "NA", and DriverIsCertified is always true. IsBiosCodeSet is true
                // only when the BIOS code status is DUP_VERIFIED.
                productDevices = drivers.Select(x => new Models.ProductDevice
                {
                    CatalogVersion = x.CatalogVersion,
                    ScanVersion = x.InventoryVersion,
                    DriverCategory = x.DriverCategory,
                    DriverTorritixVersion = x.DriverTorritixVersion,
                    DriverDescription = x.DriverDescription,
                    DriverId = x.DriverId,
                    DeviceDescription = x.DeviceDescription,
                    CatalogPnpId = x.CatalogPnpId,
                    ScanPnpId = "NA",
                    DriverLastUpdateDate = "NA",
                    DriverImportanceLevel = x.DriverImportanceLevel?.ToString(),
                    DriverReleaseDate = x.DriverReleaseDate,
                    DriverTitle = x.DriverTitle,
                    DriverType = x.DriverType,
                    RebootRequired = x.RebootRequired,
                    DriverIsCertified = true,
                    DriverTypeName = x.DriverTypeName,
                    DriverCategoryName = x.DriverCategoryName,
                    ImportantUrl = x.ImportantUrl,
                    IsPowerAdapterRequired = x.IsPowerAdapterRequired,
                    IsBiosCodeSet = x.BiosCodeStatus == EBiosCodeStatus.DUP_VERIFIED,
                    DriverFiles = new List<DriverFile> {
                             new DriverFile()
                             {
                               // Each device gets exactly one file entry, whose Id repeats the
                               // driver id. A null size or URL becomes a null string through ?.,
                               // and Type, Format and IsMup are fixed values, not scan data.
                               Id= x.DriverId,
                               Size =x.DriverSize?.ToString(),
                               FileName =x.FileName,
                               DownloadUrl =x.DownloadUrl?.ToString(),
                               Type = "LWXP",
                               Format = "Update Package for Microsoft Windows",
                               IsMup=true,
                             }
                         
                    },

                }).ToList();

            }
            // Runs even when there are no drivers, so a list from an earlier call is cleared.
            productDeviceLocal.Updates = productDevices;
        }
        /// <summary>
        /// Returns one entry, built from the McAfee subscription record, when any antivirus product
        /// is installed, and an empty list otherwise; the record must not be null then, because its
        /// fields are read without a check.
        /// </summary>
        public static List<AVDetails> GetTorritixPrivacyProtectDetails()
        {
            Logger.Info("Fetching the anti virus information");
            RegisterProperty();
            List<AVDetails> avDetails = new List<AVDetails>();
            // The subscription record is fetched before it is known whether any antivirus is
            // installed, and it is used only when at least one is.
            McAfeeSubscriptionModel mcAfeeSubscription = dbHandler.GetMcAfeeAntiVirusInstallData();
            List<AVDetailsModel> avDetailsModel = dbHandler.GetAllAntiVirusInstallInformation();
            bool IsMcAfee = false;
            // At most one entry is produced, however many antivirus records exist. IsMcAfee
            // becomes true when any record carries the IsMcAfeeAV flag.
            if (avDetailsModel != null && avDetailsModel.Count > 0)
            {
                var mcAfeeRecords = avDetailsModel.FindAll(s => s.IsMcAfeeAV == true);
                if (mcAfeeRecords.Count >= 1)
                {
                    IsMcAfee = true;
                }
                // ProductStatus is 1 when the subscription has not expired and 0 otherwise, and
                // VirusUptodate follows the same flag. Trial is 1 when IsTrialVersion is false.
                // DaysLeft uses ProductExpiryDays when it is zero or more, else ExpiredSince:
                // expiry days 25 gives 25, while expiry days -3 with expired-since 3 gives 3.
                avDetails.Add(new AVDetails
                {
                    Affid = mcAfeeSubscription.Affid,
                    IsMcAfee = IsMcAfee,
                    ProductStatus = (mcAfeeSubscription.IsExpired == false) ? 1 : 0,
                    ProductName = mcAfeeSubscription.ProductSuitName,
                    VirusUptodate = !mcAfeeSubscription.IsExpired,
                    Trial = (mcAfeeSubscription.IsTrialVersion == false) ? 1 : 0,
                    ProductGUID = mcAfeeSubscription.PackageId,
                    DaysLeft = (Convert.ToInt32(mcAfeeSubscription.ProductExpiryDays) >= 0 ? Convert.ToInt32(mcAfeeSubscription.ProductExpiryDays) : Convert.ToInt32(mcAfeeSubscription.ExpiredSince)),
                });
            }
            return avDetails;
        }
        /// <summary>
        /// A null list gives an empty result instead of an exception.
        /// </summary>
        public static List<HardwareAlertData> GetAlertDetails(List<AlertDetails> alertsdetail)
        {
            Logger.Info("Constructing Alert Details");
            List<HardwareAlertData> HardwareAlerts = new List<HardwareAlertData>();
            if (alertsdetail != null)
            {
                foreach (AlertDetails alerts in alertsdetail)
                {
                    if (!string.IsNullOrEmpty(alerts.EventSource.ToString()))
                    {
                        HardwareAlertData hardwareAlertData = new HardwareAlertData();
                        // AlertTimeStamp is a Unix timestamp, converted to a system date and
                        // written as "yyyy-MM-dd HH:mm:ss".
                        hardwareAlertData.Date = alerts.AlertTimeStamp.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("yyyy-MM-dd HH:mm:ss");
                        // AlertRecommendations is read without a null check, so each alert must
                        // carry one.
                        hardwareAlertData.ODEDiagnosticId = alerts.AlertRecommendations.ODEDiagnosticId;
                        hardwareAlertData.Type = alerts.EventSource.ToString();

                        // TrapId lands in a different field depending on the source: ErrorCode for
                        // EPSA, Component for OSA and GUID for OMSA. Any other source gets only
                        // the date, diagnostic id and type.
                        if (alerts.EventSource == EEventSource.EPSA_ALERT_DIA)
                        {
                            hardwareAlertData.ValidationCode = alerts.EpsaValidationCode;
                            hardwareAlertData.ErrorCode = alerts.TrapId;
                        }
                        else if (alerts.EventSource == EEventSource.OSA_ALERT_DIA)
                        {
                            hardwareAlertData.Component = alerts.TrapId;
                            hardwareAlertData.TestName = alerts.EventId;
                        }
                        else if (alerts.EventSource == EEventSource.OMSA_ALERT_DIA)
                        {
                            hardwareAlertData.GUID = alerts.TrapId;
                        }
                        HardwareAlerts.Add(hardwareAlertData);
                    }
                }
            }
            return HardwareAlerts;
        }
        /// <summary>
        /// Always sets success to false and FinalResponse to true, reads the BDB service version
        /// and attaches a fresh ServiceException before the switch fills it in. The message usually
        /// comes from the matching ResponseMethods exception class; only the catalog group and the
        /// default case use the caller's errormessage.
        /// </summary>
        public static void CreateErrorResponse(EDriverUpdateErrorCode errNumber, ref EsupportDriverServiceResponse DriverStatusResponse, EDriverOperationCategory category, string errormessage)
        {
            Logger.Info($"Error came code is {errNumber}, operation is {category}, message is {errormessage}");
            DriverStatusResponse.success = false;
            DriverStatusResponse.FinalResponse = true;
            DriverStatusResponse.BDBServiceVersion = Convert.ToString(AppConstants.Agent.DynamicValueGet("BDBServiceVersion"));
            DriverStatusResponse.Exception = new ServiceException();

            switch (errNumber)
            {
                case EDriverUpdateErrorCode.BDB_UPDATE_IN_PROGRESS:
                case EDriverUpdateErrorCode.SA_UPDATE_IN_PROGRESS:
                case EDriverUpdateErrorCode.INVALID_OPERATION_DURING_SELF_UPDATE:
                    // The three self-update codes each get their own code constant inside
                    // GetSelfUpdateError.
                    GetSelfUpdateError(errNumber, DriverStatusResponse);
                    break;
                case EDriverUpdateErrorCode.PLUGIN_BUSY:
                    var shortBusy = new ResponseMethods.ShortBusyException();
                    // PLUGIN_BUSY reports ServiceBusy during a scan and ShortBusy for any other
                    // operation, with the same message and type in both cases.
                    if (category == EDriverOperationCategory.Scan)
                    {
                        DriverStatusResponse.Exception.Code = ResponseMethods.ServiceBusy;
                    }
                    else
                    {
                        DriverStatusResponse.Exception.Code = ResponseMethods.ShortBusy;
                    }
                    DriverStatusResponse.Exception.Message = shortBusy.Message;
                    DriverStatusResponse.Exception.Type = shortBusy.GetType().ToString();

                    break;
                case EDriverUpdateErrorCode.REBOOT_REQUIRED_REMAINING_ACTIONS:
                    var rebootpedning = new ResponseMethods.ServiceRebootException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.RebootPending;
                    DriverStatusResponse.Exception.Message = rebootpedning.Message;
                    DriverStatusResponse.Exception.Type = rebootpedning.GetType().ToString();
                    break;
                // Both the service restart and the plugin restart codes are answered as
                // ServiceRestart.
                case EDriverUpdateErrorCode.SERVICE_RESTART:
                case EDriverUpdateErrorCode.PLUGIN_RESTARTING:
                    var serviceRestart = new ResponseMethods.ServiceRestartException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.ServiceRestart;
                    DriverStatusResponse.Exception.Message = serviceRestart.Message;
                    DriverStatusResponse.Exception.Type = serviceRestart.GetType().ToString();
                    break;

                case EDriverUpdateErrorCode.PLUGIN_UNAVAILABLE:
                case EDriverUpdateErrorCode.SERVICE_STOPPING:
                case EDriverUpdateErrorCode.SERVICE_SHUTTING_DOWN:
                case EDriverUpdateErrorCode.SERVICE_BLOCKED:
                case EDriverUpdateErrorCode.SERVICE_SHUTDOWN:
                    // The five unavailable, stopping and shutdown codes each get their own code
                    // constant inside GetOperationError.
                    GetOperationError(errNumber, DriverStatusResponse);
                    break;
                case EDriverUpdateErrorCode.RESTART_REQUIRED:
                case EDriverUpdateErrorCode.REBOOT_REQURIED:

                    var restart = new ResponseMethods.SystemRestartException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.RestartRequired;
                    DriverStatusResponse.Exception.Message = restart.Message;
                    DriverStatusResponse.Exception.Type = restart.GetType().ToString();
                    break;

                case EDriverUpdateErrorCode.CHAINED_BLOCKED:
                    var chained = new ResponseMethods.ChainedBlockedException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.ServiceChainBlocked;
                    DriverStatusResponse.Exception.Message = chained.Message;
                    DriverStatusResponse.Exception.Type = chained.GetType().ToString();
                    break;
                case EDriverUpdateErrorCode.SERVICE_UNDER_OOBE:
                    var OOBE = new ResponseMethods.OobeException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.ServiceOOBE;
                    DriverStatusResponse.Exception.Message = OOBE.Message;
                    DriverStatusResponse.Exception.Type = OOBE.GetType().ToString();
                    break;
                case EDriverUpdateErrorCode.SERVICE_UNDER_POST_OOBE:
                    var QuitePeriod = new ResponseMethods.QuitePeriodPostOobeException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.ServiceQuitePeriod;
                    DriverStatusResponse.Exception.Message = QuitePeriod.Message;
                    DriverStatusResponse.Exception.Type = QuitePeriod.GetType().ToString();
                    break;
                case EDriverUpdateErrorCode.USER_NON_ADMIN:
                    var nonadmin = new ResponseMethods.AdminCheckFailureException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.AdminCheckFailed;
                    DriverStatusResponse.Exception.Type = nonadmin.GetType().ToString();
                    DriverStatusResponse.Exception.Message = nonadmin.Message;
                    break;
                case EDriverUpdateErrorCode.SCAN_IN_PROGRESS:
                case EDriverUpdateErrorCode.IMPORTANT_OPERATION_IN_PROGRESS:
                    // A scan already running and an important operation already running are told
                    // apart inside GetScanError.
                    GetScanError(DriverStatusResponse, errNumber);
                    break;
                case EDriverUpdateErrorCode.PROCESS_TIMEOUT:
                case EDriverUpdateErrorCode.DELAYED_INSTALL_STALE:
                case EDriverUpdateErrorCode.SCAN_FAILED:
                    var TimeOut = new ResponseMethods.ScanFailureException();
                    DriverStatusResponse.Exception.Type = TimeOut.GetType().ToString();
                    DriverStatusResponse.Exception.Message = TimeOut.Message;
                    // For PROCESS_TIMEOUT and SCAN_FAILED the caller's errormessage becomes the
                    // Code itself, while DELAYED_INSTALL_STALE gets the TimeOut constant; all
                    // three share the scan-failure message.
                    if (errNumber == EDriverUpdateErrorCode.PROCESS_TIMEOUT || errNumber == EDriverUpdateErrorCode.SCAN_FAILED)
                    {
                        DriverStatusResponse.Exception.Code = errormessage;
                    }
                    else
                    {
                        DriverStatusResponse.Exception.Code = ResponseMethods.TimeOut;
                    }
                    break;
                case EDriverUpdateErrorCode.NO_APPLICABLE_UPDATE:
                    var NoApplicable = new ResponseMethods.InstallNotApplicableException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.InstallNotApplicable;
                    DriverStatusResponse.Exception.Type = NoApplicable.GetType().ToString();
                    DriverStatusResponse.Exception.Message = NoApplicable.Message;
                    break;
                case EDriverUpdateErrorCode.TORRITIX_DRIVER_CAB_MISSING:
                case EDriverUpdateErrorCode.TORRITIX_DRIVER_CAB_EXPIRED:
                case EDriverUpdateErrorCode.TORRITIX_DRIVER_CAB_INVALID:
                case EDriverUpdateErrorCode.TORRITIX_DRIVER_CAB_INVALID_VERSION:
                case EDriverUpdateErrorCode.TORRITIX_DRIVER_CATALOG_MISSING:
                case EDriverUpdateErrorCode.TORRITIX_DRIVER_CATALOG_INVALID:
                case EDriverUpdateErrorCode.VALIDATION_OF_CATALOG_BLOCKED:
                case EDriverUpdateErrorCode.CATALOG_NOT_FOUND:
                case EDriverUpdateErrorCode.SCAN_RESULT_FAILED:
                case EDriverUpdateErrorCode.CATALOG_NULL:
                case EDriverUpdateErrorCode.DOWNLOAD_STATUS_FAILED:
                case EDriverUpdateErrorCode.PARSING_FAILED_DDL_VALIDITY:
                case EDriverUpdateErrorCode.CORRUPT_SIGNATURE:
                case EDriverUpdateErrorCode.CATALOG_URL_INVALID:

                    // The Code is the enum name, so CATALOG_NULL is sent as "CATALOG_NULL". The
                    // message is the caller's text, and the type is
                    // System.InvalidOperationException.
                    var InvalidOperation = new InvalidOperationException();
                    DriverStatusResponse.Exception.Code = errNumber.ToString();
                    DriverStatusResponse.Exception.Message = errormessage;
                    DriverStatusResponse.Exception.Type = InvalidOperation.GetType().ToString();
                    break;
                default:
                    // Any code not listed above is reported with the InvalidOperation constant and
                    // the caller's message.
                    var Default = new InvalidOperationException();
                    DriverStatusResponse.Exception.Code = ResponseMethods.InvalidOperation;
                    DriverStatusResponse.Exception.Message = errormessage;
                    DriverStatusResponse.Exception.Type = Default.GetType().ToString();
                    break;

            }

        }

        /// <summary>
        /// IMPORTANT_OPERATION_IN_PROGRESS reports AnotherDriverInstallRunning, and anything else
        /// reports AnotherDriverScanRunning; both carry the OperationInProgressException message
        /// and type.
        /// </summary>
        private static void GetScanError(EsupportDriverServiceResponse DriverStatusResponse, EDriverUpdateErrorCode code)
        {
            ResponseMethods.OperationInProgressException operationInProgress = new ResponseMethods.OperationInProgressException();
            if (code == EDriverUpdateErrorCode.IMPORTANT_OPERATION_IN_PROGRESS)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.AnotherDriverInstallRunning;
            }
            else
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.AnotherDriverScanRunning;
            }
            DriverStatusResponse.Exception.Message = operationInProgress.Message;
            DriverStatusResponse.Exception.Type = operationInProgress.GetType().ToString();
        }

        /// <summary>
        /// Each of the five service-state codes maps to its own constant. A code matching none of
        /// them leaves Code as it was, while message and type always come from
        /// ServiceUnavailableException.
        /// </summary>
        private static void GetOperationError(EDriverUpdateErrorCode errNumber, EsupportDriverServiceResponse DriverStatusResponse)
        {
            if (errNumber == EDriverUpdateErrorCode.PLUGIN_UNAVAILABLE)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.ServiceUnavailable;
            }
            else if (errNumber == EDriverUpdateErrorCode.SERVICE_SHUTDOWN)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.ServiceShutdown;
            }
            else if (errNumber == EDriverUpdateErrorCode.SERVICE_SHUTTING_DOWN)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.ServiceShuttingDown;
            }
            else if (errNumber == EDriverUpdateErrorCode.SERVICE_BLOCKED)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.ServiceBlocked;
            }
            else if (errNumber == EDriverUpdateErrorCode.SERVICE_STOPPING)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.ServiceStopping;
            }
            var unAvailable = new ResponseMethods.ServiceUnavailableException();
            DriverStatusResponse.Exception.Message = unAvailable.Message;
            DriverStatusResponse.Exception.Type = unAvailable.GetType().ToString();
        }

        /// <summary>
        /// Each self-update code maps to its own constant, and message and type always come from
        /// SelfUpdateBlockedException.
        /// </summary>
        private static void GetSelfUpdateError(EDriverUpdateErrorCode errNumber, EsupportDriverServiceResponse DriverStatusResponse)
        {
            if (errNumber == EDriverUpdateErrorCode.INVALID_OPERATION_DURING_SELF_UPDATE)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.SelfUpdate;
            }
            else if (errNumber == EDriverUpdateErrorCode.PLUGIN_RESTARTING)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.SelfUpdateRestarting;
            }
            else if (errNumber == EDriverUpdateErrorCode.SA_UPDATE_IN_PROGRESS)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.SelfUpdateRestartPending;
            }
            else if (errNumber == EDriverUpdateErrorCode.BDB_UPDATE_IN_PROGRESS)
            {
                DriverStatusResponse.Exception.Code = ResponseMethods.SelfUpdateStopping;
            }
            var selfUpdate = new ResponseMethods.SelfUpdateBlockedException();
            DriverStatusResponse.Exception.Message = selfUpdate.Message;
            DriverStatusResponse.Exception.Type = selfUpdate.GetType().ToString();
        }


        /// <summary>
        /// A null progress response leaves serviceResponse unchanged. Operation name, id, owner and
        /// progress are copied only when DriverOperationInfo is present, while version, install
        /// info and stage are copied either way.
        /// </summary>
        public static void SetOperationInfo(ref EsupportDriverServiceResponse serviceResponse, DriverUpdateProgressResponse response)
        {
            if (response != null)
            {
                serviceResponse.BDBServiceVersion = Convert.ToString(AppConstants.Agent.DynamicValueGet("BDBServiceVersion"));
                serviceResponse.InstallationInfo = response.DriverInstallInfo;
                serviceResponse.CurrentStage = response.Stage.ToString();
                if (response.DriverOperationInfo != null)
                {
                    serviceResponse.OperationName = response.DriverOperationInfo.OperationName;
                    serviceResponse.Operation_ID = response.DriverOperationInfo.OperationId;
                    serviceResponse.CurrentOwner = response.DriverOperationInfo.Owner;
                    // Turns a percentage into a fraction: 45 becomes 0.45. ToString uses the
                    // current culture, so the decimal separator follows that culture.
                    double progressValue = (response.PercentageCompleted / 100.0);
                    serviceResponse.CurrentProgress = progressValue.ToString();
                }
            }
        }

        /// <summary>
        /// Turns installed driver ids into minimal devices that carry only the id, plus one file
        /// with the same id. The method writes InstalledUpdates and leaves Updates alone, so scan
        /// results set earlier are kept; null or empty input sets an empty list.
        /// </summary>
        public static void ConstructInstallDetailsResponse(List<string> drivers, ref Models.ProductDeviceUpdates productDeviceUpdates)
        {
            Logger.Info("Constructing Installed driver details Response");
            Models.ProductDeviceUpdates productDeviceLocal = productDeviceUpdates;
            List<Models.ProductDevice> productDevices = new List<Models.ProductDevice>();
            if (drivers != null && drivers.Count > 0)
            {
                productDeviceLocal.UpdatesFound = true;
                foreach (string Id in drivers)
                {
                    Models.ProductDevice productDevice = new Models.ProductDevice
                    {
                        DriverId = Id,
                        DriverFiles = new List<DriverFile>
                             {
                                 new DriverFile()
                                 {
                                   Id= Id,
                                 }
                             }
                    };
                    productDevices.Add(productDevice);
                }
            }
            productDeviceLocal.InstalledUpdates = productDevices;
        }
    }

}
