/*
 * Handles the voicegroup_modify request. It reads a group id, a target id, a name and a codec by
 * position, loads the group, and stops at the first failed check with a specific error reply. The
 * checks run in order: the group must load, "CV" must be present for both the target id and the
 * group's current sw, a changed target must pass Channel2.mg, a positive codec must exist, and a
 * changed name or target must not collide with another group. Only then are sw, sz and sx
 * overwritten, saved, the cached copies refreshed and a VoiceGroupModified message broadcast.
 */
using System;

using Quaravel.Tools;
using Quaravel.Server.Library;
using ServerCore;

namespace Commands
{
    //
    // voicegroup_modify [voicegroupid (int)] [seevoicegroupid (int)] [name (string)] [codec (int)]
    //
    public class VoiceGroupModifyCommand : global::Quaravel.Server.Library.Commands.Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "voicegroup_modify";
        }
        public override void __n5feceb66ffc86f38d952786c(ConnectionLog req, ClientConnection2 resp, ClientServer client)
        {
            int voicegroupid = req.GetNumber(0);
            int seevoicegroupid = req.GetNumber(1);
            string name = req.GetText(2);
            int codec = req.GetNumber(3);
            req.GetFlag(4);
            req.GetFlag(5);
            req.GetFlag(6);
            req.GetFlag(7);

            try
            {
                VoiceGroup2 voicegroup = new VoiceGroup2(Server.GetDatabase(), voicegroupid);
                // A loaded record whose sv differs from the requested id is treated as not found,
                // so no later step acts on a mismatched group.
                if (voicegroup.sv != voicegroupid)
                {
                    resp.SendNow(CommandBuilder.InvalidVoiceGroup());
                    return;
                }
                PermissionCache permissions = resp.GetChannelAccess();
                // Permission is checked for both ids, so lacking "CV" on either one ends the
                // request before anything is written.
                if (false == permissions.HasValue("CV", seevoicegroupid) || false == permissions.HasValue("CV", voicegroup.sw))
                {
                    resp.SendNow(CommandBuilder.MissingPermission());
                    return;
                }

                // The Channel2.mg lookup only runs when the target id differs from the current sw;
                // keeping the same value skips it.
                if (voicegroup.sw != seevoicegroupid && false == Channel2.mg(Server.GetDatabase(), client.GetId(), seevoicegroupid))
                {
                    resp.SendNow(CommandBuilder.InvalidChannel());
                    return;
                }

                // Loaded here because its mb flag later chooses between the filtered and the full
                // broadcast.
                Channel2 visibilityVoicegroup = new Channel2(Server.GetDatabase(), seevoicegroupid);

                // A codec of zero or below skips the existence check and is stored unchanged.
                if (codec > 0 && false == Role.ExistsOnServer(Server.GetDatabase(), codec, client.GetId()))
                {
                    resp.SendNow(CommandBuilder.InvalidCodec());
                    return;
                }

                // The collision check is skipped when neither name nor target changes, so
                // re-saving a group under its own name does not match itself.
                if (name != voicegroup.sx || seevoicegroupid != voicegroup.sw)
                {
                    if (voicegroup.Exists(seevoicegroupid, name))
                    {
                        resp.SendNow(CommandBuilder.InvalidName());
                        return;
                    }
                }

                voicegroup.sw = seevoicegroupid;
                voicegroup.sz = codec;
                voicegroup.sx = name;
                voicegroup.Update();
                // Invalidation comes after Update so that cached data is rebuilt from the saved
                // record, not the old one.
                client.GetContext().InvalidateRoom2(voicegroup);

                ClientState foundGroup = client.GetVoiceGroupById(voicegroupid);
                if (foundGroup != null)
                    foundGroup.FetchVoiceGroupData(voicegroupid);

                // When the target's mb is set, only recipients selected by the "SHC" filter get
                // the message; otherwise it goes through the unfiltered Broadcast.
                if (visibilityVoicegroup.mb)
                    client.BroadcastFiltered(CommandBuilder.VoiceGroupModified(voicegroup), "SHC");
                else
                    client.Broadcast(CommandBuilder.VoiceGroupModified(voicegroup));
            }
            catch (Exception ex)
            {
                // The exception is logged globally and against this connection, and the caller
                // still receives an InternalServerError reply.
                SvServer.LogException(ex);
                resp.SendNow(CommandBuilder.InternalServerError());
                Server.GetLog().wt(resp, "Parser::voicegroup_modify() : " + ex.Message);
            }
        }
    }
}
