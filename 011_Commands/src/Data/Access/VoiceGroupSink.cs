using System;
using Quaravel.Database;

using Quaravel.Tools;
using Quaravel.Server.Library;

namespace Data.Access
{
    public partial class VoiceGroupSink : Sink
    {
        public VoiceGroupSink(VoiceGroup voiceGroup, Client client, SvServer server)
            : base(client, server)
        {
            this.voiceGroupData = voiceGroup; 
        }


        public VoiceGroup GetVoiceGroupData()
        {
            return this.voiceGroupData;
        }

        #region Service Methods
        // Service-specific methods go down here.
        public override void HandleUserEvent(UserSession session)
        {

            this.app(session);

            session.gv(this);

        }

        public void FetchVoiceGroupData(int voiceGroupId)
        {
            try
            {
                DbConn conn = api.aox();
                this.voiceGroupData = new VoiceGroup(conn, voiceGroupId);
 
            }
            catch (Exception ex)
            {
                SvServer.aox(ex);
                api.bfa().ww(aph.b(), "SinkVoiceGroup::fetchVoiceGroupData() : " + ex.Message);

            }
        }

		#endregion
    }



}
