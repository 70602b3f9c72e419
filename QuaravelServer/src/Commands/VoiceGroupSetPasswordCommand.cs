/*
 * Handles the voicegroup_setpassword request. It loads the group, requires "CV" on its sw value,
 * stores the new password in sy, saves, invalidates the cached room and refreshes the client's
 * ClientState. A VoiceGroupModified broadcast goes out only when the password switches between
 * empty and non-empty. Replacing one non-empty password with another is saved without any
 * broadcast.
 */
using System;

using Quaravel.Tools;
using Quaravel.Server.Library;
using ServerCore;

namespace Commands
{
    //
    // voicegroup_setpassword [voicegroupid (int)] [password (string)]
    //
    public class VoiceGroupSetPasswordCommand : global::Quaravel.Server.Library.Commands.Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "voicegroup_setpassword";
        }
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog req, ClientConnection2 resp, ClientServer client)
        {
            int voicegroupid = req.GetNumber(0);
            string password = req.GetText(1);

            try
            {
                VoiceGroup2 voicegroup = new VoiceGroup2(Server.GetDatabase(), voicegroupid);
                if (voicegroup.sv != voicegroupid)
                {
                    resp.SendNow(CommandBuilder.InvalidVoiceGroup());
                    return;
                }
                PermissionCache permissions = resp.GetChannelAccess();
                if (false == permissions.HasValue("CV", voicegroup.sw))
                {
                    resp.SendNow(CommandBuilder.MissingPermission());
                    return;
                }

                bool sendUpdate = false;
                // True when exactly one of old and new is empty. For example, old "" and new "abc"
                // gives true != false, so a broadcast is sent; old "abc" and new "xyz" gives false
                // != false, so none is sent.
                if (voicegroup.sy.Length == 0 != (password.Length == 0))
                {
                    sendUpdate = true;
                }
                // The flag must be computed before this assignment, which overwrites the old value
                // it compares.
                voicegroup.sy = password;
                voicegroup.Update();
                client.GetContext().InvalidateRoom2(voicegroup);

                ClientState foundGroup = client.GetVoiceGroupById(voicegroupid);
                if (foundGroup != null)
                    foundGroup.FetchVoiceGroupData(voicegroupid);

                if (sendUpdate)
                {
                    // The Channel2 for sw is only loaded when a broadcast is due, and its mb picks
                    // filtered or full delivery, the same way as in voicegroup_modify.
                    Channel2 visibilityVoicegroup = new Channel2(Server.GetDatabase(), voicegroup.sw);
                    if (visibilityVoicegroup.mb)
                        client.BroadcastFiltered(CommandBuilder.VoiceGroupModified(voicegroup), "SHC");
                    else
                        client.Broadcast(CommandBuilder.VoiceGroupModified(voicegroup));
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                resp.SendNow(CommandBuilder.InternalServerError());
                Server.GetLog().wt(resp, "Parser::voicegroup_modify() : " + ex.Message);
            }
        }
    }
}
