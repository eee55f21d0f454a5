/*
 * Runs as a hosted service that links a message broker to a TCP connection with the traffic
 * controller system, and reads database connection settings at start-up. The constructor checks
 * its dependencies, creates the log directory and builds a static SQL connection string from the
 * configured connection list. ExecuteAsync attaches every broker and TCP event handler first, then
 * connects the broker, subscribes to the configured queues and starts the TCP connect task. Broker
 * messages are routed by runtime type to the response, command or emergency handlers. Received TCP
 * data is split into messages, and each one is typed and handed to the delegate that
 * ProcessTcpMessage picks. Connect, disconnect and socket-error events drive reconnection through
 * SingleToken fields, and shared state is kept in dictionaries with their own lock objects.
 */
using Newtonsoft.Json;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataAccess;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TcpClient = Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.TcpClient;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public partial class ScatsAdapter : HostedServiceBase
    {
        private readonly ISiteStatusAgent siteStatusCommunicator;
        private readonly IDependencyResolver dependencyResolver;

        /// <summary>
        /// Splits each TCP receive event into separate byte-array messages, which
        /// TcpMessageReceived then handles one at a time.
        /// </summary>
        private readonly ITcpMessageParser tcpMessageParser;
        /// <summary>
        /// Provides the converter methods that CommandReceived passes to SendScatsRequest, one for
        /// each request type.
        /// </summary>
        private readonly ICommandMessageParser commandMessageParser;

        private readonly IMessageBroker messageBroker;
        /// <summary>
        /// Its Connected, Disconnected, SocketError and MessageReceived events are wired in
        /// ExecuteAsync.
        /// </summary>
        private readonly ITcpClient tcpClient;
        private readonly IJsonSerializer jsonSerializer;

        /// <summary>
        /// Supplies SystemUid to filter commands, Queues to subscribe and UserId for dwell
        /// requests.
        /// </summary>
        private readonly IScatsAdapterConfig config;

        /// <summary>
        /// Used by EmergencyCommandReceived to look up the target asset from the command's asset
        /// id.
        /// </summary>
        private readonly IStatusMap statusMap;

        /// <summary>
        /// Static, so every instance shares it. It stays null when no configured connection
        /// matches, and when several match, the last one enumerated wins.
        /// </summary>
        public static string sOmniaConn;

        // token
        private SingleToken dateTimeToken = new SingleToken();
        private SingleToken signalFeedbackToken = new SingleToken();
        /// <summary>
        /// TcpConnected cancels it. TcpReconnect checks IsValid on it and only starts a new connect
        /// task when that returns false.
        /// </summary>
        private SingleToken tcpReconnectToken = new SingleToken();

        private SingleToken sendingSiteStatusToken = new SingleToken();

        private SingleToken checkScatsIsActiveToken = new SingleToken();

        private SingleToken sendValidationToken = new SingleToken();
        private SingleToken sendAnagraphicsToken = new SingleToken();

        // alarm
        private readonly Dictionary<string, Alarm> activeSitesAlarms = new Dictionary<string, Alarm>();

        /// <summary>
        /// Null until the first TCP message arrives, and set again for each message parsed after
        /// that.
        /// </summary>
        private DateTime? lastTcpResponseTime = null;
        private DateTime? scatsDateTime = null;
        /// <summary>
        /// Cleared by TcpReconnect. TcpReconnect does not touch authorized.
        /// </summary>
        private bool authenticated = false;
        private bool authorized = false;
        /// <summary>
        /// Set to the current time at construction and again whenever CommandReceived sees an
        /// AlignCommand.
        /// </summary>
        private DateTime tNextAlign = DateTime.Now;

        private readonly Dictionary<ushort, ushort> availableSites = new Dictionary<ushort, ushort>(); // used as list

        private Dictionary<ushort, ushort> inaccesibleSites = new Dictionary<ushort, ushort>();

        private bool taskStarted = false;

        private readonly ICrypter _security;

        /// <summary>
        /// Every dependency is required and is checked for null straight away, so a missing
        /// registration fails at construction rather than later inside an event handler.
        /// </summary>
        public ScatsAdapter(ISiteStatusAgent siteStatusCommunicator,
                            IDependencyResolver dependencyResolver,
                            ITcpMessageParser tcpMessageParser,
                            ICommandMessageParser commandMessageParser,
                            IMessageBroker messageBroker,
                            ITcpClient tcpClient,
                            IScatsAdapterConfig config,
                            IStatusMap statusMap,
                            IJsonSerializer jsonSerializer,
                            ICrypter security,
                            IDatabaseConfig configDB)
        {
            this.siteStatusCommunicator = siteStatusCommunicator ?? throw new ArgumentNullException(nameof(siteStatusCommunicator));

            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));

            this.tcpMessageParser = tcpMessageParser ?? throw new ArgumentNullException(nameof(tcpMessageParser));
            this.commandMessageParser = commandMessageParser ?? throw new ArgumentNullException(nameof(commandMessageParser));

            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.tcpClient = tcpClient ?? throw new ArgumentNullException(nameof(tcpClient));
            this.config = config ?? throw new ArgumentNullException(nameof(config));

            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));

            this.jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));

            _security = security ?? throw new ArgumentNullException(nameof(security));

            // log directory
            System.IO.Directory.CreateDirectory(logPath);

            // omnia database parameters
            if (configDB == null)
            {
                // This check runs only after the log directory has been created, so a null
                // configDB still leaves the directory behind.
                throw new ArgumentNullException(nameof(configDB));
            }
            // Only entries whose DataBase is the fixed name are used. The stored password goes
            // through ICrypter.Decrypt before it is placed in the string. For example, Server
            // "srv", Username "u" and Name "db" give "Data Source=srv;UID=u;PWD=" + decrypted
            // password + ";Initial Catalog=db".
            foreach (ConnectionData conn in configDB.Connections)
            {
                if (conn.DataBase == "Omnia")
                {
                    String sPassword = _security.Decrypt(conn.Password);

                    sOmniaConn = "Data Source=" + conn.Server + ";UID=" + conn.Username
                                 + ";PWD=" + sPassword + ";Initial Catalog=" + conn.Name;
                }
            }
        }

        /// <summary>
        /// Handlers are attached before the broker connects and before the TCP connect task starts,
        /// so no early event is missed. The method returns a completed task right away, and all
        /// further work runs from events and the started tasks.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            messageBroker.MessageReceived += MessageBrokerMessageReceived;

            tcpClient.Connected += TcpConnected;
            tcpClient.Disconnected += TcpDisconnected;
            tcpClient.SocketError += TcpSocketError;
            tcpClient.MessageReceived += TcpMessageReceived;

            messageBroker.Connect();
            messageBroker.Subscribe(config.Queues);

            StartTcpConnectTask();

            return Task.CompletedTask;
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // Only the signal feedback token is cancelled here before the base stop logic runs.
            signalFeedbackToken.Cancel();

            return base.StopAsync(cancellationToken);
        }

        private void MessageBrokerMessageReceived(object sender, MessageEventArgs e)
        {
            // A Response counts only when its Content is an Asset. Any other Response fails this
            // test and the later type tests, and ends in the unknown-type warning.
            if (e.Message is Response response
                && response.Content is Asset asset)
            {
                Logger.Debug("from broker received response message");

                ResponseReceived(response.Status, asset);
            }
            else if (e.Message is CommandCollection commands)
            {
                // The flag is true when any command has a parameter whose key is exactly "ACTION".
                // The Equals check is case-sensitive.
                Logger.Debug("from broker received commands, isActionlist: " + commands.Items.Any(x => x.Parameters.Any(z => z.Key.Equals("ACTION"))));

                CommandReceived(commands);
            }
            else if (e.Message is EmergencyCommand emgcmd)
            {
                EmergencyCommandReceived(emgcmd);
            }
            else
            {
                Logger.Warn("received unknown message type");
            }
        }

        //---------------------------- dictSites ----------------------------
        public static DataModel.SiteStatusMemory GetSiteStatusMemory(int SiteId)
        {
            DataModel.SiteStatusMemory tSSMem;

            // The lock makes the lookup and the insert one step. Two callers with the same new id
            // therefore cannot both try to Add, which would throw on the duplicate key, and they
            // get the same instance back.
            lock (dictSites)
            {
                if (!dictSites.TryGetValue(SiteId, out tSSMem))
                {
                    tSSMem = new DataModel.SiteStatusMemory();
                    dictSites.Add(SiteId, tSSMem);
                }
            }

            return tSSMem;
        }

        //-----------------------------------------------------------------------------------

        private void ResponseReceived(ResponseStatusType status, Asset asset)
        {
            // The outcome is only logged. The follow-up below depends on whether the asset's
            // ExternalId is waiting in sitesSentToAssetManager.
            if (status == ResponseStatusType.Ok)
            {
                Logger.Info($"{asset.Type.ToString()} \"{asset.ExternalId}\" correctly inserted");
            }
            else
            {
                Logger.Warn($"Insert of {asset.Type.ToString()} \"{asset.ExternalId}\" failed: {status.ToString()}");
            }

            // sitesSentToAssetManager stays null until it is created, so the null check comes
            // first. The graphics request goes out only on Ok, but the entry is removed either
            // way, so a failed insert is not followed up here.
            if (sitesSentToAssetManager != null
                && sitesSentToAssetManager.ContainsKey(asset.ExternalId))
            {
                // start data request for this site
                if (status == ResponseStatusType.Ok)
                {
                    SendSiteGraghicsRequest(sitesSentToAssetManager[asset.ExternalId]);
                }
                sitesSentToAssetManager.Remove(asset.ExternalId);
            }
            // The asset is removed from the signal group, traffic detector and phase agents
            // whatever the status was.
            GetAgent(AssetType.SignalGroup).Remove(asset);
            GetAgent(AssetType.TrafficDetector).Remove(asset);
            GetAgent(AssetType.Phase).Remove(asset);
        }

        //-------------------------------- dictRegions --------------------------------
        private Dictionary<int, string> dictRegions = new Dictionary<int, string>();

        private void CommandReceived(CommandCollection commandColl)
        {
            Logger.Debug("Received commands: " + JsonConvert.SerializeObject(commandColl));

            // Only the command side is lower-cased, so a SystemUid that contains capitals never
            // matches. For example, a config value of "Sys1" rejects every command.
            List<Command> commands = commandColl.Items.Where(x => x.AssociatedSystem.ToLower() == config.SystemUid).ToList();
            if (commands == null || !commands.Any()) return;

            // Each command type is tested on its own, so one collection can trigger several
            // handlers in this order: align, trigger, site status, dwell, action list, freeze
            // dwell, incident plan.
            if (commands.Any(x => x.Type == CommandType.AlignCommand))
            {
                tNextAlign = DateTime.Now;
            }

            if (commands.Any(x => x.Type == CommandType.StartTrigger || x.Type == CommandType.StopTrigger))
            {
                StartStopSignalFeedback(commands);
            }

            if (commands.Any(x => x.Type == CommandType.SiteStatusRequestCommand))
            {
                // send request
                SendStartSiteStatusRequest(commands);
            }

            if (commands.Any(x => x.Type == CommandType.DwellRequest))
            {
                SendScatsRequest(commands,
                                 new CommandType[] { CommandType.DwellRequest },
                                 commandMessageParser.ToDwellRequest);
            }

            if (commands.Any(x => x.Type == CommandType.ActionListRequest))
            {
                SendScatsRequest(commands,
                                 new CommandType[] { CommandType.ActionListRequest },
                                 commandMessageParser.ToActionListRequest);
            }

            if (commands.Any(x => x.Type == CommandType.FreezeDwellRequest))
            {
                // Freeze dwell commands are converted by ToLocksAndTrimsRequest, not by a
                // dwell-specific converter.
                SendScatsRequest(commands,
                                 new CommandType[] { CommandType.FreezeDwellRequest },
                                 commandMessageParser.ToLocksAndTrimsRequest);
            }

            if (commands.Any(x => x.Type == CommandType.IncidentPlanRequest))
            {
                SendScatsRequest(commands,
                                 new CommandType[] { CommandType.IncidentPlanRequest },
                                 commandMessageParser.ToIncidentPlanRequest);
            }
        }

        private void EmergencyCommandReceived(EmergencyCommand emgcmd)
        {
            Logger.Debug("Emergency command received: " + JsonConvert.SerializeObject(emgcmd));

            DwellRequest dwrq = new DwellRequest();

            try
            {
                // An empty AssociatedSystem is accepted for any system. Unlike CommandReceived,
                // this comparison does not lower-case the value.
                if (emgcmd.AssociatedSystem != ""
                    && emgcmd.AssociatedSystem != config.SystemUid)
                {
                    Logger.Info("Emergency command not for my system: " + emgcmd.AssociatedSystem);

                    return;
                }

                Asset tAsset = statusMap.Asset.Get(emgcmd.AssociatedAsset);
                // The asset must exist and be an Intersection, because its Code is used as the
                // site number.
                if (tAsset == null || tAsset.Type != AssetType.Intersection)
                {
                    Logger.Warn("Emergency command, site not found: " + emgcmd.AssociatedAsset);

                    return;
                }

                // If Code is not a number or lies outside 0 to 65535, ushort.Parse throws and the
                // catch below logs it. For example, "70000" raises an OverflowException. The
                // post-increment takes the current value of the static dwell counter and then
                // advances it.
                dwrq = new DwellRequest
                {
                    SiteId = ushort.Parse(tAsset.Code),
                    UserId = config.UserId,
                    SequenceNumber = CommandMessageParser.dwellSequenceNumber++,
                    PreferredDwellPhase = (Phase)emgcmd.Action,
                    DwellDuration = emgcmd.Duration
                };
                // A duration of zero replaces the requested phase with default(Phase), the enum's
                // zero value.
                if (emgcmd.Duration == 0)
                {
                    dwrq.PreferredDwellPhase = default(Phase);
                }
                Logger.Info($"Emergency command -> dwell request site {dwrq.SiteId} phase {dwrq.PreferredDwellPhase} for {dwrq.DwellDuration} s");

                SendScatsRequest(dwrq);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Emergency command failed: {ex.Message}");
            }
        }

        private void TcpConnected(object sender, ConnectionEventArgs e)
        {
            Logger.Info("Tcp client connected");

            // Cancelling the reconnect token lets a later TcpReconnect start a fresh connect task.
            tcpReconnectToken.Cancel();

            StartSendValidationRequestTask();
        }

        private void TcpDisconnected(object sender, ConnectionEventArgs e)
        {
            Logger.Error("Tcp disconnected");

            TcpReconnect();
        }

        private void TcpSocketError(object sender, ErrorEventArgs e)
        {
            Logger.Error($"{(int)e.Error} - {e.Error}");

            // Only ConnectionAborted leads to a reconnect. Every other socket error is only
            // logged.
            if (e.Error == SocketError.ConnectionAborted)
            {
                TcpReconnect();
            }
        }

        /// <summary>
        /// Both TcpDisconnected and TcpSocketError can call this. The request tasks are always
        /// stopped, but the no-info notice and the new connect task depend on the IsValid check.
        /// </summary>
        private void TcpReconnect()
        {
            StopRequestTasks();

            authenticated = false;

            if (!tcpReconnectToken.IsValid())
            {
                SendControllersNoInfoToOmnia();

                StartTcpConnectTask();
            }
        }

        private void TcpMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // tNow is taken once for the whole receive event, so every message in it shares the
            // same start time, while the end time is read for each message.
            DateTime tNow = Clock.Now;
            foreach (byte[] message in tcpMessageParser.Parse(e))
            {
                try
                {
                    lastTcpResponseTime = Clock.Now;

                    // The message type is read from byte offset 0 of each parsed message.
                    MessageType msgType = ScatsUtils.GetMessageType(message, 0);

                    Logger.Debug($"{msgType} response received: " + BitConverter.ToString(message));

                    // ProcessTcpMessage returns the handler delegate for this type, which is then
                    // called with both timestamps and the raw bytes.
                    ProcessTcpMessage(msgType).Invoke(new ResponseEventArgs(msgType, tNow, Clock.Now, message));
                }
                catch (Exception ex)
                {
                    Logger.Warn("Tcp message received not valid: " + ex.Message + "\nResponse: " + BitConverter.ToString(message), ex);
                }
            }
        }

        /// <summary>
        /// These lock objects are readonly, so the reference that threads lock on can never be
        /// swapped out.
        /// </summary>
        private readonly Object activeSitesAlarmsLock = new Object();
        private readonly Object inaccesibleSitesLock = new Object();
        private readonly Object availableSitesLock = new Object();
        private readonly Object currentSiteStatusRequestLock = new Object();
        private readonly Object queryResponseLock = new Object();
        private readonly Object sitesSentToAssetManagerLock = new Object();

        private SiteStatusRequest currentSiteStatusRequest = null;

        private QueryType queryType;
        private string[] queryFields = null;
        private List<string[]> queryResponse = null;

        // create sites that was requested to the asset manager
        private Dictionary<string, int> sitesSentToAssetManager = null;

        private SqlConnection dbOmnia;

        private Dictionary<int, int> ContrCodes = new Dictionary<int, int>(); // siteId, ControllerID

        // subsystem for each site: (site, (subsys1, subsys2, ..) )
        private Dictionary<int, List<int>> dictSubsystems = new Dictionary<int, List<int>>();

        private int newControllerPlanID = 0;

        /// <summary>
        /// Readonly, so the list instance stays the same while its contents change.
        /// </summary>
        private readonly List<ushort> listSitesFastPoll = new List<ushort>();
        
        /// <summary>
        /// A ConcurrentDictionary, so it can be read and written without one of the lock objects
        /// above.
        /// </summary>
        private ConcurrentDictionary<int, DateTime> _signalGroupDataDictionary = new ConcurrentDictionary<int, DateTime>();
    }
}
