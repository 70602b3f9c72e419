/*
 * Processes a login request by reading the login, password, nick, client version and encryption
 * flag, and letting the server config override the flag. The client is rejected with a reply and
 * disconnected on a server data check, a version below 2900, a failed credential lookup, missing
 * access or a taken nick. On success SendLoginResponse loads the user's data and streams the
 * starting state in sections, most of them framed by opening and closing messages inside
 * BeginBatch/EndBatch. When a whole section fails, the method logs and returns, so later sections
 * and the final broadcast of the user's info are not sent.
 */
using System;
using System.Collections.Generic;
using ServerCore;
using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
namespace Commands
{
	public class LoginCommand : Command
	{
		public override string __n5feceb66ffc86f38d952786c()
		{
			return "login";
		}
		public override void __n5feceb66ffc86f38d952786c(ConnectionLog args, ClientConnection2 client, ClientServer clientServer)
		{
			// Login and nick are trimmed, but the password is used exactly as sent.
			string login = args.GetText(0).Trim();
			string password = args.GetText(1);
			string nick = args.GetText(2).Trim();
			int version = args.GetNumber(3);
			bool encrypt = args.GetFlag(4);
			try
			{
				// This is logged before any check, so rejected attempts also leave a record of the
				// requested version and flag.
				Server.GetLog().Log(clientServer.GetId(), "Login attempt: '" + login + "' nick:'" + nick + "' version:'" + version.ToString() + "' encrypt:'" + encrypt.ToString() + "'");
				// Config value ih overrides the client's choice: 1 forces encryption on, 2 forces
				// it off, and 0 or any other value keeps the flag the client sent.
				int encryptionMode = Server.GetConfig().ih;
				switch (encryptionMode)
				{
					case 1:
						encrypt = true;
						break;
					case 2:
						encrypt = false;
						break;
					case 0:
						break;
				}
				// The setting is applied before any reply below, including the rejection replies.
				client.SetEncryptionEnabled(encrypt);
				if (clientServer.GetData().ph < clientServer.GetServerType())
				{
					client.SendNow(CommandBuilder.X());
					clientServer.DisconnectClient(client);
					return ;
				}
				// A client reporting version 2899 gets agw and is dropped, while 2900 and above
				// continue.
				if (2900 > version)
				{
					client.SendNow(CommandBuilder.agw());
					clientServer.DisconnectClient(client);
					return ;
				}
				client.SetFlags(version);
				// Any exception from Authenticate or the lookup below lands in the outer catch,
				// which replies V and disconnects.
				Authenticator2.Authenticate(this.Server, clientServer, login, password);
				int userId = D.rk(this.Server.GetDatabase(), login, password, nick, client.GetRemoteIp(), clientServer.GetData().pg);
				// A negative id from D.rk is treated as a failed login.
				if (userId < 0)
				{
					this.Server.GetLog().LogException(clientServer.GetId(), "Parser::login() : " + "Failed login attempt.");
					client.SendNow(CommandBuilder.v());
					clientServer.DisconnectClient(client);
				}
				else
				{
					// Access is granted if any one of the three checks holds, and only when all
					// three fail does the client get agl followed by v.
					if (!Authenticator.sa(this.Server.GetDatabase(), userId, clientServer.GetData().pg) && !D.rp(this.Server.GetDatabase(), userId) && !D.rq(this.Server.GetDatabase(), userId, clientServer.GetId()))
					{
						client.SendNow(CommandBuilder.agl());
						client.SendNow(CommandBuilder.v());
						clientServer.DisconnectClient(client);
					}
					else
					{
						// An earlier connection under the same login is dropped here even if the
						// nick check below then rejects this new one.
						ClientConnection2 existing = clientServer.GetClientByName(login);
						if (existing != null)
						{
							clientServer.DisconnectClient(existing);
						}
						if (clientServer.IsNameTaken(nick))
						{
							client.SendNow(CommandBuilder.ahc());
							client.SendNow(CommandBuilder.v());
							clientServer.DisconnectClient(client);
						}
						else
						{
							LoginCommand.SendLoginResponse(userId, this.Server, clientServer, client);
						}
					}
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				this.Server.GetLog().LogException(clientServer.GetId(), "Parser::login() : " + ex.Message);
				client.SendNow(CommandBuilder.V());
				clientServer.DisconnectClient(client);
			}
		}
		/// <summary>
		/// FetchUserData is called before the permission cache, the display name and GetUserData()
		/// are read further down.
		/// </summary>
		public static void SendLoginResponse(int userId, SvServer server, ClientServer clientServer, ClientConnection2 client)
		{
			LoginInfo info = clientServer.GetData();
			Limiter limits = server.GetLimits();
			client.FetchUserData(userId);
			PermissionCache permissions = client.GetChannelAccess();
			server.GetLog().LogComponent(client, "User '" + client.GetDisplayName() + "' logged in.");
			server.GetLog().LogNoOp(userId, "Logged in. ----------------------------------------");
			// When info.pw is set, only users with the "SM" permission get past this point; others
			// receive afw(px, py) and are disconnected before any channels are loaded.
			if (info.pw && !permissions.GetValue("SM"))
			{
				client.SendNow(CommandBuilder.afw(info.px, info.py));
				clientServer.DisconnectClient(client);
				return ;
			}
			client.gu();
			client.LoadChannels();
			// The build string is "0.9.5.2918", and any platform other than PlatformID.Unix is
			// reported as "windows", followed by a space and the pointer-size label.
			client.SendNow(CommandBuilder.afv(server.GetLimits().vg(), info.ph, "0.9.5." + 2918.ToString(), ((Environment.OSVersion.Platform != PlatformID.Unix) ? "windows" : "unix") + " " + SvServer.GetPointerSizeLabel()));
			client.SendNow(CommandBuilder.aih());
			client.SendNow(CommandBuilder.afx(info.pi));
			client.SendNow(CommandBuilder.afw(info.pg));
			client.SendNow(CommandBuilder.afz(info.pp));
			client.SendNow(CommandBuilder.afz(limits.GetInstances(), limits.A()));
			client.SendNow(CommandBuilder.afx(userId));
			if (info.qd)
			{
				client.SendNow(CommandBuilder.afx(info.qb, info.qc));
			}
			clientServer.BeginAccept();
			// A message that is empty, or only whitespace after Trim, is not sent.
			string text = clientServer.GetData().pj.Trim();
			if (text.Length > 0)
			{
				client.SendNow(CommandBuilder.agb(text));
			}
			DataCache cache = clientServer.GetContext();
			try
			{
				// Each list from here on is bracketed by an opening and a closing message in one
				// batch. A failing item is logged and skipped, while a failure of the section
				// itself logs and returns; finally still calls EndBatch on every path.
				client.BeginBatch();
				client.Send(CommandBuilder.S());
				// The lock only keeps out other code that locks the same collection while it is
				// being enumerated.
				lock (cache.Permissions)
				{
					foreach (ChannelToken token in cache.Permissions)
					{
						try
						{
							client.Send(CommandBuilder.afv(token));
						}
						catch (Exception e)
						{
							SvServer.LogException(e);
							server.GetLog().LogException(clientServer.GetId(), "Parser::sendLoginResponse() : Error while sending codecs list: " + e.Message);
						}
					}
				}
				client.Send(CommandBuilder.t());
			}
			catch (Exception e2)
			{
				SvServer.LogException(e2);
				server.GetLog().LogComponentException(client, "Parser::sendLoginResponse() : Error while sending codecs list" + e2.Message);
				return ;
			}
			finally
			{
				client.EndBatch();
			}
			try
			{
				client.BeginBatch();
				client.Send(CommandBuilder.afx());
				lock (cache.Channels)
				{
					foreach (Channel2 channel in cache.Channels)
					{
						try
						{
							// Channels with mc set are left out unless the user holds "SHC".
							if (channel.mc && !permissions.GetValue("SHC"))
							{
								continue;
							}
							client.Send(CommandBuilder.afw(channel));
						}
						catch (Exception e3)
						{
							SvServer.LogException(e3);
							server.GetLog().LogException(clientServer.GetId(), "Parser::sendLoginResponse() : Error while sending channel list: " + e3.Message);
						}
					}
				}
				client.Send(CommandBuilder.afy());
			}
			catch (Exception e4)
			{
				SvServer.LogException(e4);
				server.GetLog().LogComponentException(client, "Parser::sendLoginResponse() : Error while sending channel list" + e4.Message);
				return ;
			}
			finally
			{
				client.EndBatch();
			}
			// Unlike the lists above, the closing q() is sent in finally, so it goes out even when
			// the section fails and returns.
			List<ClientState> voiceGroups = clientServer.GetVoiceGroups();
			try
			{
				client.BeginBatch();
				client.Send(CommandBuilder.P());
				foreach (ClientState state in voiceGroups)
				{
					VoiceGroup2 group = state.aqs();
					ChannelLink groupChannel = clientServer.GetChannelById(group.sw);
					// Groups whose channel id sw is not found are skipped, and for channels with
					// mc set, "SHC" is checked for that specific channel id.
					if (groupChannel != null)
					{
						if (groupChannel.apu().mc)
						{
							if (permissions.HasValue("SHC", group.sw))
							{
								client.Send(CommandBuilder.afv(group));
							}
						}
						else
						{
							client.Send(CommandBuilder.afv(group));
						}
					}
				}
			}
			catch (Exception e5)
			{
				SvServer.LogException(e5);
				server.GetLog().LogComponentException(client, "Parser::sendLoginResponse() : Error while sending voicegroup list" + e5.Message);
				return ;
			}
			finally
			{
				client.Send(CommandBuilder.q());
				client.EndBatch();
			}
			// This section has no catch, so an exception from bel or from a send escapes
			// SendLoginResponse after s() and EndBatch run; in the login path it reaches the outer
			// catch, which replies V and disconnects.
			List<Subscription> subscriptions = Subscription.bel(server.GetDatabase(), clientServer.GetId(), client.GetUserData().qm);
			try
			{
				client.BeginBatch();
				client.Send(CommandBuilder.R());
				foreach (Subscription subscription in subscriptions)
				{
					client.Send(CommandBuilder.afv(subscription));
				}
			}
			finally
			{
				client.Send(CommandBuilder.s());
				client.EndBatch();
			}
			try
			{
				client.BeginBatch();
				client.Send(CommandBuilder.afz());
				lock (clientServer.clients)
				{
					foreach (ClientConnection2 other in clientServer.clients)
					{
						// It is set outside the inner try so the error log can name the user, and
						// it stays "unknown" if GetDisplayName itself throws.
						string displayName = "unknown";
						try
						{
							if (other.HasUserData())
							{
								// The channel id stays 0 when the user has no current channel link
								// or the link yields no channel.
								int channelId = 0;
								displayName = other.GetDisplayName();
								ChannelLink currentLink = other.GetCurrentChannel();
								if (currentLink != null)
								{
									Channel2 currentChannel = currentLink.apu();
									if (currentChannel != null)
									{
										channelId = currentChannel.ll;
									}
								}
								client.Send(CommandBuilder.afv(other.GetUserData(), channelId, (int)other.GetClientStatus()));
							}
						}
						catch (Exception e6)
						{
							SvServer.LogException(e6);
							server.GetLog().LogException(clientServer.GetId(), "Parser::sendLoginResponse() : Error while sending data for user '" + displayName + "' : " + e6.Message);
						}
					}
				}
				client.Send(CommandBuilder.aga());
			}
			catch (Exception e7)
			{
				SvServer.LogException(e7);
				server.GetLog().LogComponentException(client, "Parser::sendLoginResponse() : Error while sending userlist: " + e7.Message);
				return ;
			}
			finally
			{
				client.EndBatch();
			}
			try
			{
				client.BeginBatch();
				client.Send(CommandBuilder.Q());
				lock (clientServer.clients)
				{
					foreach (ClientConnection2 member in clientServer.clients)
					{
						// One afx message is sent per subscription state of each connected user;
						// an error drops the rest of that member's entries and is logged only
						// through SvServer.LogException.
						try
						{
							if (member.HasUserData())
							{
								int memberId = member.GetUserData().qm;
								List<ClientState> memberStates = member.GetSubscriptions();
								foreach (ClientState memberState in memberStates)
								{
									client.Send(CommandBuilder.afx(memberState.aqs().sv, memberId));
								}
							}
						}
						catch (Exception e8)
						{
							SvServer.LogException(e8);
						}
					}
				}
				client.Send(CommandBuilder.r());
			}
			catch (Exception e9)
			{
				SvServer.LogException(e9);
				server.GetLog().LogComponentException(client, "Parser::sendLoginResponse() : Error while sending voicegroup userlist: " + e9.Message);
				return ;
			}
			finally
			{
				client.EndBatch();
			}
			// Each visible channel gets its own batch of age messages, and an error on any channel
			// returns from the whole response, so the virtual channel list and the broadcast are
			// skipped.
			lock (clientServer.ann)
			{
				foreach (ChannelLink link in clientServer.ann)
				{
					try
					{
						if (link.apu().mc && !permissions.GetValue("SHC"))
						{
							continue;
						}
						List<int> voiceIds = link.bfl();
						try
						{
							client.BeginBatch();
							foreach (int voiceId in voiceIds)
							{
								client.Send(CommandBuilder.age(link.apu().ll, voiceId));
							}
						}
						finally
						{
							client.EndBatch();
						}
					}
					catch (Exception ex)
					{
						SvServer.LogException(ex);
						server.GetLog().LogException(clientServer.GetId(), "Parser::sendLoginResponse() : Error while sending voice list for channel '" + link.apu().ll.ToString() + "' : " + ex.Message);
						return ;
					}
				}
			}
			// These are the virtual channels for this user on this server, framed by n() and N().
			List<VirtualChannel> virtualChannels = VirtualChannel.beh(server.GetDatabase(), clientServer.GetId(), userId);
			try
			{
				client.BeginBatch();
				client.Send(CommandBuilder.n());
				foreach (VirtualChannel virtualChannel in virtualChannels)
				{
					client.Send(CommandBuilder.afv(virtualChannel));
				}
				client.Send(CommandBuilder.N());
			}
			catch (Exception e10)
			{
				SvServer.LogException(e10);
				server.GetLog().LogComponentException(client, "Parser::sendLoginResponse() : Error while sending vchannes: " + e10.Message);
				return ;
			}
			finally
			{
				client.EndBatch();
			}
			try
			{
				// The broadcast comes last, after the new client has received every list, and a
				// failure here is only logged.
				clientServer.Broadcast(CommandBuilder.afy(client.GetUserData()));
			}
			catch (Exception e11)
			{
				SvServer.LogException(e11);
				server.GetLog().LogComponentException(client, "Parser::sendLoginResponse() : Error while broadcasting userinfo: " + e11.Message);
			}
		}
	}
}
