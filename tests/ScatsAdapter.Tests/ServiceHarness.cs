/*
 * Supplies the moving parts that the end-to-end tests share. ScatsPeer listens on a loopback port,
 * splits what the service sends into frames, stores them for the tests to poll and answers each
 * licence validation at once; Frames builds the frames the peer sends back. ServiceHost builds the
 * service through DependencyFactory with the peer's port and per-host queue and topic names.
 * BrokerProbe, made by ServiceHost.Probe on a broker of its own, collects what the service
 * publishes. Tests in the assembly run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// Plays the SCATS central system on a loopback port: keeps every frame it gets and answers the
    /// licence validation with the status the test chose.
    /// </summary>
    public sealed class ScatsPeer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back once the listener has
        /// started.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Written by the read thread and read by the test thread, so every access takes its lock.
        /// </summary>
        private readonly List<byte[]> frames = new List<byte[]>();
        /// <summary>
        /// The most recently accepted connection; Send writes to it.
        /// </summary>
        private Socket client;

        public ScatsPeer(ValidationStatus validation = ValidationStatus.Success)
        {
            this.Validation = validation;
            // The listener starts before the accept thread and before the constructor returns, so
            // Port is valid for the ServiceHost built next.
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Read each time a validation request arrives, so a test can change it while the service
        /// runs.
        /// </summary>
        public ValidationStatus Validation { get; set; }

        public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

        public void Send(byte[] frame)
        {
            // Waits up to five seconds for the service to connect before sending.
            this.WaitUntil(() => this.client != null, "no client connected");
            this.client.Send(frame);
        }

        /// <summary>
        /// Frames of that type received so far.
        /// </summary>
        public List<byte[]> Received(MessageType type)
        {
            lock (this.frames)
            {
                // Byte 2 of every stored frame is its type.
                return this.frames.Where(f => f[2] == (byte)type).ToList();
            }
        }

        public byte[] WaitFor(MessageType type, int count = 1, int timeoutMs = 5000)
        {
            this.WaitUntil(() => this.Received(type).Count >= count, $"{count} {type} frame(s) expected", timeoutMs);
            // count is 1-based: this returns the count-th frame of that type, which can be newer
            // than one a test saw before.
            return this.Received(type)[count - 1];
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds and fails with the message once the time is
        /// up. The condition runs on every poll, so a condition with side effects repeats them.
        /// </summary>
        public void WaitUntil(Func<bool> condition, string message, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, message);
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptSocket throw, which ends the accept loop.
            this.listener.Stop();
            this.client?.Dispose();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var socket = this.listener.AcceptSocket();
                    // A reconnect replaces the client, and each connection gets its own read
                    // thread and buffer.
                    this.client = socket;
                    new Thread(() => this.Read(socket)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void Read(Socket socket)
        {
            var pending = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = socket.Receive(buffer)) > 0)
                {
                    pending.AddRange(buffer.Take(n));
                    // A frame is cut once its full length plus the two length bytes are buffered;
                    // leftover bytes wait for the next receive.
                    while (pending.Count >= 3 && pending.Count >= (pending[0] << 8 | pending[1]) + 2)
                    {
                        var frame = pending.Take((pending[0] << 8 | pending[1]) + 2).ToArray();
                        pending.RemoveRange(0, frame.Length);
                        lock (this.frames)
                        {
                            this.frames.Add(frame);
                        }
                        if (frame[2] == (byte)MessageType.LicenceValidation)
                        {
                            // Validation is answered on the socket it came in on, right after the
                            // frame is stored.
                            socket.Send(Frames.Validation(this.Validation));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // connection closed
            }
        }
    }

    /// <summary>
    /// Frames the peer sends: two length bytes (type byte plus body), the type, the body.
    /// </summary>
    public static class Frames
    {
        public static byte[] Frame(MessageType type, params byte[] body)
        {
            // The length counts the type byte, so an empty body gives 0, 1, type.
            var length = body.Length + 1;
            return new byte[] { (byte)(length >> 8), (byte)length, (byte)type }.Concat(body).ToArray();
        }

        /// <summary>
        /// Success gets a five-byte body; any other status is sent as its single byte.
        /// </summary>
        public static byte[] Validation(ValidationStatus status) =>
            status == ValidationStatus.Success
                ? Frame(MessageType.LicenceValidation, 0, 1, 0x10, 0x41, 7)
                : Frame(MessageType.LicenceValidation, (byte)status);

        /// <summary>
        /// SCATS sends its local time.
        /// </summary>
        public static byte[] DateTime(DateTime local) =>
            Frame(MessageType.DateTime, (byte)(local.Year >> 8), (byte)local.Year, (byte)local.Month, (byte)local.Day,
                  (byte)local.Hour, (byte)local.Minute, (byte)local.Second);
    }

    /// <summary>
    /// Listens on the broker topics the service publishes to and keeps what arrives.
    /// </summary>
    public sealed class BrokerProbe
    {
        private readonly List<object> messages = new List<object>();

        public BrokerProbe(IMessageBroker broker, params string[] topics)
        {
            // The handler is attached before Subscribe, so messages arriving right after
            // subscribing are kept.
            broker.MessageReceived += (sender, e) =>
            {
                lock (this.messages)
                {
                    this.messages.Add(e.Message);
                }
            };
            broker.Subscribe(topics.ToList());
        }

        public List<T> Received<T>()
        {
            lock (this.messages)
            {
                return this.messages.OfType<T>().ToList();
            }
        }

        public T WaitFor<T>(Func<T, bool> condition = null, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                // Takes the first stored message of type T that matches, or any one when no
                // condition is given.
                var found = this.Received<T>().FirstOrDefault(m => condition == null || condition(m));
                if (found != null)
                {
                    return found;
                }
                Assert.True(DateTime.Now < end, $"no {typeof(T).Name} on the broker");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// The service as the program builds it: DependencyFactory over the shipped settings, with the
    /// peer's port, short intervals, a queue and topics of its own and the test's assets.
    /// </summary>
    public sealed class ServiceHost : IDisposable
    {
        /// <summary>
        /// Temp file holding the test's assets; Dispose deletes it.
        /// </summary>
        private readonly string assetsFile = Path.GetTempFileName();
        private readonly string id;

        static ServiceHost()
        {
            // The service's loops block pool threads; without spare ones each start waits for the pool to grow.
            ThreadPool.SetMinThreads(64, 64);
        }

        public ServiceHost(ScatsPeer peer, IEnumerable<Asset> assets, IDictionary<string, string> settings = null)
        {
            this.Peer = peer;
            // Null assets are written as an empty list.
            File.WriteAllText(this.assetsFile, JsonConvert.SerializeObject(assets ?? new Asset[0]));
            // Eight hex characters that make the queue and topic names unique to this host.
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            // One-second intervals keep reconnects, date/time requests and status resends inside
            // the tests' waits.
            var overrides = new Dictionary<string, string>
            {
                ["TcpClient:Port"] = peer.Port.ToString(),
                ["StatusMap:AssetsFile"] = this.assetsFile,
                ["ScatsAdapter:LicenceKey"] = new string('k', 32),
                ["ScatsAdapter:ReconnectInterval"] = "1",
                ["ScatsAdapter:DateTimeRequestInterval"] = "1",
                ["ScatsAdapter:ResendControllerStatusInterval"] = "1",
                ["ScatsAdapter:Queues:0"] = "queue-" + id,
            };
            foreach (var topic in new[] { "SignalFeedback", "DetectorCount", "Alarm", "DiagnosticStatus", "ToAssetManager", "EmergencyNotification" })
            {
                // Each send topic is its setting suffix plus the id, which Topic rebuilds.
                overrides["ScatsAdapter:MessageBrokerTopicSend" + topic] = topic + "-" + id;
            }
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                // Test settings are applied last and override the values above.
                overrides[setting.Key] = setting.Value;
            }
            // The in-memory values are added after the JSON file, so they replace the shipped
            // ones.
            var configuration = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .AddInMemoryCollection(overrides)
                .Build();

            this.Factory = new DependencyFactory();
            this.Factory.Initialize(configuration);
            // The asset store is started before the adapter is resolved.
            this.Factory.Resolve<IMemoryEntityStarter>(nameof(Asset)).Start();
            this.Queue = "queue-" + id;
            this.id = id;
            this.Adapter = this.Factory.Resolve<ScatsAdapter>();
        }

        public DependencyFactory Factory { get; }

        public ScatsAdapter Adapter { get; private set; }

        public ScatsPeer Peer { get; }

        public string Queue { get; }

        /// <summary>
        /// The topic of a MessageBrokerTopicSend setting, by the setting's suffix.
        /// </summary>
        public string Topic(string name) => name + "-" + this.id;

        /// <summary>
        /// A broker of its own that listens on the given topics (setting suffixes).
        /// </summary>
        public BrokerProbe Probe(params string[] topics)
        {
            // A factory of its own over the shipped settings only, so the probe and Publisher use
            // a broker apart from the service's factory.
            var factory = new DependencyFactory();
            factory.Initialize(new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build());
            var probe = new BrokerProbe(factory.Resolve<IMessageBroker>(), topics.Select(this.Topic).ToArray());
            // Publisher is set only here, so a test must call Probe before sending on the broker.
            this.Publisher = factory.Resolve<IMessageBroker>();
            return probe;
        }

        public IMessageBroker Publisher { get; private set; }

        public void Start()
        {
            // Blocks until StartAsync completes.
            this.Adapter.StartAsync(CancellationToken.None).Wait();
        }

        /// <summary>
        /// Starts the service and takes it past the licence check and the first date/time reply.
        /// </summary>
        public void StartAuthenticated()
        {
            this.Start();
            // Waits for the service's first date/time request and answers with local time, which
            // starts logon and the periodic requests.
            this.Peer.WaitFor(MessageType.DateTime);
            this.Peer.Send(Frames.DateTime(System.DateTime.Now));
        }

        public void Dispose()
        {
            // The adapter is stopped, then disposed and cleared so a second Dispose skips it. The
            // peer is left to its own using block.
            this.Adapter?.StopAsync(CancellationToken.None).Wait();
            this.Adapter?.Dispose();
            this.Adapter = null;
            File.Delete(this.assetsFile);
        }
    }
}
