using System;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.ProjectHelper
{
    /// <summary>
    /// Consumer edition: reports SAConsumer and admits every request, whatever the method name.
    /// </summary>
    public class ConsumerHelper : IProjectHelper
    {
        private Tuple<string, string> ClientVersionType;

        public ConsumerHelper()
        {
            SetClientInfo();
        }
        private void SetClientInfo()
        {
            if (UnityResolver.ESupportInstalledBuild == EProjectType.SAProper)
            {
                if (UnityResolver.ProcessorArchitecture == "12")
                {
                    ClientVersionType = new Tuple<string, string>("11.1.0.0", ESupportClientType.SAConsumer.ToString());
                }
                else
                {
                    ClientVersionType = new Tuple<string, string>("10.1.0.0", ESupportClientType.SAConsumer.ToString());
                }
            }
            else
            {
                if (UnityResolver.ProcessorArchitecture == "12")
                {
                    ClientVersionType = new Tuple<string, string>("11.0.1.0", ESupportClientType.SAConsumer.ToString());
                }
                else
                {
                    ClientVersionType = new Tuple<string, string>("10.0.58.0", ESupportClientType.SAConsumer.ToString());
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
            // Always true, so the serviceMethod argument is not checked in this edition.
            return true;
        }

        public Tuple<string, string> PopulateClientVersionAndType()
        {
            return ClientVersionType;
        }
    }
}
