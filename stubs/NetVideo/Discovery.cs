// Stand-in for the SDK's server discovery: reports the servers of the NETVIDEO_SERVERS file (see
// UpdateConnection.cs) instead of listening on the network.

using NetVideo;

namespace NetVideo.Discovery;

public class DiscoveredServer
{
    public string Host { get; init; } = "";
    public ushort Port { get; init; }
    public string Title { get; init; } = "";
}

public class ServerDiscoverySettings
{
    public Action<DiscoveredServer>? OnServerDiscovered { get; set; }
}

public sealed class NetVideoServerDiscovery : IDisposable
{
    public Task DiscoverAsync(ServerDiscoverySettings settings, CancellationToken cancellationToken)
    {
        foreach (var server in ServerRecord.Load())
        {
            cancellationToken.ThrowIfCancellationRequested();
            settings.OnServerDiscovered?.Invoke(new DiscoveredServer { Host = server.Host, Port = server.Port, Title = server.Title });
        }

        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}
