// Example host: does the agent's part and no more. It builds the stand-in agent from a machine
// data file, loads the plug-in, starts it and its HTTP service, prints the port, raises each
// event typed on standard input (its name, then optionally a space and the event's data), and
// stops the service when the input ends.
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.Plugin.Esupport;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.StandIn;
using Torritix.SupportAssist.Client.WebServiceLayer;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: example <machine data file>");
    return 2;
}

Agent agent = Agent.FromFile(args[0]);
var plugin = new EsupportProcessor(agent);
var info = plugin.GetAgentPluginInfo();
Console.WriteLine($"Plug-in: {info.PluginName} {info.PluginGuid} version {info.PluginVersion} (API {info.PluginApiVersion}), enabled: {info.PluginEnabled}");
Console.WriteLine($"Description: {info.PluginDescription}");
Console.WriteLine($"Service type: {await plugin.GetServiceTypeAsync()}");

plugin.OnStartPlugin();
await plugin.StartEsupportServiceAsync();
var listener = (HttpListenerServiceFacade)UnityResolver.ServiceProvider.GetService<IHttpListener>();
Console.WriteLine(SpinWait.SpinUntil(() => listener.IsListening, TimeSpan.FromSeconds(10))
    ? $"Listening on http://localhost:{listener.Port}/"
    : "The service is not running (no consent to gather data).");
Console.WriteLine("Type an event name to raise it (e.g. EsupportSessionChanged); end the input to stop.");

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Trim().Split(' ', 2);
    if (parts[0].Length > 0)
    {
        bool handled = agent.RaiseEvent(parts[0], parts.ElementAtOrDefault(1));
        Console.WriteLine(handled ? $"Raised {parts[0]}" : $"No handler is registered for {parts[0]}");
    }
}

await plugin.StopEsupportServiceAsync();
plugin.OnStopPlugin();
Console.WriteLine("Stopped.");
return 0;
