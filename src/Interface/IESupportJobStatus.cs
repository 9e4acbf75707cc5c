using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Keeps job ids, queued requests, errors and locales for each ESupportJobType, so a status
    /// request can be matched with the job that started it.
    /// </summary>
    public interface IESupportJobStatus
    {
        /// <summary>
        /// last request time for websoocket
        /// </summary>
        DateTime LastWebsocketChecked { get; set; }

        /// <summary>
        /// Validates whether job id is valid or not.
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        bool IsJobIdValid(ESupportJobType eSupportJobType, string jobId);

        /// <summary>
        /// Returns latest accepted job id for particlular Job type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <returns></returns>
        string GetJobId(ESupportJobType eSupportJobType);

        /// <summary>
        /// Returns all job ids accepted for particular Job type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <returns></returns>
        List<string> GetJobIdList(ESupportJobType eSupportJobType);

        /// <summary>
        /// Last response time of the requested job type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <returns></returns>
        DateTime GetLastResponseTimeOfJobId(ESupportJobType eSupportJobType);

        /// <summary>
        /// Adds a new job id for particular job type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <returns></returns>
        string AddJobId(ESupportJobType eSupportJobType);

        /// <summary>
        /// Deletes specified jobid.
        /// </summary>
        /// <param name="eSupportJobType">ESupportJobType</param>
        /// <param name="jobid">Jobid</param>
        void RemoveJobId(ESupportJobType eSupportJobType, string jobid);

        /// <summary>
        /// Update the diag scan status of the ongoing process.
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="currentpercentage"></param>
        /// <param name="testCompleted"></param>
        /// <param name="testRunning"></param>
        /// <param name="scriptNo">Default value zero means the diags score will be average of all script</param>
        void UpdateDiagsScanStatus(string stage, string currentpercentage,List<TestsCompleted>? testCompleted = null,
            List<TestsRunning>? testRunning = null,int scriptNo = 0);

        /// <summary>
        /// Provides E-support hardware diags response object
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        DiagsStatusServiceResponse GetDiagsStatusResponse(string jobId);

        /// <summary>
        /// Provides E-support device list response object.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        DiagsStatusServiceResponse GetDeviceListStatusResponse(string jobId);

        /// <summary>
        /// Get ESupport Job Type by checking the latest jobid in each statge from regiestry
        /// </summary>
        /// <returns>Job Type</returns>
        ESupportJobType GetESupportJobType(string jobid);

        /// <summary>
        /// Add exception details, if there is any execption thrown while processing request
        /// </summary>
        /// <param name="code"></param>
        /// <param name="Message"></param>
        /// <param name="recovery"></param>
        void AddErrorInfo(EsupportErrorCode code, string Message, bool recovery = false);


        /// <summary>
        /// Clear jobid, request and error messages
        /// </summary>
        /// <param name="eSupportJobType"></param>
        void ClearDiagnosticJobs(ESupportJobType eSupportJobType);

        /// <summary>
        /// Get type of exception based on exit code
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        string GetTypeOfException(EsupportErrorCode Code);

        /// <summary>
        /// Add diagnostic start request to the queue
        /// </summary>
        /// <param name="enqueuedRequest"></param>
        void AddRequest(EnqueuedRequest enqueuedRequest);

        /// <summary>
        /// Clear requests based on JobId type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        void ClearRequest(ESupportJobType eSupportJobType);

        /// <summary>
        /// Get Enqueued Request object for particular jobid
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <returns></returns>
        EnqueuedRequest GetRequestedModel(ESupportJobType eSupportJobType);

        /// <summary>
        /// Get system details based on system architecture
        /// </summary>
        /// <param name="sysArch"></param>
        /// <param name="osversion"></param>
        /// <returns></returns>
        SystemDetails GetSystemDetails(string sysArch, string osversion);

        /// <summary>
        /// Gets the selected locale of current state.
        /// </summary>
        /// <returns></returns>
        string GetCurrentLocale();

        /// <summary>
        /// Sets the webservice locale
        /// </summary>
        /// <param name="locale"></param>
        /// <param name="fallBackLocale"></param>
        void SetLanguage(string locale, string fallBackLocale);

        /// <summary>
        /// Returns service exception object based on Job Requested.
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <returns></returns>
        WebServiceLayer.Utility.ServiceException GetException(ESupportJobType eSupportJobType);

        /// <summary>
        /// Clear jobid, request and error messages in case of any error
        /// </summary>
        /// <param name="eSupportJobType"></param>
        void RemoveJobsOnError(ESupportJobType eSupportJobType);

        /// <summary>
        /// Add jobid to the selected Locale
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <param name="locale"></param>
        /// <param name="jobId"></param>
        void AddLocale(ESupportJobType eSupportJobType, string locale, string jobId);

        /// <summary>
        /// Get Locale for specified ESupportJobType.
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <param name="jobId"></param>
        string GetLocale(ESupportJobType eSupportJobType, string jobId);

        /// <summary>
        /// Checks whether TCFlow from e-support client or not
        /// </summary>
        /// <returns></returns>
        bool IsEsupportFlow();

        /// <summary>
        /// Check whether Async request is recieved based on websocket.
        /// </summary>
        /// <returns></returns>
        bool IsFinalResponseReceived();

        /// <summary>
        /// Updates enumeration status based on the webservice response
        /// </summary>
        /// <param name="progressArgs"></param>
        void UpdateEnumerationData(HardwareDiagsResponseArguments progressArgs);
    }
}
