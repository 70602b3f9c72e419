/*
 * Base for a hosted server. It guards the server's LoginInfo with a lock on that object, keeps
 * plugins in a list locked on itself, and times periodic work from tick stamps. RunSecondTasks
 * queues registration and RunMinuteTasks clears expired bans, each on its own configured period.
 * PassiveServer listens on the server's port until a client connects. It then builds a
 * ClientServer from the listening and accepted sockets, shuts down its own plugins and asks
 * SvServer to swap itself for that ClientServer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Quaravel.API;
using static Quaravel.API.Types;
using Quaravel.Server.Library;
using Quaravel.Tools;

namespace ServerCore
{
	public abstract partial class ServerBase
	{
		protected internal SvServer Server;

		/// <summary>
		/// Each getter reads its field under a lock on this object, and SaveData holds the same
		/// lock while calling qg with the id.
		/// </summary>
		internal LoginInfo ajn;

		protected Socket ListenSocket;

		/// <summary>
		/// Held in DateTime ticks of 100 ns, so 10000000 ticks make one second in the period
		/// checks.
		/// </summary>
		protected long LastSecondTick;

		protected long LastMinuteTick;

		protected bool Passive;

		protected internal DataCache Context;

		protected List<Plugin> Plugins;

		public abstract int GetServerType();

		public abstract void Start();

		public abstract void Shutdown();

		public abstract void ProcessSecond();

		public abstract void ProcessMinute();

		public ServerBase(SvServer server, LoginInfo info, bool passive)
		{
			Plugins = new List<Plugin>();
			Server = server;
			ajn = info;
			Passive = passive;
			Context = new DataCache(server, this);
		}

		public ServerBase(SvServer server, LoginInfo info, bool passive, DataCache context)
		{
			Plugins = new List<Plugin>();
			Server = server;
			ajn = info;
			Passive = passive;
			Context = context;
		}

		public DataCache GetContext()
		{
			return Context;
		}

		/// <summary>
		/// The lock covers only the reference read; callers get the shared LoginInfo itself, not a
		/// copy.
		/// </summary>
		public LoginInfo GetData()
		{
			LoginInfo result;
			lock (ajn)
			{
				result = ajn;
			}
			return result;
		}

		public void SaveData()
		{
			lock (ajn)
			{
				ajn.qg(GetId());
			}
		}

		public int b()
		{
			return GetId();
		}

		public int GetId()
		{
			int pg;
			lock (ajn)
			{
				pg = ajn.pg;
			}
			return pg;
		}

		public string GetName()
		{
			string pi;
			lock (ajn)
			{
				pi = ajn.pi;
			}
			return pi;
		}

		public int GetPort()
		{
			int pm;
			lock (ajn)
			{
				pm = ajn.pm;
			}
			return pm;
		}

		public int GetUserLimit()
		{
			int ph;
			lock (ajn)
			{
				ph = ajn.ph;
			}
			return ph;
		}

		public bool IsAutoStart()
		{
			bool qa;
			lock (ajn)
			{
				qa = ajn.qa;
			}
			return qa;
		}

		public string GetDescription()
		{
			string pz;
			lock (ajn)
			{
				pz = ajn.pz;
			}
			return pz;
		}

		public bool IsPublic()
		{
			bool pq;
			lock (ajn)
			{
				pq = ajn.pq;
			}
			return pq;
		}

		public bool IsPermanent()
		{
			bool pn;
			lock (ajn)
			{
				pn = ajn.pn;
			}
			return pn;
		}

		public bool IsPassive()
		{
			return Passive;
		}

		/// <summary>
		/// Result changes with the local date: pk plus today's short date string goes through
		/// Crypt.md5 and is cut to its first 10 characters. The date format follows the current
		/// culture. An empty pk returns "" without hashing.
		/// </summary>
		public string GetTemporaryPassword()
		{
			string text;
			lock (ajn)
			{
				text = ajn.pk;
			}
			if (text.Length == 0)
			{
				return "";
			}
			text += DateTime.Now.ToShortDateString();
			text = Crypt.md5(text);
			return text.Substring(0, 10);
		}

		/// <summary>
		/// Backdates LastSecondTick by im minus a random offset from 0 to maxSeconds-1. With im 300
		/// and offset 20 the stamp lands 280 seconds back, so the first run comes about 20 seconds
		/// later.
		/// </summary>
		public void SetSecondOffset(int maxSeconds)
		{
			Random random = new Random();
			int offset = random.Next(maxSeconds);
			LastSecondTick = DateTime.Now.Ticks - 10000000L * (Server.GetConfig().im - offset);
		}

		/// <summary>
		/// Fires only after more than im seconds since LastSecondTick. The stamp is reset before
		/// queuing, so a failed queue call still waits a full period.
		/// </summary>
		protected internal void RunSecondTasks()
		{
			try
			{
				if (DateTime.Now.Ticks - LastSecondTick > 10000000L * Server.GetConfig().im)
				{
					LastSecondTick = DateTime.Now.Ticks;
					if (IsPublic() || Server.GetLimits().vg() != 0)
					{
						RegistrationQueue.QueueRegistration(Server, this);
					}
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "Server.run() : " + ex.Message);
			}
		}

		/// <summary>
		/// LastMinuteTick starts at 0, so the first call clears expired bans at once; later calls
		/// wait more than io seconds.
		/// </summary>
		protected internal void RunMinuteTasks()
		{
			try
			{
				if (DateTime.Now.Ticks - LastMinuteTick > 10000000L * Server.GetConfig().io)
				{
					LastMinuteTick = DateTime.Now.Ticks;
					BanChecker.ClearExpiredBans(Server, this);
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "Server.run() : " + ex.Message);
			}
		}

		/// <summary>
		/// Only server-side plugins are told; the list lock is held across callbacks, and one
		/// plugin's exception is logged without stopping the rest.
		/// </summary>
		public void c(int userId)
		{
			lock (Plugins)
			{
				int count = Plugins.Count;
				for (int i = 0; i < count; i++)
				{
					try
					{
						Plugin plugin = Plugins[i];
						if (plugin.getPluginType() != PluginType.SERVERSIDE_PLUGIN)
						{
							continue;
						}
						ServerPlugin serverPlugin = (ServerPlugin)plugin;
						serverPlugin.userDeleted(userId);
					}
					catch (Exception ex)
					{
						SvServer.LogException(ex);
						Server.GetLog().LogException(GetId(), "ServerBase::pluginNotifyServerDelete() : " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as c, calling serverDeleted with the server id.
		/// </summary>
		public void C(int serverId)
		{
			lock (Plugins)
			{
				int count = Plugins.Count;
				for (int i = 0; i < count; i++)
				{
					try
					{
						Plugin plugin = Plugins[i];
						if (plugin.getPluginType() != PluginType.SERVERSIDE_PLUGIN)
						{
							continue;
						}
						ServerPlugin serverPlugin = (ServerPlugin)plugin;
						serverPlugin.serverDeleted(serverId);
					}
					catch (Exception ex)
					{
						SvServer.LogException(ex);
						Server.GetLog().LogException(GetId(), "ServerBase::pluginNotifyServerDelete() : " + ex.Message);
					}
				}
			}
		}

		public List<Plugin> GetPlugins()
		{
			lock (Plugins)
			{
				return new List<Plugin>(Plugins);
			}
		}

		/// <summary>
		/// The query receives this object cast to PassiveServer or ClientServer according to
		/// Passive; a mismatch throws InvalidCastException. The plugin is bound before it joins the
		/// list, and a null from CreatePluginInstance is only logged.
		/// </summary>
		public void StartPlugin(string pluginId)
		{
			PluginQuery query;
			if (Passive)
			{
				query = new PluginQuery(Server, null, (PassiveServer)this);
			}
			else
			{
				query = new PluginQuery(Server, (ClientServer)this, null);
			}
			Plugin plugin = Server.CreatePluginInstance(pluginId, query, GetId());
			if (plugin == null)
			{
				Server.GetLog().Log(GetId(), " - Could not find plugin with ID '" + pluginId + "' or it is not suitable");
				return;
			}
			Server.GetLog().Log(GetId(), " - Starting Plugin '" + plugin.getName() + "'...");
			query.BindPlugin(plugin);
			lock (Plugins)
			{
				Plugins.Add(plugin);
			}
		}

		/// <summary>
		/// Only the first plugin with the id is handled, and only server-side plugins get shutdown.
		/// If shutdown throws, the exception leaves the method and the plugin stays listed.
		/// </summary>
		public void StopPlugin(string pluginId)
		{
			lock (Plugins)
			{
				Plugin found = null;
				foreach (Plugin plugin in Plugins)
				{
					if (plugin.getID() == pluginId)
					{
						found = plugin;
						break;
					}
				}
				if (found != null)
				{
					switch (found.getPluginType())
					{
					case PluginType.SERVERSIDE_PLUGIN:
						((ServerPlugin)found).shutdown();
						break;
					}
					Plugins.Remove(found);
				}
			}
		}

		/// <summary>
		/// Callbacks run on a copy taken under the lock, so plugins started or stopped meanwhile do
		/// not break the loop. Nothing happens when ToApiClient returns null.
		/// </summary>
		public void NotifyUserRemoved(ClientConnection2 connection)
		{
			Client client = connection.ToApiClient();
			if (client == null)
			{
				return;
			}
			List<Plugin> list = null;
			lock (Plugins)
			{
				list = new List<Plugin>(Plugins);
			}
			foreach (Plugin plugin in list)
			{
				try
				{
					switch (plugin.getPluginType())
					{
					case PluginType.SERVERSIDE_PLUGIN:
						((ServerPlugin)plugin).userRemove(client);
						break;
					}
				}
				catch (Exception ex)
				{
					SvServer.LogException(ex);
				}
			}
		}

		/// <summary>
		/// The list is cleared after the loop, so a plugin whose shutdown threw is dropped as well.
		/// </summary>
		public void ShutdownPlugins()
		{
			try
			{
				lock (Plugins)
				{
					foreach (Plugin plugin in Plugins)
					{
						try
						{
							switch (plugin.getPluginType())
							{
							case PluginType.SERVERSIDE_PLUGIN:
								((ServerPlugin)plugin).shutdown();
								break;
							}
						}
						catch
						{
							SvServer.LogException(null);
						}
					}
					Plugins.Clear();
				}
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
			}
		}

		public Plugin FindPlugin(string pluginId)
		{
			lock (Plugins)
			{
				for (int i = 0; i < Plugins.Count; i++)
				{
					Plugin plugin = Plugins[i];
					if (plugin.getID() == pluginId)
					{
						return plugin;
					}
				}
			}
			return null;
		}
	}
	public class PassiveServer : ServerBase
	{
		/// <summary>
		/// Set once a connection is accepted; Shutdown then skips teardown for a permanent server.
		/// </summary>
		private bool activated;

		public PassiveServer(SvServer server, LoginInfo info)
			: base(server, info, true)
		{
			Listen();
			object[] array = new object[4] { "   - Passive server '", info.pi, "' up on port ", info.pm };
			Server.GetLog().Log(GetId(), string.Concat(array));
		}

		public PassiveServer(SvServer server, LoginInfo info, DataCache context)
			: base(server, info, true, context)
		{
			Listen();
			object[] array = new object[4] { "   - Passive server '", info.pi, "' up on port ", info.pm };
			Server.GetLog().Log(GetId(), string.Concat(array));
		}

		public override int GetServerType()
		{
			return 0;
		}

		/// <summary>
		/// Binds an IPv4 TCP socket on this server's port to the configured iw address, or to all
		/// local addresses when iw does not parse, with backlog A, then starts accepting. Errors
		/// are only logged, so the constructors still log the server as up.
		/// </summary>
		private void Listen()
		{
			try
			{
				IPAddress address;
				if (!IPAddress.TryParse(Server.GetConfig().iw, out address))
				{
					address = IPAddress.Any;
				}
				ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				IPEndPoint iPEndPoint = new IPEndPoint(address, GetPort());
				ListenSocket.Bind(iPEndPoint);
				ListenSocket.Listen(Server.GetConfig().A);
				BeginAccept();
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "PassiveServer::listen() : " + ex.Message);
			}
		}

		public void StopListening()
		{
			if (ListenSocket != null)
			{
				ListenSocket.Close();
				ListenSocket = null;
			}
		}

		private void BeginAccept()
		{
			try
			{
				ListenSocket.BeginAccept(OnClientConnect, null);
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "PassiveServer::beginAccept() : " + ex.Message);
			}
		}

		/// <summary>
		/// Steps run in order: accept, build the ClientServer from the shared LoginInfo and
		/// Context, shut down plugins, then ReplaceServer. A failed step logs and calls BeginAccept
		/// again. Success starts no new accept here. activated is set before the build, so it stays
		/// true even if the build fails.
		/// </summary>
		public void OnClientConnect(IAsyncResult result)
		{
			Socket socket = null;
			ClientServer clientServer = null;
			if (ListenSocket == null)
			{
				return;
			}
			try
			{
				socket = ListenSocket.EndAccept(result);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "PassiveServer::onClientConnect() : Could not accept socket: " + ex.Message);
				BeginAccept();
				return;
			}
			try
			{
				activated = true;
				clientServer = new ClientServer(Server, GetData(), ListenSocket, socket, Context);
			}
			catch (Exception ex2)
			{
				SvServer.LogException(ex2);
				Server.GetLog().LogException(GetId(), "PassiveServer::onClientConnect() : Could not create server: " + ex2.Message);
				BeginAccept();
				return;
			}
			try
			{
				ShutdownPlugins();
			}
			catch (Exception ex3)
			{
				SvServer.LogException(ex3);
				Server.GetLog().LogException(GetId(), "PassiveServer::onClientConnect() : Could not deactivate plugins: " + ex3.Message);
				BeginAccept();
				return;
			}
			try
			{
				Server.ReplaceServer(this, clientServer);
			}
			catch (Exception ex4)
			{
				SvServer.LogException(ex4);
				Server.GetLog().LogException(GetId(), "PassiveServer::onClientConnect() : Could not activate server: " + ex4.Message);
				BeginAccept();
			}
		}

		public override void ProcessSecond()
		{
			try
			{
				RunSecondTasks();
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "PassiveServer.processSecond() : " + ex.Message);
			}
		}

		public override void ProcessMinute()
		{
			try
			{
				RunMinuteTasks();
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "PassiveServer.processMinute() : " + ex.Message);
			}
		}

		/// <summary>
		/// Starts each plugin that PluginEntry.ol lists for this id, using its oh value as the
		/// plugin id.
		/// </summary>
		public override void Start()
		{
			int id = GetId();
			Server.GetLog().Log(id, "   - PassiveServer::run() : Starting up plugins...");
			List<PluginEntry> list = PluginEntry.ol(Server.GetDatabase(), id);
			foreach (PluginEntry item in list)
			{
				StartPlugin(item.oh);
			}
		}

		/// <summary>
		/// SaveData always runs first. Teardown is skipped only for a permanent, activated server.
		/// Otherwise listening, plugins and registration stop in that order, each in its own try,
		/// so one failure does not block the rest.
		/// </summary>
		public override void Shutdown()
		{
			int id = GetId();
			try
			{
				SaveData();
			}
			catch (Exception ex)
			{
				SvServer.LogException(ex);
				Server.GetLog().LogException(GetId(), "Server.shutdown() : Could not update server data: " + ex.Message);
			}
			if (!IsPermanent() || !activated)
			{
				try
				{
					Server.GetLog().Log(id, "PassiveServer.shutdown() : Stopping server...");
					StopListening();
				}
				catch (Exception ex2)
				{
					SvServer.LogException(ex2);
					Server.GetLog().LogException(id, "PassiveServer::shutdown() : Could not stop listening: " + ex2.Message);
				}
				try
				{
					Server.GetLog().Log(id, "PassiveServer.shutdown() : Stopping plugins...");
					ShutdownPlugins();
				}
				catch (Exception ex3)
				{
					SvServer.LogException(ex3);
					Server.GetLog().LogException(id, "PassiveServer::shutdown() : Could not deactivate plugins: " + ex3.Message);
				}
				try
				{
					Server.GetLog().Log(id, "PassiveServer.shutdown() : Unregistering server @ svnetwork...");
					RegistrationQueue.QueueUnregistration(Server, this);
				}
				catch (Exception ex4)
				{
					SvServer.LogException(ex4);
					Server.GetLog().LogException(id, "PassiveServer.shutdown() : Could not unregister: " + ex4.Message);
				}
			}
		}
	}
}
