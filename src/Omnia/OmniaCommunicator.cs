/*
 * Posts each controller's diagnostic status, merged with the current alarms, as JSON to the
 * configured controller alarms endpoint. One REST client is resolved per Send call and reused for
 * every item. A failed item is logged and skipped. The loop stops early only when a failure
 * happens after a deadline set from the resend interval. A final summary logs how many items were
 * sent and the elapsed time.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Omnia
{
    public class OmniaCommunicator : ISiteStatusAgent
    {
        readonly IDependencyResolver dependencyResolver;
        readonly IDiagnosticStatusParser statusParser;
        readonly IScatsAdapterConfig config;
        readonly IOmniaRestConfig restConfig;
        readonly IJsonSerializer jsonSerializer;

        public OmniaCommunicator(IDependencyResolver dependencyResolver, IDiagnosticStatusParser statusParser,  IScatsAdapterConfig config, IOmniaRestConfig restConfig, IJsonSerializer jsonSerializer)
        {
            // Every dependency is required, so construction fails at once with
            // ArgumentNullException instead of later inside Send.
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
            this.statusParser = statusParser ?? throw new ArgumentNullException(nameof(statusParser));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.restConfig = restConfig ?? throw new ArgumentNullException(nameof(restConfig));
            this.jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
        }

        public void Send(DiagnosticStatusCollection diagnostics, AlarmCollection alarms)
        {
            var start = DateTime.Now;
            // The interval is read as seconds: with 60, the deadline is start plus 60 s.
            var timeout = start.AddSeconds(config.ResendControllerStatusInterval);
            int ok = 0;
            // The REST configuration is handed to the resolver as a named "config" argument when
            // the client is created.
            var restClient = dependencyResolver.Resolve<IRestClient>(new Tuple<string, object>("config", restConfig));
            foreach (var item in diagnostics)
            {
                try
                {
                    // The parser combines this item with the whole alarm collection, and the
                    // serialized result is also the body posted below.
                    string content = jsonSerializer.Serialize(statusParser.Parse(item, alarms));
                    Logger.Debug(content);
                    Logger.Debug("Sending diagnostic status and alarms for controller \"" +item.AssociatedAsset + "\"");
                    var request = restClient.CreateRequest();
                    request.EndPoint = config.ControllerAlarmsApi;
                    request.Method = System.Net.Http.HttpMethod.Post;
                    request.AddHeaderAccept("application/json");
                    // The token and the item's associated asset identifier are both sent as
                    // request parameters.
                    request.AddParameter(new RestParameter("token", config.ControllerAlarmsApiToken));
                    request.AddParameter(new RestParameter("guid", item.AssociatedAsset));
                    request.AddStringContent(content, "application/json");
                    var response = restClient.SendRequest(request);
                    Logger.Debug($"Received from OMNIA Server diagnostic status response: {response.StatusCode} for controller \"{item.AssociatedAsset}\"");
                    // An item counts as sent once SendRequest returns, whatever status code the
                    // response carries.
                    ok++;
                }
                catch(Exception e)
                {
                    Logger.Warn($"Send diagnostic status failed: {e.Message}", e);
                    // The deadline is checked only after a failure, so successful sends never end
                    // the loop, however long they take.
                    if(timeout < DateTime.Now)
                    {
                        Logger.Warn($"Task timed out");
                        break;
                    }
                }
            }
            // With five items and three successes this logs "3/5 … in 1.234 s"; the total comes
            // from diagnostics.Items.
            Logger.Info($"{ok}/{diagnostics.Items.Count} site diagnostics and alarms sent to OmniaServer in " + (DateTime.Now - start).TotalSeconds.ToString("F3") + " s.");
        }

        public void Send(AlarmCollection alarms)
        {
            // This overload only logs a debug message and sends nothing; alarms reach the server
            // only through the overload that takes diagnostics.
            Logger.Debug("Don't call this method, Send alarms with diagnostics!");
        }
    }
}
