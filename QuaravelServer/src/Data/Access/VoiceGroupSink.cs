/*
 * Binds one VoiceGroup2 record to an audio relay, exposes it through aqs, and reloads it by id
 * from the database.
 */
using System;
using Quaravel.Database;

using Quaravel.Tools;
using Quaravel.Server.Library;

namespace ServerCore
{
    public partial class ClientState : AudioRelay
    {
        private VoiceGroup2 voiceGroupData;

        public ClientState(VoiceGroup2 voiceGroup, ClientServer client, SvServer server)
            : base(client, server)
        {
            this.voiceGroupData = voiceGroup; 
        }


        public VoiceGroup2 aqs()
        {
            return this.voiceGroupData;
        }

        #region Service Methods
        // Service-specific methods go down here.
        public override void DisconnectSink(ClientConnection2 session)
        {

            // Runs app for the session first, then passes this group to session.gv.
            this.app(session);

            session.gv(this);

        }

        public void FetchVoiceGroupData(int voiceGroupId)
        {
            try
            {
                DbConn conn = api.aox();
                // Assigned only after the constructor succeeds. On failure the old record stays,
                // and the error is logged, not rethrown.
                this.voiceGroupData = new VoiceGroup2(conn, voiceGroupId);
 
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
