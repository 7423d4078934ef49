// Stand-in for the Domination video server and its SDK (namespaces NetVideo and NetVideo.Discovery).
// No video server runs here, so the servers live in one JSON file whose path the environment variable
// NETVIDEO_SERVERS gives (sample-servers.json beside this file is an example); a licence installed on
// a server is saved back to that file. It makes no network traffic. Only the members the updater
// calls are here.

using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace NetVideo;

internal sealed class ServerRecord
{
    public string Host { get; set; } = "";
    public ushort Port { get; set; }
    public string Title { get; set; } = "";
    public string Password { get; set; } = "";
    public string Inn { get; set; } = "";
    public Version Version { get; set; } = new();
    public string Sticker { get; set; } = "";
    public string RKey { get; set; } = "";
    public int HPro { get; set; }
    public int VideoInputs { get; set; }
    public string Name { get; set; } = "";
    public string License { get; set; } = "";

    private static string FilePath => Environment.GetEnvironmentVariable("NETVIDEO_SERVERS") ?? "";

    public static List<ServerRecord> Load() =>
        File.Exists(FilePath) ? JsonSerializer.Deserialize<List<ServerRecord>>(File.ReadAllText(FilePath)) ?? [] : [];

    public static void Save(List<ServerRecord> servers) =>
        File.WriteAllText(FilePath, JsonSerializer.Serialize(servers, new JsonSerializerOptions { WriteIndented = true }));
}

/// <summary>
/// A connection to one server with the root account, which reads the server's description and
/// installs a licence on it.
/// </summary>
public class UpdateConnection
{
    private readonly string _host;
    private readonly ushort _port;
    private readonly NetworkCredential _credential;
    private bool _connected;

    public UpdateConnection(string host, ushort port, NetworkCredential credential)
    {
        _host = host;
        _port = port;
        _credential = credential;
    }

    public string Inn { get; private set; } = "";
    public Version Version { get; private set; } = new();
    public string Sticker { get; private set; } = "";
    public string RKey { get; private set; } = "";
    public int HPro { get; private set; }
    public int VideoInputs { get; private set; }
    public string Name { get; private set; } = "";

    private ServerRecord Find(List<ServerRecord> servers) =>
        servers.FirstOrDefault(s => s.Host.Equals(_host, StringComparison.OrdinalIgnoreCase) && s.Port == _port)
        ?? throw new SocketException((int)SocketError.ConnectionRefused);

    public async Task ConnectAsync(CancellationToken cancellationToken)
    {
        await Task.Delay(10, cancellationToken);
        var server = Find(ServerRecord.Load());
        if (server.Password != _credential.Password)
            throw new UnauthorizedAccessException();

        (Inn, Version, Sticker, RKey, HPro, VideoInputs, Name) =
            (server.Inn, server.Version, server.Sticker, server.RKey, server.HPro, server.VideoInputs, server.Name);
        _connected = true;
    }

    public async Task InstallLicenseAsync(string license, CancellationToken cancellationToken)
    {
        await Task.Delay(10, cancellationToken);
        if (!_connected)
            throw new InvalidOperationException("Not connected");
        if (string.IsNullOrWhiteSpace(license))
            throw new InvalidOperationException("No licence to install");

        var servers = ServerRecord.Load();
        Find(servers).License = license;
        ServerRecord.Save(servers);
    }

    public void Close() => _connected = false;
}

/// <summary>
/// The server has no free connection for one more client.
/// </summary>
public class ConnectionLimitException : Exception
{
}

public record DominationVersion(Version Version);

public static class NetVideoServerFeatures
{
    /// <summary>
    /// The stand-in's threshold: servers older than 3.0 take no licence updates.
    /// </summary>
    private static readonly Version FirstWithLicenseUpdates = new(3, 0);

    public static bool IsLicenseUpdateSupported(DominationVersion version) => version.Version >= FirstWithLicenseUpdates;
}

public static class ValidationHelper
{
    public static readonly Regex IpValidationRegex =
        new(@"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
}
