/*
 * Adapts the server's state to the plugin API by copying internal records into API objects such as
 * ServerInfo, Channel, VoiceGroup and Client. The constructor picks a client server or a passive
 * server once, and each query branches on that choice. Queries about connected clients return
 * empty lists, null or zero when a passive server is present. The file, table-prefix, messaging
 * and logging calls build on the plugin id stored by BindPlugin, so it has to run first.
 * fileCreate and fileDelete update a database record, a per-plugin quota counter and a file on
 * disk together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using Quaravel.API;
using Quaravel.Database;
using Quaravel.Server.Library;

namespace ServerCore
{
	public sealed class PluginQuery : ServerQuery
	{
		private ClientServer clientServer;
		private PassiveServer passiveServer;
		/// <summary>
		/// serverBase points at whichever server the constructor picked, and serves the queries
		/// that only need the shared DataCache.
		/// </summary>
		private ServerBase serverBase;
		private SvServer svServer;
		/// <summary>
		/// Set only by BindPlugin; it scopes file paths, file records, quota rows, table names,
		/// outgoing payloads and log tags.
		/// </summary>
		private string pluginId;
		public PluginQuery(SvServer server, ClientServer clientServer, PassiveServer passiveServer)
		{
			this.clientServer = clientServer;
			this.passiveServer = passiveServer;
			this.svServer = server;
			// When both servers are passed, clientServer wins for serverBase, yet isPassiveQuery
			// still reports true because it only checks passiveServer.
			if (clientServer != null)
			{
				this.serverBase = clientServer;
				return;
			}
			this.serverBase = passiveServer;
		}
		/// <summary>
		/// Passive mode depends only on whether a passive server was passed in, so the answer is
		/// fixed after construction.
		/// </summary>
		public bool isPassiveQuery()
		{
			bool result;
			if (this.passiveServer == null)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
		public Quaravel.API.ServerInfo getServerInfo()
		{
			Quaravel.API.ServerInfo serverInfo = new Quaravel.API.ServerInfo();
			LoginInfo settings = null;
			// userCount takes the value of GetServerType on a client server and is 0 on a passive
			// one.
			if (!this.isPassiveQuery())
			{
				settings = this.clientServer.GetData();
				serverInfo.userCount = this.clientServer.GetServerType();
			}
			else
			{
				settings = this.passiveServer.GetData();
				serverInfo.userCount = 0;
			}
			serverInfo.serverName = settings.pi;
			serverInfo.port = settings.pm;
			// Every PlatformID other than Unix, including MacOSX, is reported as windows.
			serverInfo.platform = ((Environment.OSVersion.Platform != PlatformID.Unix) ? "windows" : "unix");
			serverInfo.maxUsers = settings.ph;
			// Only whether a password is set is exposed: any non-empty pk gives true.
			// allowAnonymous is the negation of po.
			serverInfo.hasPassword = (settings.pk.Length > 0);
			serverInfo.description = settings.pj;
			serverInfo.allowAnonymous = !settings.po;
			// Concatenates to 0.9.5.2918, whose first three parts match the values returned by the
			// queryVersion methods.
			serverInfo.version = "0.9.5." + 2918;
			return serverInfo;
		}
		public void BindPlugin(Plugin plugin)
		{
			this.pluginId = plugin.getID();
		}
		public int queryVersionMajor()
		{
			return 0;
		}
		public int queryVersionMinor()
		{
			return 9;
		}
		public int queryVersionRevision()
		{
			return 5;
		}
		public List<Quaravel.API.Channel> getChannelList()
		{
			DataCache cache = this.serverBase.GetContext();
			List<Quaravel.API.Channel> list = new List<Quaravel.API.Channel>();
			// The channel collection is locked while it is copied, so the returned list stays
			// usable after the lock is released.
			lock (cache.Channels)
			{
				foreach (Channel2 current in cache.Channels)
				{
					Quaravel.API.Channel channel = new Quaravel.API.Channel();
					channel.channelId = current.ll;
					channel.channelName = current.lp;
					channel.parentId = current.lm;
					channel.hidden = current.mc;
					channel.password = (current.ls.Length > 0);
					channel.type = current.me;
					channel.position = current.A;
					list.Add(channel);
				}
			}
			return list;
		}
		public Quaravel.API.Channel getCurrentChannelForUser(int user_id)
		{
			Quaravel.API.Channel result;
			if (this.isPassiveQuery())
			{
				result = null;
			}
			else
			{
				ClientConnection2 client = this.clientServer.GetClientById(user_id);
				if (client == null)
				{
					result = null;
				}
				else
				{
					ChannelLink channel = client.GetCurrentChannel();
					if (channel == null)
					{
						result = null;
					}
					else
					{
						result = channel.bfm();
					}
				}
			}
			return result;
		}
		public List<VoiceGroup> getVoiceGroupList()
		{
			List<VoiceGroup> list;
			// Client servers map the states returned by GetVoiceGroups, and passive servers copy
			// cache.Rooms under its lock; both map the same fields.
			if (!this.isPassiveQuery())
			{
				List<ClientState> list2 = this.clientServer.GetVoiceGroups();
				list = new List<VoiceGroup>();
				foreach (ClientState current in list2)
				{
					VoiceGroup voiceGroup = new VoiceGroup();
					VoiceGroup2 group = current.aqs();
					voiceGroup.voicegroupId = group.sv;
					voiceGroup.voicegroupName = group.sx;
					voiceGroup.channelId = group.sw;
					voiceGroup.password = (group.sy.Length > 0);
					voiceGroup.roleId = group.sz;
					list.Add(voiceGroup);
				}
			}
			else
			{
				DataCache cache = this.serverBase.GetContext();
				List<VoiceGroup> list2 = new List<VoiceGroup>();
				lock (cache.Rooms)
				{
					foreach (VoiceGroup2 group2 in cache.Rooms)
					{
						VoiceGroup voiceGroup2 = new VoiceGroup();
						voiceGroup2.voicegroupId = group2.sv;
						voiceGroup2.voicegroupName = group2.sx;
						voiceGroup2.channelId = group2.sw;
						voiceGroup2.password = (group2.sy.Length > 0);
						voiceGroup2.roleId = group2.sz;
						list2.Add(voiceGroup2);
					}
				}
				list = list2;
			}
			return list;
		}
		public List<VoiceGroupUser> getVoiceGroupUserList()
		{
			List<VoiceGroupUser> result;
			if (!this.isPassiveQuery())
			{
				List<VoiceGroupUser> list = new List<VoiceGroupUser>();
				lock (this.clientServer.clients)
				{
					foreach (ClientConnection2 current in this.clientServer.clients)
					{
						// Clients without user data are skipped. A client subscribed to three
						// groups yields three entries with the same user id and name.
						if (current.HasUserData())
						{
							D user = current.GetUserData();
							List<ClientState> list2 = current.GetSubscriptions();
							foreach (ClientState current2 in list2)
							{
								VoiceGroupUser voiceGroupUser = new VoiceGroupUser();
								voiceGroupUser.userId = user.qm;
								voiceGroupUser.voicegroupId = current2.aqs().sv;
								voiceGroupUser.name = user.qt;
								list.Add(voiceGroupUser);
							}
						}
					}
				}
				result = list;
			}
			else
			{
				result = new List<VoiceGroupUser>();
			}
			return result;
		}
		public List<Quaravel.API.Client> getClientsInChannel(int channel_id)
		{
			List<Quaravel.API.Client> result;
			if (this.isPassiveQuery())
			{
				result = new List<Quaravel.API.Client>();
			}
			else
			{
				List<ClientConnection2> list = null;
				// Channel id 0 means "no channel": it collects logged-in clients whose current
				// channel is null. An unknown channel returns null, not an empty list.
				if (channel_id == 0)
				{
					list = new List<ClientConnection2>();
					lock (this.clientServer.clients)
					{
						foreach (ClientConnection2 current in this.clientServer.clients)
						{
							if (current.GetCurrentChannel() == null && current.HasUserData())
							{
								list.Add(current);
							}
						}
					}
				}
				else
				{
					ChannelLink channel = this.clientServer.GetChannelById(channel_id);
					if (channel == null)
					{
						result = null;
						return result;
					}
					list = channel.apn();
					if (list == null)
					{
						result = null;
						return result;
					}
				}
				// Conversion to API clients happens after the clients lock is released. For
				// channel 0 the list being walked is the private copy built above.
				List<Quaravel.API.Client> list2 = new List<Quaravel.API.Client>();
				foreach (ClientConnection2 current2 in list)
				{
					Quaravel.API.Client item = current2.ToApiClient();
					list2.Add(item);
				}
				result = list2;
			}
			return result;
		}
		public List<Quaravel.API.Client> getClientList()
		{
			List<Quaravel.API.Client> result;
			if (!this.isPassiveQuery())
			{
				List<Quaravel.API.Client> list = new List<Quaravel.API.Client>();
				lock (this.clientServer.clients)
				{
					foreach (ClientConnection2 current in this.clientServer.clients)
					{
						// Connections with no user data are left out of the result.
						D user = current.GetUserData();
						if (user == null)
						{
							continue;
						}
						Quaravel.API.Client client = new Quaravel.API.Client();
						client.clientAccount = user.qn;
						client.clientId = user.qm;
						client.clientName = user.qt;
						client.status = (int)current.GetClientStatus();
						ChannelLink channel = current.GetCurrentChannel();
						// channelId is 0 both when the client is in no channel and when the link
						// has no channel data, the same 0 that getClientsInChannel treats as no
						// channel.
						if (channel == null)
						{
							client.channelId = 0;
						}
						else
						{
							Channel2 channelData = channel.apu();
							if (channelData == null)
							{
								client.channelId = 0;
							}
							else
							{
								client.channelId = channelData.ll;
							}
						}
						list.Add(client);
					}
				}
				result = list;
			}
			else
			{
				result = new List<Quaravel.API.Client>();
			}
			return result;
		}
		public List<Quaravel.API.Client> getUserList()
		{
			DataCache cache = this.serverBase.GetContext();
			List<Quaravel.API.Client> list = new List<Quaravel.API.Client>();
			lock (cache.Users)
			{
				foreach (D current in cache.Users)
				{
					Quaravel.API.Client client = new Quaravel.API.Client();
					client.clientAccount = current.qn;
					client.clientId = current.qm;
					client.clientName = current.qt;
					// Stored users carry no live connection, so channelId and status are set to
					// -1.
					client.channelId = -1;
					client.status = -1;
					list.Add(client);
				}
			}
			return list;
		}
		/// <summary>
		/// -1 counts as allowed along with any positive value, while 0 and other negatives deny: 3
		/// grants, -1 grants, 0 denies, -2 denies. The two-argument overloads check channel 0.
		/// </summary>
		public bool requireExecute(int client_id, string perm, int channel_id)
		{
			int execute = this.getExecute(client_id, perm, channel_id);
			return execute == -1 || execute > 0;
		}
		public bool requireExecute(int client_id, string perm)
		{
			int execute = this.getExecute(client_id, perm, 0);
			return execute == -1 || execute > 0;
		}
		public bool requireAssign(int client_id, string perm, int channel_id)
		{
			int assign = this.getAssign(client_id, perm, channel_id);
			return assign == -1 || assign > 0;
		}
		public bool requireAssign(int client_id, string perm)
		{
			int assign = this.getAssign(client_id, perm, 0);
			return assign == -1 || assign > 0;
		}
		public int getExecute(int client_id, string permlist, int channel_id)
		{
			int result;
			// Passive queries return 0, which requireExecute treats as a denial. An unknown client
			// id throws instead of returning a value.
			if (this.isPassiveQuery())
			{
				result = 0;
			}
			else
			{
				ClientConnection2 client = this.clientServer.GetClientById(client_id);
				if (client == null)
				{
					throw new Exception("Client not found!");
				}
				PermissionCache access = client.GetChannelAccess();
				result = access.GetValue(permlist, channel_id);
			}
			return result;
		}
		public int getAssign(int client_id, string permlist, int channel_id)
		{
			int result;
			if (this.isPassiveQuery())
			{
				result = 0;
			}
			else
			{
				ClientConnection2 client = this.clientServer.GetClientById(client_id);
				if (client == null)
				{
					throw new Exception("Client not found!");
				}
				PermissionCache access = client.GetChannelAccess();
				// Same lookup as getExecute, but it reads GetLimit, the value requireAssign tests.
				result = access.GetLimit(permlist, channel_id);
			}
			return result;
		}
		public void fileCreate(string filename, string data, int user_id)
		{
			// The string is stored as its UTF-8 bytes.
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			this.fileCreate(filename, bytes, user_id);
		}
		public void fileCreate(string filename, byte[] data, int user_id)
		{
			try
			{
				// Resolving the path first rejects an escaping name before any database or quota
				// change.
				string path = this.GetPluginFilePath(filename);
				PluginEntry entry = new PluginEntry(this.svServer.GetDatabase(), this.pluginId, this.clientServer.GetData().pg);
				// The file needs strictly more room than its length: with oj 1000 and ok 900, 100
				// remain, so a 100-byte file is refused while 99 bytes fit.
				int num = entry.oj - entry.ok;
				if (num <= data.Length)
				{
					throw new QuotaExceededException("Not enough quota left to store '" + filename + "'");
				}
				// A name already recorded for this plugin and pg is refused with
				// FileExistsException.
				if (PluginFile.ni(this.svServer.GetDatabase(), filename, this.pluginId, this.clientServer.GetData().pg))
				{
					throw new FileExistsException("File '" + filename + "' already exists!");
				}
				PluginFile file = new PluginFile(this.svServer.GetDatabase());
				file.ne = DateTime.Now;
				file.nf = DateTime.Now;
				file.nh = this.clientServer.GetData().pg;
				file.nb = this.pluginId;
				file.nc = filename;
				file.nd = user_id;
				file.ng = data.Length;
				// The record and the raised counter are saved before the directory and file are
				// written.
				file.nk();
				// Raising ok by the file length leaves less room for fileGetRemainingQuota and the
				// next fileCreate.
				entry.ok += data.Length;
				entry.j();
				// CreateDirectory does nothing when the folder already exists.
				Directory.CreateDirectory("pluginfiles/" + this.pluginId);
				File.WriteAllBytes(path, data);
			}
			catch (Exception ex)
			{
				// Each failure goes to the exception log and to the server log under the client
				// server's id. It is then rethrown with throw, which keeps the original stack, so
				// the plugin still sees it.
				SvServer.LogException(ex);
				this.svServer.GetLog().ws(this.clientServer.GetId(), "Query.fileCreate() : " + ex.Message);
				throw;
			}
		}
		public void fileDelete(string filename)
		{
			try
			{
				string path = this.GetPluginFilePath(filename);
				PluginFile file = new PluginFile(this.svServer.GetDatabase());
				// Only files that have a database record are deleted, and their length is given
				// back to the quota counter ok.
				if (!file.ni(filename, this.pluginId, this.clientServer.GetData().pg))
				{
					throw new FileNotFoundException("File '" + filename + "' not found");
				}
				file.J();
				PluginEntry entry = new PluginEntry(this.svServer.GetDatabase(), this.pluginId, this.clientServer.GetData().pg);
				// ok shrinks by the recorded length ng, not by the size found on disk.
				entry.ok -= file.ng;
				entry.j();
				File.Delete(path);
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				this.svServer.GetLog().ws(this.clientServer.GetId(), "Query.fileDelete() : " + ex.Message);
				throw;
			}
		}
		public byte[] fileLoad(string filename)
		{
			byte[] result;
			try
			{
				string path = this.GetPluginFilePath(filename);
				PluginFile file = new PluginFile(this.svServer.GetDatabase());
				// A name with no database record yields null rather than an exception, even if a
				// file exists on disk; fileLoadString passes that null on.
				if (!file.ni(filename, this.pluginId, this.clientServer.GetData().pg))
				{
					result = null;
				}
				else
				{
					file.k();
					result = File.ReadAllBytes(path);
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				this.svServer.GetLog().ws(this.clientServer.GetId(), "Query.fileLoad() : " + ex.Message);
				throw;
			}
			return result;
		}
		public string fileLoadString(string filename)
		{
			byte[] array = this.fileLoad(filename);
			string result;
			if (array == null)
			{
				result = null;
			}
			else
			{
				result = Encoding.UTF8.GetString(array);
			}
			return result;
		}
		public int fileGetRemainingQuota()
		{
			int result = 0;
			try
			{
				PluginEntry entry = new PluginEntry(this.svServer.GetDatabase(), this.pluginId, this.clientServer.GetData().pg);
				// This is the same difference that fileCreate compares with the data length.
				result = entry.oj - entry.ok;
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				this.svServer.GetLog().ws(this.clientServer.GetId(), "Query.fileGetRemainingQuota() : " + ex.Message);
				throw;
			}
			return result;
		}
		public bool databaseConnect()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public void databaseDisconnect()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public bool databaseExecute(string query)
		{
			bool result;
			try
			{
				DbConn dbConn = this.svServer.GetDatabase();
				// Returns false only when there is no database connection; errors from execute are
				// logged and rethrown.
				if (dbConn == null)
				{
					result = false;
				}
				else
				{
					dbConn.execute(query);
					result = true;
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				this.svServer.GetLog().ws(this.clientServer.GetId(), "Query.databaseExecute() : " + ex.Message);
				throw;
			}
			return result;
		}
		public DataTable databaseQuery(string query)
		{
			DataTable result;
			try
			{
				DbConn dbConn = this.svServer.GetDatabase();
				// Returns null only when there is no connection; query errors are logged and
				// rethrown.
				if (dbConn == null)
				{
					result = null;
				}
				else
				{
					DbResult dbResult = dbConn.query(query);
					result = dbResult.getTable();
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				this.svServer.GetLog().ws(this.clientServer.GetId(), "Query.databaseQuery() : " + ex.Message);
				throw;
			}
			return result;
		}
		public string databaseGetTablePrefix()
		{
			// Example: plugin id chat gives plugin_chat_.
			return "plugin_" + this.pluginId + "_";
		}
		/// <summary>
		/// An unknown client id is ignored, and send errors are logged and swallowed, so the plugin
		/// gets no sign of either.
		/// </summary>
		public void sendData(string data, int client_id)
		{
			if (!this.isPassiveQuery())
			{
				try
				{
					ClientConnection2 client = this.clientServer.GetClientById(client_id);
					if (client != null)
					{
						// The payload is built by CommandBuilder.afv from the plugin id and the
						// plugin's data.
						client.SendNow(CommandBuilder.afv(this.pluginId, data));
					}
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
				}
			}
		}
		/// <summary>
		/// Unlike the file methods, broadcast errors are not rethrown; they go to the exception log
		/// and to standard output.
		/// </summary>
		public void channelBroadcast(int channel_id, string data)
		{
			if (!this.isPassiveQuery())
			{
				try
				{
					this.clientServer.BroadcastChannel(channel_id, CommandBuilder.afv(this.pluginId, data));
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
					System.Console.Out.WriteLine("Query.channelBroadcast() : " + ex.Message);
				}
			}
		}
		public void channelBroadcast(int channel_id, string data, string permission)
		{
			if (!this.isPassiveQuery())
			{
				try
				{
					// The permission string is passed through to BroadcastChannelFiltered
					// unchanged.
					this.clientServer.BroadcastChannelFiltered(channel_id, CommandBuilder.afv(this.pluginId, data), permission);
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
					System.Console.Out.WriteLine("Query.channelBroadcast() : " + ex.Message);
				}
			}
		}
		public void serverBroadcast(string data)
		{
			if (!this.isPassiveQuery())
			{
				try
				{
					this.clientServer.Broadcast(CommandBuilder.afv(this.pluginId, data));
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
					System.Console.Out.WriteLine("Query.serverBroadcast() : " + ex.Message);
				}
			}
		}
		public void serverBroadcast(string data, string permission)
		{
			if (!this.isPassiveQuery())
			{
				try
				{
					this.clientServer.BroadcastFiltered(CommandBuilder.afv(this.pluginId, data), permission);
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
					System.Console.Out.WriteLine("Query.serverBroadcast() : " + ex.Message);
				}
			}
		}
		public string statsGetValue(string key)
		{
			return "";
		}
		public void statsCommand(string command)
		{
		}
		/// <summary>
		/// The server-level log calls use the id of the active server. They differ only in the log
		/// method called: wq, ws, a or A.
		/// </summary>
		public void log(string text)
		{
			if (!this.isPassiveQuery())
			{
				this.svServer.GetLog().wq(this.clientServer.GetId(), this.FormatPluginMessage(text));
			}
			else
			{
				this.svServer.GetLog().wq(this.passiveServer.GetId(), this.FormatPluginMessage(text));
			}
		}
		public void log(int client_id, string text)
		{
			// Per-client logging looks the client up on clientServer and does nothing for an
			// unknown id.
			ClientConnection2 client = this.clientServer.GetClientById(client_id);
			if (client != null)
			{
				this.svServer.GetLog().wr(client, this.FormatPluginMessage(text));
			}
		}
		public void logEx(string text)
		{
			if (!this.isPassiveQuery())
			{
				this.svServer.GetLog().ws(this.clientServer.GetId(), this.FormatPluginMessage(text));
			}
			else
			{
				this.svServer.GetLog().ws(this.passiveServer.GetId(), this.FormatPluginMessage(text));
			}
		}
		public void logEx(int client_id, string text)
		{
			ClientConnection2 client = this.clientServer.GetClientById(client_id);
			if (client != null)
			{
				this.svServer.GetLog().wt(client, this.FormatPluginMessage(text));
			}
		}
		public void logDebug(string text)
		{
			if (!this.isPassiveQuery())
			{
				this.svServer.GetLog().a(this.clientServer.GetId(), this.FormatPluginMessage(text));
			}
			else
			{
				this.svServer.GetLog().a(this.passiveServer.GetId(), this.FormatPluginMessage(text));
			}
		}
		public void logDebug(int client_id, string text)
		{
			ClientConnection2 client = this.clientServer.GetClientById(client_id);
			if (client != null)
			{
				this.svServer.GetLog().wu(client, this.FormatPluginMessage(text));
			}
		}
		public void logExDebug(string text)
		{
			if (!this.isPassiveQuery())
			{
				this.svServer.GetLog().A(this.clientServer.GetId(), this.FormatPluginMessage(text));
			}
			else
			{
				this.svServer.GetLog().A(this.passiveServer.GetId(), this.FormatPluginMessage(text));
			}
		}
		public void logExDebug(int client_id, string text)
		{
			ClientConnection2 client = this.clientServer.GetClientById(client_id);
			if (client != null)
			{
				this.svServer.GetLog().wv(client, this.FormatPluginMessage(text));
			}
		}
		private string GetPluginFilePath(string filename)
		{
			// Paths are resolved against the current directory. With plugin id chat, notes.txt
			// resolves inside the full pluginfiles/chat folder and passes, while ../other/x.txt or
			// a rooted name resolves outside it and throws ArgumentException.
			string baseDir = Path.GetFullPath("pluginfiles/" + this.pluginId);
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, filename));
			// The trailing separator keeps a sibling folder such as chatX from matching. An empty
			// name or . resolves to the folder itself and is rejected. The ordinal check is
			// case-sensitive.
			if (!fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.Ordinal))
			{
				throw new ArgumentException("Invalid file name '" + filename + "'");
			}
			return fullPath;
		}
		private string FormatPluginMessage(string text)
		{
			// Example: id chat and text hi give PLUG(chat) : hi.
			return "PLUG(" + this.pluginId + ") : " + text;
		}
	}
}
