/*
 * Plain data record describing one server: name, description, user counts, access flags, platform,
 * version and port.
 */
namespace Quaravel.API
{
    public sealed class ServerInfo
    {
        public string serverName;
        public string description;
        public int userCount;
        public int maxUsers;
        public bool allowAnonymous;
        public bool hasPassword;
        public string platform;
        public string version;
        public int port;
    }
}
