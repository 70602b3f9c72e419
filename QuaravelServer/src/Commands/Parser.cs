/*
 * Handles client commands: each class pairs an override that returns the command name with a
 * handler that runs it for the calling ClientConnection2 on its ClientServer. Handlers read
 * positional arguments from the ConnectionLog, check permissions and state, change database rows,
 * cached server data or live channel objects, and answer the caller or broadcast to every client
 * through CommandBuilder messages. Most wrap their work in a try whose catch logs the exception,
 * sends CommandBuilder.V() to the caller and writes a log line naming the command. Switching by id
 * and by name share one static method, and the impexp commands all act on the object returned by
 * session.GetPendingState().
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
using ServerCore;

namespace Commands
{
    /// <summary>
    /// Queues a channel-position change: arguments 0, 1 and 2 become the Id, Offset and Size of a
    /// ClientConnection2.PendingTransfer appended to the list returned by
    /// session.GetPendingTransfers(). Every rejection path returns without sending anything to the
    /// caller.
    /// </summary>
    public class SetChannelPositionCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_set_position";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            // The three arguments are read before the try, so an exception while reading them is
            // not handled by this method's catch block.
            int channelIndex = x.GetNumber(0);
            int parentIndex = x.GetNumber(1);
            int cost = x.GetNumber(2);
            try
            {
                List<ClientConnection2.PendingTransfer> orders = session.GetPendingTransfers();
                // A channel that already has an entry in the list is ignored, so this command
                // queues at most one transfer per channel Id; a second request for channel 7
                // returns here.
                foreach (ClientConnection2.PendingTransfer tmp in orders)
                {
                    if (tmp.Id == channelIndex)
                    {
                        return; // do nothing
                    }
                }
                // Channel2.bdn must return true for channelIndex against the server database
                // before anything is queued.
                if (!Channel2.bdn(Server.GetDatabase(), channelIndex))
                {
                    return;
                }
                // A channel cannot be queued under itself: channelIndex 5 with parentIndex 5 stops
                // here.
                if (channelIndex == parentIndex)
                {
                    return;
                }
                ClientConnection2.PendingTransfer tmp2 = new ClientConnection2.PendingTransfer();
                tmp2.Id = channelIndex;
                tmp2.Offset = parentIndex;
                tmp2.Size = cost;
                orders.Add(tmp2);
            }
            catch (Exception e)
            {
                // The exception is logged, the caller gets CommandBuilder.V(), and a log line
                // tagged with the command name is written for this session.
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::channel_set_position() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Sets a channel's password after a permission check that depends on the channel's me value,
    /// then runs data.j(), refreshes the cache and announces the changed channel.
    /// </summary>
    public class SetChannelPasswordCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_set_password";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            int index = x.GetNumber(0);
            String password = x.GetText(1);
            try
            {
                // An unknown id gets CommandBuilder.w() and stops before any permission is looked
                // up.
                ChannelLink link = server.GetChannelById(index);
                if (link == null)
                {
                    session.SendNow(CommandBuilder.w());
                    return;
                }
                // chType and chIndex come from the Channel2 behind the link, so the permission
                // lookups are keyed by data.lm, not by the requested index.
                Channel2 data = link.apu();
                int chType = data.me;
                int chIndex = data.lm;
                PermissionCache u = session.GetChannelAccess();
                // Permission rule by chType: 0 accepts any of UC, CC or SC for chIndex, 1 accepts
                // CC or SC, 2 accepts only SC. For example chType 1 with only UC held is refused
                // with CommandBuilder.u(). A chType outside 0 to 2 matches none of the three
                // clauses and is not refused here.
                if (((chType == 0)
                      && !u.HasValue("UC", chIndex)
                      && !u.HasValue("CC", chIndex)
                      && !u.HasValue("SC", chIndex))
                     || ((chType == 1)
                         && !u.HasValue("CC", chIndex)
                         && !u.HasValue("SC", chIndex))
                     ||
                     ((chType == 2)
                      && !u.HasValue("SC", chIndex)))
                {
                    session.SendNow(CommandBuilder.u());
                    return;
                }
                // The password is stored on the live Channel2 object and data.j() runs before
                // InvalidateChannel2, so the cache is refreshed only after j() has completed.
                data.ls = password;
                data.j();
                server.GetContext().InvalidateChannel2(data);
                // When data.mc is set, the update goes through BroadcastFiltered with "SHC"
                // instead of to every client.
                if (data.mc)
                {
                    server.BroadcastFiltered(CommandBuilder.afx(data), "SHC");
                }
                else
                {
                    server.Broadcast(CommandBuilder.afx(data));
                }
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::channel_set_password() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Moves a client to another channel by id; the handler passes the caller's own qm as oldCh, so
    /// the static overload moves the calling session.
    /// </summary>
    public class SwitchChannelCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_switch";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            int channelIndex = x.GetNumber(0);
            string password = x.GetText(1);
            try
            {
                __n5feceb66ffc86f38d952786c(session.GetUserData().qm, channelIndex,
                              password, Server, session, server);
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::channel_switch() : " + e.Message);
            }
        }

        // this fn is static because of its use by the later
        // channel_switch_name command.

        public static void __n5feceb66ffc86f38d952786c(int oldCh, int newCh,
                                         string password,
                                         SvServer library,
                                         ClientConnection2 session, ClientServer server)
        {
            // Resolves the client to move: when oldCh differs from the caller's qm it is looked up
            // with server.GetClientById, otherwise it is the caller. Replies still go to session,
            // while the join and the channel-detail messages act on oldChannel. The method has no
            // try, so any exception surfaces in the calling handler's catch block.
            ClientConnection2 oldChannel = null;
            if (oldCh != session.GetUserData().qm)
            {
                oldChannel = server.GetClientById(oldCh);
            }
            else
            {
                oldChannel = session;
            }
            // An oldCh with no online client ends the call with no reply.
            if (oldChannel == null)
            {
                return;
            }
            // Channel 0 is handled apart: JoinChannel gets null and an empty password, the caller
            // gets aif(), and every client is sent aga(oldCh, 0).
            if (newCh == 0)
            {
                oldChannel.JoinChannel(null, "");
                session.SendNow(CommandBuilder.aif());
                server.Broadcast(CommandBuilder.aga(oldCh, 0));
            }
            else
            {
                // Checks run in a fixed order and the first failure sends its own reply and
                // returns: ban (aio), unknown channel (w), already there (agm), b() with qs set
                // (u), A() without SJ (u), group rule (u), the lo limit (agx), then the join
                // itself (W).
                if (BanChecker.CheckChannelBan(library, server, newCh, oldCh))
                {
                    session.SendNow(CommandBuilder.aio());
                    return;
                }
                ChannelLink parentChannel = server.GetChannelById(newCh);
                if (parentChannel == null)
                {
                    session.SendNow(CommandBuilder.w());
                    return;
                }
                // This is a reference comparison: it holds only when GetCurrentChannel returns the
                // same ChannelLink object that GetChannelById returned.
                if (oldChannel.GetCurrentChannel() == parentChannel)
                {
                    session.SendNow(CommandBuilder.agm());
                    return;
                }
                if (parentChannel.b()
                    && session.GetUserData().qs)
                {
                    session.SendNow(CommandBuilder.u());
                    return;
                }
                if (parentChannel.A()
                    && !(session.GetChannelAccess().HasValue
                             ("SJ", newCh)))
                {
                    session.SendNow(CommandBuilder.u());
                    return;
                }
                PermissionCache u = session.GetChannelAccess();
                int grp = parentChannel.apu().b;
                // The group rule applies only when apu().b is above 0 and the caller has neither
                // SJP on newCh nor a true RoleAssignmentStore.rv for their qm and that group. Even
                // then the join passes when the group equals server.GetData().ps for a caller with
                // qs set, or pt for one without; with qs true and ps 3, grp 3 passes and grp 4
                // gets u().
                if ((grp > 0) && !u.HasValue("SJP", newCh)
                    && !RoleAssignmentStore.rv(library.GetDatabase(),
                                               session.GetUserData().qm, grp))
                {
                    if (!((session.GetUserData().qs
                           && server.GetData().ps ==
                                grp)
                       || (!session.GetUserData().qs
                           && server.GetData().pt ==
                                grp)))
                    {
                        session.SendNow(CommandBuilder.u());
                        return;
                    }
                }
                // The join is refused with agx when apu().lo is not greater than the relay's A():
                // lo 10 with A() 10 refuses, lo 10 with A() 9 goes on. parentChannel is cast to
                // AudioRelay for this, and a failed cast throws into the caller's catch.
                if (parentChannel.apu().lo <=
                    ((AudioRelay)parentChannel).A())
                {
                    session.SendNow(CommandBuilder.agx());
                    return;
                }
                // Holders of SJP on newCh join through gu with no password; everyone else goes
                // through JoinChannel with the supplied password.
                if (u.HasValue("SJP", newCh))
                {
                    if (!(oldChannel.gu(parentChannel)))
                    {
                        session.SendNow(CommandBuilder.W());
                        return;
                    }
                }
                else
                {
                    if (!(oldChannel.JoinChannel(parentChannel, password)))
                    {
                        // A non-empty password gets an extra per-channel reply: afz(newCh) before
                        // W() on failure, afy(newCh) on success. An empty password sends neither.
                        if (password.Length > 0)
                        {
                            session.SendNow(CommandBuilder.afz(newCh));
                        }
                        session.SendNow(CommandBuilder.W());
                        return;
                    }
                    else
                    {
                        if (password.Length > 0)
                        {
                            session.SendNow(CommandBuilder.afy(newCh));
                        }
                    }
                }
                // This step and the next send to oldChannel, the client being moved, which is not
                // always the caller.
                if (parentChannel.apu().mc)
                {
                    oldChannel.SendNow(CommandBuilder.afz
                      (parentChannel.apu()));
                }
                // Only when apu().mc is set and the moved client lacks SHC on newCh is it sent one
                // aga(member, newCh) per client in parentChannel.apn(), skipping the entry whose
                // qm equals the caller's.
                if (!(oldChannel.GetChannelAccess().HasValue
                          ("SHC", newCh))
                      && parentChannel.apu().mc)
                {
                    int tmpIdx = 0;
                    foreach (ClientConnection2 tmp in parentChannel.apn())
                    {
                        tmpIdx = tmp.GetUserData().qm;
                        if (tmpIdx != session.GetUserData().qm)
                        {
                            oldChannel.SendNow(CommandBuilder.aga(tmpIdx, newCh));
                        }
                    }
                }
                // The caller's aif() is sent before aga(oldCh, newCh) is broadcast to all clients.
                session.SendNow(CommandBuilder.aif());
                server.Broadcast(CommandBuilder.aga(oldCh, newCh));
            }
        }
    }

    /// <summary>
    /// Looks a channel up by name and hands its apu().ll value to the static switch method as
    /// newCh, moving the caller. An unknown name gets w(); an ll of 0 takes the static method's
    /// channel-0 branch.
    /// </summary>
    public class SwitchChannelByNameCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_switch_name";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            String channelName = x.GetText(0);
            String password = x.GetText(1);
            try
            {
                ChannelLink parentChannel = server.GetChannelByName(channelName);
                if (parentChannel == null)
                {
                    session.SendNow(CommandBuilder.w());
                    return;
                }
                SwitchChannelCommand.__n5feceb66ffc86f38d952786c(session.GetUserData().qm,
                                parentChannel.apu().ll,
                                password, Server, session, server);
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::channel_switch_name() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Calls e(uidx) on a channel for a caller holding CMD there. Checks run in order: the channel
    /// must pass Channel2.bdn in the database (w), the caller needs CMD on it (u), and uidx must be
    /// an online client (y). On success every client gets a(chidx, uidx) and the caller gets aif().
    /// </summary>
    public class TakeChannelVoiceCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "channel_take_voice";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            int chidx = x.GetNumber(0);
            int uidx = x.GetNumber(1);
            try
            {
                if (!Channel2.bdn(Server.GetDatabase(), chidx))
                {
                    session.SendNow(CommandBuilder.w());
                    return;
                }
                PermissionCache u = session.GetChannelAccess();
                if (!u.HasValue("CMD", chidx))
                {
                    session.SendNow(CommandBuilder.u());
                    return;
                }
                ClientConnection2 c = server.GetClientById(uidx);
                if (c == null)
                {
                    session.SendNow(CommandBuilder.y());
                    return;
                }
                ChannelLink chan = server.GetChannelById(chidx);
                chan.e(uidx);
                server.Broadcast(CommandBuilder.a(chidx, uidx));
                session.SendNow(CommandBuilder.aif());
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::channel_take_voice() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Adds a codec row of name, rate and description for this server's id, then runs row.I(),
    /// passes the row to InvalidatePermission and broadcasts afw(row) to every client.
    /// </summary>
    public class AddCodecCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "codec_add";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            string name = x.GetText(0);
            int rate = x.GetNumber(1);
            string description = x.GetText(2);
            try
            {
                // One ChannelToken bound to the server database serves both for the bdq lookup
                // and, when that returns false, as the row whose fields are filled before I()
                // runs.
                ChannelToken row = new ChannelToken(Server.GetDatabase());
            // A name and rate for which bdq returns true with this server's id is refused with
            // ahz() before any field is set.
            if (row.bdq(name, rate, server.GetId()))
            {
                session.SendNow(CommandBuilder.ahz());
                return;
            }
            row.mt = name;
            row.mv = rate;
            row.mu = description;
            row.mw = server.GetId();
            row.I();
            server.GetContext().InvalidatePermission(row);
            server.Broadcast(CommandBuilder.afw(row));
            } catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::codec_add() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Sends the caller the list in server.GetContext().Permissions as one batch: S(), one afv
    /// entry per item, then t().
    /// </summary>
    public class ListCodecsCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "codec_list";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            try
            {
                DataCache c = server.GetContext();
                try
                {
                    session.BeginBatch();
                    session.Send(CommandBuilder.S());
                    List<ChannelToken> codecs = c.Permissions;
                    // The list is locked while iterating, so other code locking the same object
                    // cannot change it mid-enumeration, which would make foreach throw.
                    lock (codecs)
                    {
                        foreach (ChannelToken tmp in codecs)
                        {
                            session.Send(CommandBuilder.afv(tmp));
                        }
                    }
                    session.Send(CommandBuilder.t());
                }
                finally
                {
                    // EndBatch sits in finally so the batch is closed even when a send or the loop
                    // throws; the outer catch then reports the error.
                    session.EndBatch();
                }
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::codec_list() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Renames a codec pair (name, rate) to (newName, newRate) in three places, in this order:
    /// Channel2.mg in the database for this server, MarkChannelsStale on the cache, and the lu and
    /// lv fields of every Channel2 reached through server.ann. Every client is then sent the
    /// four-argument afv.
    /// </summary>
    public class ReplaceCodecCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "codec_replace";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            string name = x.GetText(0);
            int rate = x.GetNumber(1);
            string newName = x.GetText(2);
            int newRate = x.GetNumber(3);
            try
            {
                Channel2.mg
                    (Server.GetDatabase(),
                    server.GetId(),
                    name, rate, newName, newRate);
                server.GetContext().MarkChannelsStale();
                List<ChannelLink> allOnline = server.ann;
                Channel2 data;
                // server.ann is locked while its channels are edited, the same object codec_remove
                // locks when it reads the list.
                lock (allOnline)
                {
                    foreach (ChannelLink tmp in allOnline)
                    {
                        data = tmp.apu();
                        // Only channels matching both name and rate change; a channel with the
                        // same name but another rate keeps its values.
                        if (data.lu == name &&
                            data.lv == rate)
                        {
                            data.lu = newName;
                            data.lv = newRate;
                        }
                    }
                }
                server.Broadcast(CommandBuilder.afv(name, rate, newName, newRate));
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::codec_replaced() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Removes a codec pair for this server only when bdq returns true for it (aia otherwise) and
    /// no channel in server.ann still carries it in lu and lv (aib otherwise). Then row.my runs,
    /// the cache entry for the pair is invalidated and every client gets the two-argument afv.
    /// </summary>
    public class RemoveCodecCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "codec_remove";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            string name = x.GetText(0);
            int rate = x.GetNumber(1);
            try
            {
                ChannelToken row = new ChannelToken(Server.GetDatabase());
            if (!row.bdq(name, rate, server.GetId()))
            {
                session.SendNow(CommandBuilder.aia());
                return;
            }
            List<ChannelLink> list = server.ann;
            Channel2 data;
            lock (list)
            {
                foreach (ChannelLink tmp in list)
                {
                    data = tmp.apu();
                    if (data.lu == name &&
                        data.lv == rate)
                    {
                        // Returning from inside lock releases the lock as the block exits, so this
                        // early reply leaves server.ann unlocked.
                        session.SendNow(CommandBuilder.aib());
                        return;
                    }
                }
            }
            row.my(name, rate, server.GetId());
            server.GetContext().InvalidatePermission(name, rate);
            server.Broadcast(CommandBuilder.afv(name, rate));
            } catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::codec_remove() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Installs the session's AES key: argument 1 is Base64 text, decoded to bytes, passed through
    /// Server.GetEncryption().decode, read as UTF-8 and handed to setKey; argument 0 then goes to
    /// SetEncryptionEnabled. The key is set before the flag is applied, and a false flag still
    /// installs the key.
    /// </summary>
    public class EncryptCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "encrypt";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            bool auth = x.GetFlag(0);
            string keyEncrypted = x.GetText(1);
            try
            {
                // Convert.FromBase64String throws FormatException for text that is not valid
                // Base64, which lands in the catch below.
                byte[] enc =
                   Convert.FromBase64String(keyEncrypted);
                enc = Server.GetEncryption().decode(enc);
                keyEncrypted = Encoding.UTF8.GetString(enc);
                session.GetAesCipher().setKey(keyEncrypted);
                session.SetEncryptionEnabled(auth);
            }
            catch (Exception e)
            {
                // Unlike the other handlers, a failure here is logged against the server id with
                // ws, and after V() is sent the client is disconnected.
                SvServer.LogException(e);
                Server.GetLog().ws(server.GetId(),
                   "Parser::encrypt() : " + e.Message);
                session.SendNow(CommandBuilder.V());
                server.DisconnectClient(session);
            }
        }
    }

    public class ExtCallCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "ext_call";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
        }
    }

    public class ExtExistsCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "ext_exists";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
        }
    }

    /// <summary>
    /// Passes argument 0 to the session's pending state through uy, sending no reply on success.
    /// </summary>
    public class ImpexpDataCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "impexp_data";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            try
            {
                String data = x.GetText(0);
                session.GetPendingState().uy(data);
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::impexp_data() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Calls m() on the session's pending state, sending no reply on success.
    /// </summary>
    public class ImpexpDataEndCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "impexp_data_end";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            try
            {
                session.GetPendingState().m();
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::impexp_data_end() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Gets text for a category from the session's pending state through ux and streams it line by
    /// line, each as ben(line), followed by p(). A null result makes the StringReader constructor
    /// throw ArgumentNullException, caught below.
    /// </summary>
    public class ImpexpExportCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "impexp_export";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            try
            {
                string category = x.GetText(0);
                string xslData = session.GetPendingState().ux(category);
                System.IO.StringReader objReader =
                   new System.IO.StringReader(xslData);
                // ReadLine splits on \n, \r or \r\n, drops the terminators and returns null at the
                // end, so an empty string yields no ben lines and only p().
                while (true)
                {
                    string tmpStr = objReader.ReadLine();
                    if (tmpStr == null)
                        break;
                    session.SendNow(CommandBuilder.ben(tmpStr));
                }
                session.SendNow(CommandBuilder.p());
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::impexp_export() : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Passes argument 0 to the session's pending state through uw and confirms with aif().
    /// </summary>
    public class ImpexpImportCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return "impexp_import";
        }
        public override void __n5feceb66ffc86f38d952786c
          (ConnectionLog x, ClientConnection2 session, ClientServer server)
        {
            try
            {
                string impexp_chansel = x.GetText(0);
                session.GetPendingState().uw(impexp_chansel);
                session.SendNow(CommandBuilder.aif());
            }
            catch (Exception e)
            {
                SvServer.LogException(e);
                session.SendNow(CommandBuilder.V());
                Server.GetLog().wt(session,
                   "Parser::impexp_import() : " + e.Message);
            }
        }
    }
}
