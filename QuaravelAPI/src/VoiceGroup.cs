/*
 * Plain data records for a voice group, whose ToString gives its name, and for one member user of
 * a voice group.
 */
namespace Quaravel.API
{
    public sealed class VoiceGroup
    {
        public int voicegroupId;
        public string voicegroupName;
        public int channelId;
        public int roleId;
        public bool password;
        public override string ToString()
        {
            return voicegroupName;
        }
    }

    public sealed class VoiceGroupUser
    {
        public int voicegroupId;
        public int userId;
        public string name;
    }
}
