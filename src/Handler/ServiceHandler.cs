/*
 * Keeps an in-memory list of pending esupport requests and pairs each one with its response.
 * AddRequest gives a request a new GUID key and an unsignaled AutoResetEvent, stores it and hands
 * it to the hardware diagnostics processor on a thread-pool task. SetResponse finds the entry by
 * key, or else by command key, stores the response and signals the event. GetResponse then takes
 * the response, removes the entry and disposes the event. List access in these three methods goes
 * through one static lock.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using Torritix.SupportAssist.Client.Logger;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [SupportedOSPlatform("windows")]
    public class ServiceHandler : IServiceHandler
    {
        /// <summary>
        /// Holds an instance of Logger.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceHandler));

        /// <summary>
        /// List to hold all running tests
        /// </summary>
        private readonly List<EsupportModel> _requestList = new List<EsupportModel>();

        /// <summary>
        /// Resolved on first use in ProcessRequest rather than in the constructor.
        /// </summary>
        private IESupportHardwareDiagsProcessor _hwDiagsProcessor;

        /// <summary>
        /// To avoid multiple threads call Response at same time
        /// </summary>
        private static Object _syncObject = new object();

        /// <summary>
        /// constructor
        /// </summary>
        public ServiceHandler()
        {

        }

        /// <summary>
        /// adds a new request to the queue
        /// </summary>
        /// <param name="request">request parameters</param>
        /// <returns>esupport request object</returns>
        public EsupportRequest AddRequest(EsupportRequestParam request)
        {
            EsupportRequest finalRequest;
            // The lock object is static, so it is shared by every ServiceHandler instance even
            // though each instance has its own list.
            lock (_syncObject)
            {
                try
                {
                    // A fresh GUID per call keeps keys unique, so two requests for the same
                    // command still get separate entries.
                    string key = Guid.NewGuid().ToString();
                    var req = new EsupportRequest()
                    {
                        key = key,
                        Request = request.RequestParams,
                        WaitHandler = new AutoResetEvent(false),
                        CommandKey = request.CommandKey
                    };
                    var model = new EsupportModel(req);
                    // The entry is added before the task starts, so a response produced by the
                    // processor can already find it.
                    _requestList.Add(model);
#pragma warning disable CSIsUnderStandardAnalysis // Code uses unsupported feature
                    // Processing runs on the thread pool, so AddRequest returns the request and
                    // its wait handle without waiting; callers can wait on WaitHandler, which
                    // SetResponse signals.
                    Task.Run(() =>
#pragma warning restore CSIsUnderStandardAnalysis // Code uses unsupported feature
                   {
                       ProcessRequest(model);
                   });
                    finalRequest = req;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error Occurred in Add Request function {ex.Message}");
                    // On failure null is returned instead of a request, so callers must handle
                    // null.
                    finalRequest = null;
                }
            }
            return finalRequest;
        }


        private void ProcessRequest(EsupportModel model)
        {
            if (_hwDiagsProcessor == null)
            {
                // Resolved from the service provider the first time a request is processed; later
                // requests reuse the same processor.
                _hwDiagsProcessor = (IESupportHardwareDiagsProcessor)UnityResolver.ServiceProvider.GetService(typeof(IESupportHardwareDiagsProcessor));
            }
            _hwDiagsProcessor.ProcessRequest(model.Request);
        }

        /// <summary>
        /// sets the esupport object response
        /// </summary>
        /// <param name="requestObj">esupport request object</param>
        /// <param name="response">response object</param>
        public void SetResponse(EsupportRequest requestObj, object response)
        {
            ESupportKeys esupportKey;
            try
            {
                lock (_syncObject)
                {
                    esupportKey = requestObj.CommandKey;
                    // The response also replaces the passed request object's Request field, which
                    // held the request parameters.
                    requestObj.Request = response;
                    // A key match comes first; the fallback takes the first listed entry whose
                    // request has the same CommandKey, so with two pending requests for one
                    // command the earlier-added one gets the response.
                    var req = _requestList.Find(x => x.Key.Equals(requestObj.key)) ?? _requestList.Find(x => x.Request != null && x.Request.CommandKey == esupportKey);
                    if (req != null)
                    {
                        req.Response = response;
                        req.Request.WaitHandler.Set();
                    }
                    else
                    {
                        // With no match the response is dropped and only logged.
                        Logger.Error($"Esupport wait handler was null. for command  {esupportKey}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in SetResponse method : {ex.Message}");
            }
        }

        /// <summary>
        /// sets the esupport object response
        /// </summary>
        /// <param name="response">response parameters</param>
        public void SetResponse(EsupportResponseParam response)
        {
            try
            {
                lock (_syncObject)
                {
                    // Same lookup as the other overload, but nothing is logged when no entry
                    // matches.
                    var req = _requestList.Find(x => x.Key.Equals(response.key)) ?? _requestList.Find(x => x.Request != null && x.Request.CommandKey == response.CommandKey);
                    if (req != null)
                    {
                        req.Response = response.Response;
                        req.Request.WaitHandler.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in SetResponse method : {ex.Message}");
            }
        }

        /// <summary>
        /// gets the esupport response
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>object</returns>
        public object GetResponse(string key)
        {
            object requestResponse = null;
            try
            {
                lock (_syncObject)
                {
                    // Lookup is by key only, with no command-key fallback. The entry is removed
                    // and its handle disposed, so a second call with the same key returns null; a
                    // call made before SetResponse also removes the entry, and a later SetResponse
                    // then finds nothing under that key.
                    var req = _requestList.Find(x => x.Key.Equals(key));
                    if (req != null)
                    {
                        requestResponse = req.Response;
                        _requestList.Remove(req);
                        req.Request.WaitHandler.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in GetResponse method : {ex.Message}");
            }
            return requestResponse;
        }

        /// <summary>
        /// gets the esupport request params
        /// </summary>
        /// <param name="requestObj"></param>
        public Dictionary<string, string> GetESupportRequestParams(EsupportRequest requestObj)
        {
            try
            {
                if (requestObj != null && requestObj.Request != null)
                {
                    // A Request that is not a Dictionary<string, string> (for example after
                    // SetResponse has replaced it with a response) throws InvalidCastException,
                    // which is logged; that case and a null request both return an empty
                    // dictionary.
                    return (Dictionary<string, string>)requestObj.Request;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in GetESupportRequestParams method : {ex.Message}");
            }
            return new Dictionary<string, string>();
        }
    }
}
