/*
 * Supplies commercial-build answers to IProjectHelper. The DSD port can be enabled, and only
 * methods in AppConstants.eSupportCanExecuteList may run. The client version and type are chosen
 * once, at construction.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
using System;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.ProjectHelper
{
    public class CommercialHelper : IProjectHelper
    {
        private Tuple<string, string> ClientVersionType;

        public CommercialHelper()
        {
            SetClientInfo();
        }
        private void SetClientInfo()
        {
            // A ProcessorArchitecture equal to the string "12" picks the Arm commercial version,
            // and any other value, including null, picks the standard one. The type is SAComm
            // either way.
            if (UnityResolver.ProcessorArchitecture == "12")
            {
                ClientVersionType = new Tuple<string, string>(AppConstants.EsupportCommercialArmClientVersion, ESupportClientType.SAComm.ToString());
            }
            else
            {
                ClientVersionType = new Tuple<string, string>(AppConstants.EsupportCommercialClientVersion, ESupportClientType.SAComm.ToString());
            }
            return;
        }

        public bool CanEnableDsdPort()
        {
            return true;
        }

        public bool CanExecuteESupportAssistRequest(string serviceMethod)
        {
            return AppConstants.eSupportCanExecuteList.Contains(serviceMethod);
        }

        /// <summary>
        /// Returns the same tuple instance on every call.
        /// </summary>
        public Tuple<string, string> PopulateClientVersionAndType()
        {
            return ClientVersionType;
        }
    }
}
