// Stand-in for the SCATS central system, for local testing only.
// It refuses every licence validation (status InvalidLicence = 2) and only logs every other frame.
// Framing: 2-byte big-endian length (type byte + body), 1 type byte, then the body.
// Usage: dotnet run -- [port]   (or env SCATS_STUB_PORT; default 11000). Ctrl+C stops it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

internal static class Program
{
    private const byte LicenceValidation = 100;
    private const byte InvalidLicence = 2;
    private const int MaxFrameLength = 1395;

    private static readonly Dictionary<byte, string> TypeNames = new Dictionary<byte, string>
    {
        [0] = "WatchDog", [1] = "EventLog", [2] = "RegionDetails", [3] = "DateTime",
        [4] = "ControllerDetails", [5] = "ExtendedControllerDetails", [9] = "ActionList",
        [10] = "GreenWindow", [11] = "File", [12] = "Alarm", [13] = "RampMetering",
        [14] = "Congestion", [15] = "RoutePreEmption", [16] = "Antts", [17] = "IncidentPlan",
        [20] = "SiteGraphics", [21] = "SiteLayout", [22] = "ExtendedRegionDetails", [30] = "Dwell",
        [31] = "LocksAndTrims", [32] = "SiteStatus", [33] = "StrategicMonitor", [35] = "DetectorCount",
        [37] = "SystemAndSiteNotes", [40] = "DatabaseQuery", [55] = "SubsystemStatus",
        [100] = "LicenceValidation", [101] = "UserLogOn", [150] = "RegisterServer", [255] = "Error",
    };

    private static async Task Main(string[] args)
    {
        string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SCATS_STUB_PORT");
        int port = 11000;
        if (!string.IsNullOrEmpty(portText) && (!int.TryParse(portText, out port) || port < 1 || port > 65535))
        {
            Console.Error.WriteLine($"Invalid port: {portText}");
            return;
        }

        using var cts = new CancellationTokenSource();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; cts.Cancel(); };

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log($"Listening on 127.0.0.1:{port} (every licence validation is refused)");
        int nextId = 0;
        try
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync(cts.Token);
                _ = Task.Run(() => HandleClient(client, Interlocked.Increment(ref nextId), cts.Token));
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            listener.Stop();
            Log("Stopped");
        }
    }

    private static async Task HandleClient(TcpClient client, int id, CancellationToken token)
    {
        string who = $"#{id} {client.Client.RemoteEndPoint}";
        Log($"{who} connected");
        var pending = new List<byte>();
        var buffer = new byte[4096];
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    for (int i = 0; i < read; i++) pending.Add(buffer[i]);
                    while (pending.Count >= 2)
                    {
                        int length = (pending[0] << 8) | pending[1];
                        if (length == 0 || length > MaxFrameLength)
                        {
                            Log($"{who} invalid frame length {length}, closing: {Hex(pending.ToArray())}");
                            return;
                        }
                        if (pending.Count < length + 2) break; // wait for the rest of the frame
                        byte[] frame = pending.GetRange(0, length + 2).ToArray();
                        pending.RemoveRange(0, length + 2);
                        byte type = frame[2];
                        string name = TypeNames.TryGetValue(type, out string n) ? n : "unknown";
                        Log($"{who} recv type {type} ({name}), {frame.Length} bytes: {Hex(frame)}");
                        if (type == LicenceValidation)
                        {
                            // Always refuse: length 2 (type + status), type 100, status InvalidLicence.
                            byte[] reply = { 0x00, 0x02, LicenceValidation, InvalidLicence };
                            await stream.WriteAsync(reply, 0, reply.Length, token);
                            Log($"{who} sent LicenceValidation refusal (InvalidLicence): {Hex(reply)}");
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (ex is System.IO.IOException || ex is SocketException)
        {
            Log($"{who} error: {ex.Message}");
        }
        finally
        {
            Log($"{who} disconnected ({pending.Count} unframed bytes left)");
        }
    }

    private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace('-', ' ');

    private static void Log(string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {text}");
}
