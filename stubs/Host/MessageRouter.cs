// Stand-in for the agent host's MessageRouter library (not here): hands a message to the
// registered handler named after it. See README.
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.MessageRouter.Handler
{
    public interface IBaseHandler
    {
        void Invoke(BaseCommand message);
        void Invoke(MessageResponse message);
    }

    public abstract class BaseHandler : IBaseHandler
    {
        protected BaseHandler(IMessageRouterManager messageRouterManager)
        {
            MessageRouter = messageRouterManager;
        }

        protected IMessageRouterManager MessageRouter { get; set; }

        public virtual void Invoke(BaseCommand message)
        {
        }

        public virtual void Invoke(MessageResponse message)
        {
        }
    }
}

namespace Torritix.SupportAssist.Client.MessageRouter
{
    public interface IMessageRouterManager
    {
        /// <summary>Hands the command to the handler named MessageId + "Api".</summary>
        void ProcessInternalRequest(BaseCommand command);

        /// <summary>Hands a response to the handler of the job whose request it answers (job kind + "Api").</summary>
        void ProcessInternalResponse(MessageResponse response, List<JobDetails> jobDetails);
    }

    /// <summary>The sources whose messages the router serves.</summary>
    public class MessageRouterSources
    {
        public List<EClientSource> Sources { get; set; }
    }

    public static class MessageRouterContainer
    {
        public static void InitializeMessageRouter(IServiceCollection services, List<EClientSource> sources)
        {
            services.AddSingleton(new MessageRouterSources { Sources = sources });
        }
    }

    public class MessageRouterManager : IMessageRouterManager
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MessageRouterManager));
        private readonly IServiceProvider serviceProvider;

        public MessageRouterManager(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public void ProcessInternalRequest(BaseCommand command)
        {
            Find(command.MessageId)?.Invoke(command);
        }

        public void ProcessInternalResponse(MessageResponse response, List<JobDetails> jobDetails)
        {
            JobDetails job = jobDetails?.FirstOrDefault(j => response.RequestDetails?.Any(r => r.RequestId == j.RequestId) ?? false);
            if (job == null)
            {
                Logger.Info($"No job in progress for the response to {response.MessageId}; dropped");
                return;
            }
            Find(job.MessageId.ToString())?.Invoke(response);
        }

        private IBaseHandler Find(string messageId)
        {
            IBaseHandler handler = serviceProvider.GetServices<IBaseHandler>().FirstOrDefault(h => h.GetType().Name == messageId + "Api");
            if (handler == null)
            {
                Logger.Error($"No handler registered for {messageId}");
            }
            return handler;
        }
    }
}
