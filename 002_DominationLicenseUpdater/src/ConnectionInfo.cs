/*
 * Plain holder of the host, port and password used to connect to a server.
 */
namespace DominationLicenseUpdater
{
    public class ConnectionInfo
    {
        public string Host { get; set; }
        public ushort Port { get; set; }
        public string Password { get; set; }
    }
}
