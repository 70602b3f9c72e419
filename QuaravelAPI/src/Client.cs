/*
 * Plain data record for one user and the channel they are in; ToString yields clientName, so
 * formatting the object shows the name.
 */
namespace Quaravel.API
{
    public sealed class Client
    {
        public string clientName;
        public string clientAccount;

        public int clientId;

        public int channelId;

        public int status;
        public bool anonymous;
        public bool admin;
                
        public override string ToString()
        {
            return clientName;
        }
    }
}
