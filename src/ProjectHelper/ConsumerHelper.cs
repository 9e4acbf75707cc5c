/*
 * Supplies consumer-build answers to IProjectHelper: the DSD port can be enabled and every service
 * method is allowed. The client version is fixed at construction from the installed build and the
 * processor architecture, and the type is always SAConsumer.
 */
using System;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.ProjectHelper
{
    public class ConsumerHelper : IProjectHelper
    {
        private Tuple<string, string> ClientVersionType;

        public ConsumerHelper()
        {
            SetClientInfo();
        }
        private void SetClientInfo()
        {
            // There are four outcomes. An SAProper build picks a UC version and any other build
            // picks a Consumer version, each in its Arm variant when ProcessorArchitecture is the
            // string "12". For example, a build that is not SAProper with "12" yields
            // EsupportConsumerArmClientVersion.
            if (UnityResolver.ESupportInstalledBuild == EProjectType.SAProper)
            {
                if (UnityResolver.ProcessorArchitecture == "12")
                {
                    ClientVersionType = new Tuple<string, string>(AppConstants.EsupportUCARMClientVersion, ESupportClientType.SAConsumer.ToString());
                }
                else
                {
                    ClientVersionType = new Tuple<string, string>(AppConstants.EsupportUCClientVersion, ESupportClientType.SAConsumer.ToString());
                }
            }
            else
            {
                if (UnityResolver.ProcessorArchitecture == "12")
                {
                    ClientVersionType = new Tuple<string, string>(AppConstants.EsupportConsumerArmClientVersion, ESupportClientType.SAConsumer.ToString());
                }
                else
                {
                    ClientVersionType = new Tuple<string, string>(AppConstants.EsupportConsumerClientVersion, ESupportClientType.SAConsumer.ToString());
                }
            }
            return;
        }

        public bool CanEnableDsdPort()
        {
            return true;
        }

        public bool CanExecuteESupportAssistRequest(string serviceMethod)
        {
            // Ignores serviceMethod, unlike CommercialHelper, which checks an allow list.
            return true;
        }

        public Tuple<string, string> PopulateClientVersionAndType()
        {
            return ClientVersionType;
        }
    }
}
