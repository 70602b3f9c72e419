/*
 * Each class handles one command. It pairs a parameterless override that returns a fixed command
 * string with a three-argument override that does the work. The handler reads positional values
 * from args with GetNumber, GetText and GetFlag, and changes stored records through
 * Server.GetDatabase() or running servers through Server's static methods. It answers on client,
 * either with a single SendNow or with a BeginBatch/Send/EndBatch sequence framed by a header and
 * footer reply. Failures are caught inside the handler, passed to SvServer.LogException, answered
 * with a CommandBuilder reply and written to Server.GetLog().wt with a "Parser::<command>() : "
 * prefix, so no exception leaves a handler.
 */
using ServerCore;
using Quaravel.Server.Library;
using System;
using System.Collections.Generic;
using System.IO;
namespace Commands 
{
	public class DeleteCommand : Quaravel.Server.Library.Commands.Command
	{
		/// <summary>
		/// Returns the literal "server_delete". Every class below repeats this pattern with its own
		/// literal.
		/// </summary>
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_delete";
		}
		/// <summary>
		/// Works in two phases. The first phase stops the server and replies; the second phase
		/// clears the server's stored records. A failure in the first phase returns before any
		/// record is touched.
		/// </summary>
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			List<D> polys = null;
			try
			{
				// response.C runs before D.rm is queried. The list D.rm returns then drives one
				// response.c call per entry, using that entry's qm.
				response.C(serverID);
				polys = D.rm(Server.GetDatabase(), serverID);
				foreach (D poly in polys)
				{
					response.c(poly.qm);
				}
				// The stop and its f(serverID) reply come before the bulk cleanup, so the client
				// is told of the stop even if the cleanup later fails.
				Server.TryStopServer(serverID, true);
				client.SendNow(CommandBuilder.f(serverID));
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				// A first-phase failure answers agu(), while a second-phase failure answers V(),
				// so the two outcomes send different replies.
				client.SendNow(CommandBuilder.agu());
				Server.GetLog().wt(client, "Parser::server_delete() : " + ex.Message);
				return;
			}
			// Each lookup that feeds a per-item step runs before the bulk call for the same table.
			// For example, VirtualChannel.sk is read so that every channel's se can be passed to
			// FileStore.su before VirtualChannel.bee runs with serverID. Any exception stops the
			// remaining steps and leaves the earlier ones in effect.
			try
			{
				List<PluginEntry> channelMessageLinks = PluginEntry.ol(Server.GetDatabase(), serverID);
				foreach (PluginEntry channelMessageLink in channelMessageLinks)
				{
					channelMessageLink.J();
				}
				List<PluginFile> plugins = PluginFile.bds(Server.GetDatabase(), serverID);
				foreach (PluginFile plugin in plugins)
				{
					// The disk path is "pluginfiles/" + nb + "/" + nc. File.Delete raises no
					// exception for a missing file, but it throws when the directory is missing,
					// and that throw ends the cleanup here.
					File.Delete("pluginfiles/" + plugin.nb + "/" + plugin.nc);
					plugin.J();
				}
				List<Role> channelAccepts = Role.bdv(Server.GetDatabase(), serverID);
				foreach (Role channelAccept in channelAccepts)
				{
					// Assignment and permission rows are keyed by the role's oo. They are handled
					// before J is called on the role itself.
					RoleAssignmentStore.rw(Server.GetDatabase(), channelAccept.oo);
					RolePermission.pe(Server.GetDatabase(), channelAccept.oo);
					channelAccept.J();
				}
				Authenticator.bec(Server.GetDatabase(), serverID);
				List<VirtualChannel> channels = VirtualChannel.sk(Server.GetDatabase(), serverID);
				foreach (VirtualChannel channel in channels)
				{
					FileStore.su(Server.GetDatabase(), channel.se);
				}
				VirtualChannel.bee(Server.GetDatabase(), serverID);
				D.rk(Server.GetDatabase(), serverID);
				List<VoiceGroup2> rooms = VoiceGroup2.bek(Server.GetDatabase(), serverID);
				foreach (VoiceGroup2 room in rooms)
				{
					Subscription.tp(Server.GetDatabase(), room.sv);
				}
				VoiceGroup2.tg(Server.GetDatabase(), serverID);
				List<Channel2> polls = Channel2.bdo(Server.GetDatabase(), serverID);
				foreach (Channel2 poll in polls)
				{
					ChannelBan.mr(Server.GetDatabase(), poll.ll);
				}
				Channel2.mg(Server.GetDatabase(), serverID);
				Bans.bdl(Server.GetDatabase(), serverID);
				ChannelToken.mx(Server.GetDatabase(), serverID);
				// This LoginInfo is built from the database alone, without an id, and the server
				// id is passed to qh instead.
				LoginInfo dbo = new LoginInfo(Server.GetDatabase());
				dbo.qh(serverID);
				// aif() is sent only after every cleanup step has returned.
				client.SendNow(CommandBuilder.aif());
			}
			catch (Exception ex2)
			{
				SvServer.LogException(ex2);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_delete() : " + ex2.Message);
			}
		}
	}
	public class InfoCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_info";
		}
		/// <summary>
		/// A request for the id already held by response is answered from its live data. Any other
		/// id is checked for existence and access, then answered from the stored record.
		/// </summary>
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			try
			{
				int serverID = args.GetNumber(0);
				// This branch performs no access check; the check below applies only to other
				// servers.
				if (response.GetData().pg == serverID)
				{
					client.SendNow(CommandBuilder.afx(response.GetData()));
				}
				else
				{
					// When qf reports no stored record for serverID, the handler replies agh() and
					// stops.
					if (!LoginInfo.qf(Server.GetDatabase(), serverID))
					{
						client.SendNow(CommandBuilder.agh());
						return;
					}
					LoginInfo dbo = new LoginInfo(Server.GetDatabase(), serverID);
					// Access is granted when the channel access answers akm("IM", 0) or when
					// Authenticator.sa accepts the caller's qm for serverID. If both are false,
					// the handler replies u().
					if (!client.GetChannelAccess().akm("IM", 0) && !Authenticator.sa(Server.GetDatabase(), client.GetUserData().qm, serverID))
					{
						client.SendNow(CommandBuilder.u());
						return;
					}
					client.SendNow(CommandBuilder.afx(dbo));
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_info() : " + ex.Message);
			}
		}
	};
	public class KickUserCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_kickuser";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			// Argument 0 is the server id used for the ban row; argument 1 is the player id.
			int serverID = args.GetNumber(0);
			int playerID = args.GetNumber(1);
			try
			{
				// The player is looked up among response's connected clients, not in the server
				// named by serverID. If no client matches, the handler replies y().
				ClientConnection2 user = response.GetClientById(playerID);
				if (user == null)
				{
					client.SendNow(CommandBuilder.y());
					return;
				}
				string userAddr = user.GetRemoteIp();
				Bans polldb = new Bans(Server.GetDatabase());
				// A ban row is written only when le finds none for this server and address; an
				// existing row is left as it is.
				if (!polldb.le(serverID, userAddr))
				{
					// la and ld use local time, and ld is one minute later. A kick at 10:00:00
					// gives ld = 10:01:00.
					polldb.la = DateTime.Now;
					polldb.lb = client.GetUserData().qm;
					polldb.ky = serverID;
					polldb.kz = userAddr;
					polldb.lc = "Autoban created for kick";
					polldb.ld = DateTime.Now.AddMinutes(1.0);
					polldb.I();
				}
				// This call runs whether or not a new row was written, and aif() follows it.
				Server.BroadcastPacketToPort(playerID, client.GetUserData().qm, serverID, null);
				client.SendNow(CommandBuilder.aif());
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_kickuser() : " + ex.Message);
			}
		}
	}
	public class ListCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_list";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			try
			{
				// The servers are read before the batch starts, so a database failure sends V()
				// with no partial batch.
				List<LoginInfo> servers = LoginInfo.bdx(Server.GetDatabase());
				try
				{
					// e() and E() frame one afv line per server. The finally block closes the
					// batch even when a Send throws, after which the outer catch replies V().
					client.BeginBatch();
					client.Send(CommandBuilder.e());
					foreach (LoginInfo server in servers)
					{
						client.Send(CommandBuilder.afv(server));
					}
					client.Send(CommandBuilder.E());
				}
				finally
				{
					client.EndBatch();
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_list() : " + ex.Message);
			}
		}
	}
	public class ModifyCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_modify";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			// Arguments 0 to 21 arrive in a fixed order. Text indexes and flag indexes are
			// interleaved, so reordering any read shifts every later value.
			int serverID = args.GetNumber(0);
			string serverName = args.GetText(1);
			string serverDesc = args.GetText(2);
			int maxUsers = args.GetNumber(3);
			int serverPort = args.GetNumber(4);
			bool noAnonymous = args.GetFlag(5);
			bool runState = args.GetFlag(6);
			string homepageUrl = args.GetText(7);
			bool register = args.GetFlag(8);
			bool listOnSvNetwork = args.GetFlag(9);
			int anonRole = args.GetNumber(10);
			int regRole = args.GetNumber(11);
			string defaultCodec = args.GetText(12);
			int defaultQuality = args.GetNumber(13);
			bool maintenanceMode = args.GetFlag(14);
			string maintenanceMessage = args.GetText(15);
			string maintenanceAltServer = args.GetText(16);
			string redirect = args.GetText(17);
			bool redirectActive = args.GetFlag(18);
			string bannerUrl = args.GetText(19);
			string bannerLinkUrl = args.GetText(20);
			bool bannerActive = args.GetFlag(21);
			LoginInfo serverdb = null;
			// These flags are computed against the stored values before the fields are
			// overwritten, because after the assignments every comparison would match.
			bool portModified = false;
			bool runStateModified = false;
			bool bannerModified = false;
			try
			{
				// When qk returns true for the requested port and serverID, the handler replies
				// ahk() and changes nothing.
				if (LoginInfo.qk(Server.GetDatabase(), serverPort, serverID))
				{
					client.SendNow(CommandBuilder.ahk());
				}
				else
				{
					serverdb = new LoginInfo(Server.GetDatabase(), serverID);
					// Only an increase in ph is checked. For example, stored 20 and requested 50
					// give slots = 30; with A() = 100 and 80 users online, 80 + 30 = 110 > 100, so
					// the handler replies ahs() and saves nothing. A negative A() skips the check.
					int slots = maxUsers - serverdb.ph;
					if (slots > 0)
					{
						int maxSlots = Server.GetLimits().A();
						if (maxSlots >= 0 && Server.CountUsersOnline() + slots > maxSlots)
						{
							client.SendNow(CommandBuilder.ahs());
							return;
						}
					}
					if (serverPort != serverdb.pm)
					{
						portModified = true;
					}
					if (runState != serverdb.pn)
					{
						runStateModified = true;
					}
					if (bannerUrl != serverdb.qb || bannerLinkUrl != serverdb.qc || bannerActive != serverdb.qd)
					{
						bannerModified = true;
					}
					// Every editable field is overwritten from the arguments. pk is not written
					// here; SetPasswordCommand writes it.
					serverdb.ph = maxUsers;
					serverdb.pi = serverName;
					serverdb.pj = serverDesc;
					serverdb.pm = serverPort;
					serverdb.po = noAnonymous;
					serverdb.pn = runState;
					serverdb.pq = register;
					serverdb.pr = listOnSvNetwork;
					serverdb.ps = anonRole;
					serverdb.pt = regRole;
					serverdb.pv = defaultCodec;
					serverdb.pu = defaultQuality;
					serverdb.pw = maintenanceMode;
					serverdb.pp = homepageUrl;
					serverdb.px = maintenanceMessage;
					serverdb.py = maintenanceAltServer;
					serverdb.pz = redirect;
					serverdb.qa = redirectActive;
					serverdb.qb = bannerUrl;
					serverdb.qc = bannerLinkUrl;
					serverdb.qd = bannerActive;
					try
					{
						// j() runs before the live server is looked up. A SaveData failure is only
						// logged, and the D(serverID) reply is still sent.
						serverdb.j();
						ServerBase server = Server.FindServerByPort(serverID);
						if (server != null)
						{
							try
							{
								server.SaveData();
							}
							catch 
							{
								SvServer.LogException(null);
							}
						}
						client.SendNow(CommandBuilder.D(serverID));
					}
					catch (Exception ex)
					{
						SvServer.LogException(ex);
						client.SendNow(CommandBuilder.V());
						Server.GetLog().wt(client, "Parser::server_modify() : " + ex.Message);
						// The rethrow reaches the outer bare catch, so after V() the client also
						// receives agh(), and the restart, banner and KickServer steps are
						// skipped.
						throw;
					}
					// A run-state change takes precedence. Turning the server off only stops it,
					// and turning it on only creates it, even if the port also changed. A port
					// change with an unchanged run state stops and then creates the server, so a
					// running server moving from port 9000 to 9001 stays running.
					if (runStateModified)
					{
						if (!runState)
						{
							try
							{
								Server.TryStopServer(serverID, true);
								client.SendNow(CommandBuilder.f(serverID));
							}
							catch (Exception ex2)
							{
								SvServer.LogException(ex2);
								client.SendNow(CommandBuilder.agu());
								Server.GetLog().wt(client, "Parser::server_modify() : " + ex2.Message);
								throw;
							}
						}
						else
						{
							try
							{
								Server.CreateServer(serverID);
								client.SendNow(CommandBuilder.E(serverID));
							}
							catch (Exception ex3)
							{
								SvServer.LogException(ex3);
								client.SendNow(CommandBuilder.agt());
								Server.GetLog().wt(client, "Parser::server_modify() : " + ex3.Message);
								throw;
							}
						}
					}
					else if (portModified)
					{
						try
						{
							Server.TryStopServer(serverID, true);
							client.SendNow(CommandBuilder.f(serverID));
						}
						catch (Exception ex4)
						{
							SvServer.LogException(ex4);
							client.SendNow(CommandBuilder.agu());
							Server.GetLog().wt(client, "Parser::server_modify() : " + ex4.Message);
							throw;
						}
						try
						{
							Server.CreateServer(serverID);
							client.SendNow(CommandBuilder.E(serverID));
						}
						catch (Exception ex5)
						{
							SvServer.LogException(ex5);
							client.SendNow(CommandBuilder.agt());
							Server.GetLog().wt(client, "Parser::server_modify() : " + ex5.Message);
							throw;
						}
					}
					// The banner goes to response's clients. It uses qb and qc when qd is set, and
					// empty strings otherwise.
					if (bannerModified)
					{
						if (serverdb.qd)
						{
							response.Broadcast(CommandBuilder.afx(serverdb.qb, serverdb.qc));
						}
						else
						{
							response.Broadcast(CommandBuilder.afx("", ""));
						}
					}
					// This runs only when every earlier step has finished without a rethrow.
					Server.KickServer(serverID);
					return;
				}
			}
			catch 
			{
				SvServer.LogException(null);
				client.SendNow(CommandBuilder.agh());
			}
		}
	}
	public class ModifyBasicCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_modify_basic";
		}
		/// <summary>
		/// Handles a subset of server_modify: it has no port, user-limit, run-state, maintenance,
		/// redirect or banner fields, so no restart or broadcast happens. The save, SaveData and
		/// reply sequence is the same.
		/// </summary>
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			string serverName = args.GetText(1);
			string serverDesc = args.GetText(2);
			bool noAnonymous = args.GetFlag(3);
			string homepageUrl = args.GetText(4);
			int anonRole = args.GetNumber(5);
			int regRole = args.GetNumber(6);
			string defaultCodec = args.GetText(7);
			int defaultQuality = args.GetNumber(8);
			LoginInfo serverdb = null;
			try
			{
				serverdb = new LoginInfo(Server.GetDatabase(), serverID);
				serverdb.pi = serverName;
				serverdb.pj = serverDesc;
				serverdb.po = noAnonymous;
				serverdb.pp = homepageUrl;
				serverdb.ps = anonRole;
				serverdb.pt = regRole;
				serverdb.pv = defaultCodec;
				serverdb.pu = defaultQuality;
				try
				{
					// On a save failure, V() is sent and the rethrow adds agh() from the outer
					// catch. KickServer is then skipped.
					serverdb.j();
					ServerBase server = Server.FindServerByPort(serverID);
					if (server != null)
					{
						try
						{
							server.SaveData();
						}
						catch 
						{
							SvServer.LogException(null);
						}
					}
					client.SendNow(CommandBuilder.D(serverID));
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
					client.SendNow(CommandBuilder.V());
					Server.GetLog().wt(client, "Parser::server_modify_basic() : " + ex.Message);
					throw;
				}
				Server.KickServer(serverID);
			}
			catch 
			{
				SvServer.LogException(null);
				client.SendNow(CommandBuilder.agh());
			}
		}
	}
	public class RemoveBanCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_remove_ban";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			string userAddr = args.GetText(1);
			try
			{
				// The address text is checked first, so a malformed address gets Z() before any
				// database access.
				if (!Quaravel.Tools.IpTools.verifyBanAddress(userAddr))
				{
					client.SendNow(CommandBuilder.Z());
					return;
				}
				LoginInfo dbo = new LoginInfo(Server.GetDatabase());
				// A server id for which ql returns false gets agh(). An address with no ban row
				// found by le gets agz(). lg runs only when both checks pass.
				if (!dbo.ql(serverID))
				{
					client.SendNow(CommandBuilder.agh());
					return;
				}
				Bans polldb = new Bans(Server.GetDatabase());
				if (!polldb.le(serverID, userAddr))
				{
					client.SendNow(CommandBuilder.agz());
					return;
				}
				polldb.lg(serverID, userAddr);
				client.SendNow(CommandBuilder.aif());
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_remove_ban() : " + ex.Message);
			}
		}
	}
	public class RemoveUserCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_remove_user";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			int playerID = args.GetNumber(1);
			try
			{
				// Stops with agl() when Authenticator.sa rejects the player for serverID.
				if (!Authenticator.sa(Server.GetDatabase(), playerID, serverID))
				{
					client.SendNow(CommandBuilder.agl());
					return;
				}
				else
				{
					// Acting on the server that response represents needs no extra right. Any
					// other server id requires akn("IU").
					if (serverID != response.GetId() && !client.GetChannelAccess().akn("IU"))
					{
						client.SendNow(CommandBuilder.u());
						return;
					}
					Authenticator.sd(Server.GetDatabase(), playerID, serverID);
					// aif() is sent before the remaining cleanup, so a later failure sends V()
					// after the client has already received aif().
					client.SendNow(CommandBuilder.aif());
				}
				RoleAssignmentStore.beb(Server.GetDatabase(), playerID, serverID);
				// Each disk file is removed first, and then PluginFile.ni handles the player's
				// plugin records for this server as a whole.
				List<PluginFile> plugins = PluginFile.bdt(Server.GetDatabase(), playerID, serverID);
				foreach (PluginFile plugin in plugins)
				{
					File.Delete("pluginfiles/" + plugin.nb + "/" + plugin.nc);
				}
				PluginFile.ni(Server.GetDatabase(), playerID, serverID);
				ChannelBan.mp(Server.GetDatabase(), playerID, serverID);
				// beh takes serverID before playerID, unlike the calls next to it. Each channel's
				// se is passed to FileStore.su before VirtualChannel.sj runs.
				List<VirtualChannel> channels = VirtualChannel.beh(Server.GetDatabase(), serverID, playerID);
				foreach (VirtualChannel channel in channels)
				{
					FileStore.su(Server.GetDatabase(), channel.se);
				}
				VirtualChannel.sj(Server.GetDatabase(), playerID, serverID);
				Subscription.tq(Server.GetDatabase(), playerID, serverID);
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_remove_user() : " + ex.Message);
			}
		}
	}
	public class RemoveUserBanCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_remove_userban";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			int playerID = args.GetNumber(1);
			try
			{
				ClientServer server = null;
				// Only a server that is found and not passive is used. Otherwise the handler
				// replies agi().
				ServerBase found = Server.FindServerByPort(serverID);
				if (found != null && !found.IsPassive())
				{
					server = (ClientServer)found;
				}
				if (server == null)
				{
					client.SendNow(CommandBuilder.agi());
					return;
				}
				// The address is taken from the live connection, so the player must be connected
				// to that server; if not, the handler replies y().
				ClientConnection2 newPlayer = server.GetClientById(playerID);
				if (newPlayer == null)
				{
					client.SendNow(CommandBuilder.y());
					return;
				}
				string userAddr = newPlayer.GetRemoteIp();
				Bans polldb = new Bans(Server.GetDatabase());
				// Follows the same le check and lg call as RemoveBanCommand, but with the
				// connection's address instead of a text argument.
				if (!polldb.le(serverID, userAddr))
				{
					client.SendNow(CommandBuilder.agz());
					return;
				}
				polldb.lg(serverID, userAddr);
				client.SendNow(CommandBuilder.aif());
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_remove_userban() : " + ex.Message);
			}
		}
	}
	public class SendMessageCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_send_message";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			// Argument 0 is the only input. The text is broadcast to response's clients together
			// with the sender's qm, with no server id involved.
			string message = args.GetText(0);
			try
			{
				response.Broadcast(CommandBuilder.afv(client.GetUserData().qm, message));
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_send_message() : " + ex.Message);
			}
		}
	}
	public class SetPasswordCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_set_password";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			string serverPass = args.GetText(1);
			LoginInfo dbo = null;
			try
			{
				// Only pk is changed. The save, SaveData and D(serverID) sequence matches
				// ModifyCommand, and no KickServer call follows.
				dbo = new LoginInfo(Server.GetDatabase(), serverID);
				dbo.pk = serverPass;
				try
				{
					dbo.j();
					ServerBase server = Server.FindServerByPort(serverID);
					if (server != null)
					{
						try
						{
							server.SaveData();
						}
						catch 
						{
							SvServer.LogException(null);
						}
					}
					client.SendNow(CommandBuilder.D(serverID));
				}
				catch (Exception ex)
				{
					// The rethrow adds agh() from the outer catch after this V() reply.
					SvServer.LogException(ex);
					client.SendNow(CommandBuilder.V());
					Server.GetLog().wt(client, "Parser::server_modify() : " + ex.Message);
					throw;
				}
			}
			catch 
			{
				SvServer.LogException(null);
				client.SendNow(CommandBuilder.agh());
			}
		}
	}
	public class ShortlistCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_shortlist";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			try
			{
				// Mirrors ListCommand, but uses f() and F() framing with one afw line per server.
				List<LoginInfo> servers = LoginInfo.bdx(Server.GetDatabase());
				try
				{
					client.BeginBatch();
					client.Send(CommandBuilder.f());
					foreach (LoginInfo server in servers)
					{
						client.Send(CommandBuilder.afw(server));
					}
					client.Send(CommandBuilder.F());
				}
				finally
				{
					client.EndBatch();
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_shortlist() : " + ex.Message);
			}
		}
	}
	public class StartCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_start";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			try
			{
				// pn is saved as true before CreateServer is called. If CreateServer returns
				// false, the handler replies agj() and the stored flag stays true.
				LoginInfo dbo = new LoginInfo(Server.GetDatabase(), serverID);
				dbo.pn = true;
				dbo.j();
				if (!Server.CreateServer(serverID))
				{
					client.SendNow(CommandBuilder.agj());
				}
				else
				{
					client.SendNow(CommandBuilder.aif());
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_start() : " + ex.Message);
			}
		}
	}
	public class StopCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_stop";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			try
			{
				// pn is saved as false before the stop is attempted. If TryStopServer returns
				// false, the handler replies agi() and the stored flag stays false.
				LoginInfo dbo = new LoginInfo(Server.GetDatabase(), serverID);
				dbo.pn = false;
				dbo.j();
				if (!Server.TryStopServer(serverID, true))
				{
					client.SendNow(CommandBuilder.agi());
				}
				else
				{
					client.SendNow(CommandBuilder.aif());
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_stop() : " + ex.Message);
			}
		}
	}
	public class UserListCommand : Quaravel.Server.Library.Commands.Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "server_user_list";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer response)
		{
			int serverID = args.GetNumber(0);
			try
			{
				// The list from Authenticator.sb is read before the batch. a() and A() frame one
				// afv line per entry, built from its qm and serverID, and the finally block closes
				// the batch on every path.
				List<D> users = Authenticator.sb(Server.GetDatabase(), serverID);
				try
				{
					client.BeginBatch();
					client.Send(CommandBuilder.a());
					foreach (D user in users)
					{
						client.Send(CommandBuilder.afv(user.qm, serverID));
					}
					client.Send(CommandBuilder.A());
				}
				finally
				{
					client.EndBatch();
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				client.SendNow(CommandBuilder.V());
				Server.GetLog().wt(client, "Parser::server_user_list() : " + ex.Message);
			}
		}
	}
}
