/*
 * Plain data record for one channel, its parent, position and flags; ToString yields channelName,
 * so formatting the object shows the name.
 */
namespace Quaravel.API
{
    public sealed class Channel
    {
        public int channelId;
        public string channelName;
        public int parentId;

        public int type;

        public bool hidden;
        public bool password;

        public int position;

        public override string ToString()
        {
            return channelName;
        }
    }
}
