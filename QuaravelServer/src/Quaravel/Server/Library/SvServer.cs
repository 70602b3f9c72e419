using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Quaravel;
using Quaravel.Tools;
using Quaravel.Database;
using Quaravel.API;
using Quaravel.Soap;

namespace Quaravel.Server.Library
{
	///<summary>
	///<para>The main Quaravel.Server class.</para>
	///</summary>
	public sealed class SvServer : ThreadedObject, SoapLogger
	{
		#region Class variables

		Socket hosterListener;
		
		List<ServerCore.ServerBase> servers = new List<ServerCore.ServerBase>();
		List<ServerCore.ClientConnection> hosterClients = new List<ServerCore.ClientConnection>();

		PluginHandler pluginHandler;

		ServerCore.ServerConfig config;
		DbConn database;
		ServerCore.Logger log;
		ServerCore.ProtocolDef protocol;
		ServerCore.CommandTree protocolHandler;
		ServerCore.Limiter limits;
		
		static int exceptionCount = 0;
		
		Encryption encryption;
		string publicKey = "";
		
		SoapService soapService;
		ServerCore.SoapApi soapApi;

		#endregion

		#region Methods

		///<summary>
		///<para>Checks if verbose debugging shall be activated.</para>
		///</summary>
		///<returns>True if verbose debugging shall be active, else false.</returns>
		public bool IsDebugMode() {
        	return config.DebugMode;
		}
		
		///<summary>
		///<para>Sends a command concerning a client to all active servers.</para>
		///</summary>
		///<param name="c">The ID of the target client.</param>
		///<param name="e">The command number to send.</param>
		///<param name="f">The packet to send to the client before it is disconnected, or null.</param>
		public void BroadcastPacket( int c, int e, ServerCore.CommandBuilder f ) {
        	List<ServerCore.ServerBase> g = CopyServers();

			foreach( ServerCore.ServerBase h in g ) {
				if( h.IsPassive() == false ) {
					this.SendPacketToServer( c, e, (ServerCore.ClientServer)h, f );
				}
			}
		}

		///<summary>
		///<para>Sends a command concerning a client to the active server with a given ID.</para>
		///</summary>
		///<param name="c">The ID of the target client.</param>
		///<param name="e">The command number to send.</param>
		///<param name="f">The ID of the target server.</param>
		///<param name="g">The packet to send to the client before it is disconnected, or null.</param>
		public void BroadcastPacketToPort( int c, int e, int f, ServerCore.CommandBuilder g ) {
        	foreach( ServerCore.ServerBase h in servers ) {
				if( h.IsPassive() == false &&  h.GetData().pg == f ) {
					this.SendPacketToServer( c, e, (ServerCore.ClientServer)h, g );
				}
			}
		}

		///<summary>
		///<para>Sends a command concerning a client to a given server and disconnects the client.</para>
		///</summary>
		///<param name="c">The ID of the target client.</param>
		///<param name="e">The command number to send.</param>
		///<param name="f">The server to deliver the command to.</param>
		///<param name="g">The packet to send to the client before it is disconnected, or null.</param>
		public void SendPacketToServer( int c, int e, ServerCore.ClientServer f, ServerCore.CommandBuilder g ) {
        	ServerCore.ClientConnection2 h = f.GetClientById( c );

			if( h != null ) {
				if( g != null ) {
					h.SendNow( g );
				}

				f.Broadcast( ServerCore.CommandBuilder.CreateCommand( c, e ) );
				f.DisconnectClient( h );
			}
		}

		public DbConn aox() {
			return database;
		}

		public ServerCore.Logger bfa() {
			return log;
		}

		public DbConn GetDatabase() {
         	return database;
		}

		public ServerCore.Logger GetLog() {
        	return log;
		}

		public ServerCore.ServerConfig GetConfig() {
			return config;
		}

		public Encryption GetEncryption() {
        	return encryption;
		}

		public string GetPublicKey() {
         	return publicKey;
		}

		public ServerCore.CommandTree GetProtocolHandler() {
        	return protocolHandler;
		}

		public ServerCore.ProtocolDef GetProtocol() {
        	return protocol;
		}

		public ServerCore.Limiter GetLimits() {
        	return limits;
		}

		public int CountUsersOnline() {
        	int c;

			lock( servers ) {
				c = 0;

				foreach( ServerCore.ServerBase e in servers ) {
					c += e.GetData().ph;
				}
			}

			return c;
		}

		private void StartHosterListener() {
        	try {
				IPAddress c;
				
				if( !IPAddress.TryParse( config.HosterInterfaceIp, out c ) ) {
					c = IPAddress.Any;
				}
				
				hosterListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); 			
	            IPEndPoint e = new IPEndPoint(c, config.HosterInterfacePort); 
	     
	            hosterListener.Bind(e); 
	            hosterListener.Listen(4);
	            hosterListener.BeginAccept(new AsyncCallback(OnHosterClientConnect), null); 
			}
			catch( Exception f )
			{
            	LogException( f );
            	throw new Exception( "SvServer::listenHif() : " + f.Message );
			}
		}
		
		///<summary>
		///<para>Stops listening for server hoster requests.</para>
		///</summary>
		public void StopHosterListener() {
        	if( hosterListener != null ) {
            	hosterListener.Close();
			}
		}

		///<summary>
		///<para>Invoked when a new connection has been established.</para>
		///</summary>
        public void OnHosterClientConnect( IAsyncResult c ) {
         	try {  
				Socket e = hosterListener.EndAccept( c ); 
				log.Log( 0, "SvServer::onHifClientConnect() : New socket connection (" + e.RemoteEndPoint.ToString() + ")" );

				ServerCore.ClientConnection f = new ServerCore.ClientConnection( e, this );
				f.ResumeWaiting();

				f.SendPacket( ServerCore.CommandBuilder.CreateWelcome() );
				f.SendPacket( ServerCore.CommandBuilder.CreateChallenge( f.GetNonce() ) );

				lock( hosterClients ) {
        			hosterClients.Add( f );
				}

				hosterListener.BeginAccept(new AsyncCallback( OnHosterClientConnect ), null);  
			} 
			catch( ObjectDisposedException ) 
			{ 
				log.LogException( 0, "SvServer::onHifClientConnect() : Socket has been closed!" );
			} 
			catch( SocketException g ) 
			{ 
				log.LogException( 0, "SvServer::onHifClientConnect() : " + g.Message );

				try {
					hosterListener.BeginAccept(new AsyncCallback( OnHosterClientConnect ), null);
				}
				catch( ObjectDisposedException )
				{
					log.LogException( 0, "SvServer::onHifClientConnect() : Socket has been closed!" );
				}
			}
		}

		///<summary>
		///<para>Disconnects all hoster interface clients.</para>
		///</summary>
		public void DisconnectAllHosterClients() {
        	try {
				while( hosterClients.Count > 0 ) {
					this.DisconnectHosterClient( hosterClients[0] );
				}
			}
			catch( Exception c ) {
				LogException( c );
				log.LogException( 0, "SvServer.disconnectAllHifClients() : " + c.Message );
			}
		}

		///<summary>
		///<para>Disconnects from a given hoster interface client.</para>
		///</summary>
		///<param name="c">The hoster interface handler to disconnect.</param>
		public void DisconnectHosterClient( ServerCore.ClientConnection c ) {
        	c.SendPacket( ServerCore.CommandBuilder.CreateGoodbye() );
			c.Disconnect();

			lock( hosterClients ) {
				hosterClients.Remove( c );
			}
		}

		///<summary>
		///<para>Initialises a server plugin.</para>
		///</summary>
		///<param name="c">The ID of the plugin to initialise.</param>
		///<param name="e">The query to initialise the server plugin with.</param>
		///<param name="f">The unique ID of the virtual server the plugin runs on.</param>
		///<returns>The initialised plugin object, or null if it cannot be initialised.</returns>
		public Plugin CreatePluginInstance( string c, ServerQuery e, int f ) {
        	Plugin g = pluginHandler.getPlugin( c );

			if( g == null ) {
				return null;
			}

			switch( g.getPluginType() ) {
				case Types.PluginType.SERVERSIDE_PLUGIN: {
					if( e.isPassiveQuery() && (g as ServerPlugin).runsInPassiveMode() == false ) {
						return null;
					} 
					else {
						return (g as ServerPlugin).init( f, e, config.GetPluginConfig( c ) );
					}
				}
				case Types.PluginType.AUTHENTICATION_PLUGIN: {
					if( e.isPassiveQuery() ) {
						return null; 
					}
					else {
						return (g as AuthenticationPlugin).init( e, config.GetPluginConfig( c ) );
					}
				}
			}
			
			return null;
		}

		///<summary>
		///<para>Returns a list of all plugins.</para>
		///</summary>
		///<returns>A list of all plugins.</returns>
		public List<Plugin> GetPlugins() {
        	List<Plugin> c = new List<Plugin>();
			
			for( int e = pluginHandler.getPluginCount(), f = 0; f < e; f++ ) {
				Plugin g = pluginHandler.getPlugin( f );
				c.Add( g );
			}
			
			return c;
		}

		///<summary>
		///<para>Checks if a plugin exists.</para>
		///</summary>
		///<param name="c">The ID of the plugin.</param>
		///<returns>True if such plugin exists, otherwise false.</returns>
		public bool HasPlugin( string c ) {
        	for( int e = pluginHandler.getPluginCount(), f = 0; f < e; f++ ) {
				Plugin g = pluginHandler.getPlugin( f );

				if( g.getID() == c ) {
					return true;
				}
			}

			return false;
		}

		///<summary>
		///<para>Rescans the plugin directory for new plugins.</para>
		///</summary>
		public void RescanPlugins() {
        		pluginHandler.rescanPlugins();
		}

		///<summary>
		///<para>Installs the permissions of a server plugin into the database.</para>
		///</summary>
		///<param name="c">The plugin whose permissions to install.</param>
		public void InstallPluginPermissions(Plugin c) {
        	if( c.getPluginType() != Types.PluginType.SERVERSIDE_PLUGIN ) {
				return;
			}

			ServerPlugin e = c as ServerPlugin;

        	List<Types.Permission> f = e.getPermissionList();

        	if( f == null ) {
				return;
			}

			foreach( Types.Permission g in f ) {
				ServerCore.PermissionDefinition h = new ServerCore.PermissionDefinition(database);
				h.DataType = (ServerCore.PermissionDefinition.PermissionValueType)g.datatype;
				h.nr = (ServerCore.PermissionDefinition.PermissionScope)g.type;
            	h.Description = g.description;
            	h.np = g.name;
            	h.MinValue = g.minvalue;
            	h.MaxValue = g.maxvalue;
            	h.nt = c.getID();
            	
            	try {
					if( h.nz() == false ) {
						h.ny();
					}
            	}
            	catch( Exception i ) {
					LogException( i );
					log.LogException( 0, "Quaravel.installPluginPermissions() : Error while installing '" + h.np + "' : " + i.Message );
            	}
			}
		}

		///<summary>
		///<para>Installs the database tables of a server plugin.</para>
		///</summary>
		///<param name="c">The plugin whose tables to install.</param>
		public void InstallPluginTables(Plugin c) {
        	if( c.getPluginType() != Types.PluginType.SERVERSIDE_PLUGIN ) {
				return;
			}

			ServerPlugin e = c as ServerPlugin;

        	List<Types.DbTable> f = e.getDatabaseTables();

        	if( f == null ) return;

        	string h;
        	
			foreach( Types.DbTable g in f ) {
				h = "plugin_" + c.getID() + "_";

				try {
					database.installTable( g, h );
				}
				catch(Exception i) {
					LogException( i );
					log.LogException( 0, "Quaravel.installPluginTables() : Error while installing '" + h + g.name + "' : " + i.Message );
				}
			}
		}

		///<summary>
		///<para>Removes the database tables of a server plugin.</para>
		///</summary>
		///<param name="c">The plugin whose tables to remove.</param>
		public void RemovePluginTables( Plugin c ) {
        	if( c.getPluginType() != Types.PluginType.SERVERSIDE_PLUGIN ) {
				return;
			}

			ServerPlugin e = c as ServerPlugin;

        	List<Types.DbTable> f = e.getDatabaseTables();
        	
        	if( f == null ) {
				return;
			}

        	string h;
        	
			foreach( Types.DbTable g in f ) {
				h = "plugin_" + c.getID() + "_" + g.name;

				try {
					database.removeTable( h );
				}
				catch( Exception i ) {
					LogException( i );
					log.LogException( 0, "Quaravel.removePluginTables() : Error while installing '" + h + "' : " + i.Message );
				}
			}
		}

		///<summary>
		///<para>Entry point for Quaravel::thread.start()</para>
		///</summary>
		public override void run() {
        	int c = config.AnonymousCheckInterval;
			int e = config.AnonymousTtl;
			int f = 0;

			List<ServerCore.ClientServer> g = new List<ServerCore.ClientServer>();

			long h = DateTime.Now.Ticks - 10000000L * c;

			while( joinRequest() == false ) {
				try {
					try {
		        		if( DateTime.Now.Ticks - h > 10000000L * c ) {
							h = DateTime.Now.Ticks;
							
		        			ServerCore.D.RemoveExpiredAnonymous( database, e );
							log.ApplyRetention();
						}
					} 
					catch( Exception i ) {
						LogException( i );
						log.LogException( 0, "Quaravel::run() : " + i.Message );
						LogExceptionSilently( i, "SvServer" );
					}

					int j = SvServer.TakeExceptionCount();
					if( j > 0 ) log.LogDebug( 0, "Quaravel::run() : EXCEPTION COUNT: " + j );

					//loop all running servers
					lock( servers ) {
						try {
							for( int k = servers.Count, l = 0; l < k; l++ ) {
								ServerCore.ServerBase m = servers[l];

								try {
									m.ProcessSecond();
								} 
								catch( Exception n ) {
									LogException( n );
									log.LogException( 0, "Passive server (S): " + n.Message );
								}

								if( f == 0 ) {
									try {
										m.ProcessMinute();
									} 
									catch( Exception o ) {
										LogException( o );
										log.LogException( 0, "Passive server (M): " + o.Message );
									}
								}

								if( !m.IsPassive() ) {
									g.Add( (ServerCore.ClientServer)m );
								}
							}
						} 
						catch( Exception p ) {
							LogException( p );
							log.LogException( 0, "Passive server: " + p.Message );
						}
					}

					//put servers into passive mode
					try {
						foreach( ServerCore.ClientServer q in g ) {
							q.CheckEmptyShutdown();
						}

						g.Clear();
					}
					catch( Exception r ) {
						LogException( r );
						log.LogException( 0, "Error while going to passive mode: " + r.Message );
					}

					f++;
					if( f == 60 ) {
						f = 0;
					}

					System.Threading.Thread.Sleep( 1000 );
				}
				catch( Exception s ) {
					LogException( s );
					log.LogException( 0, "Sv Mainloop: " + s.Message );
				}
			}

			//stop all servers
			log.Log( 0, "Stopping all servers..." );
			lock( servers ) {
				while( servers.Count > 0 ) {
					try {
						ServerCore.ServerBase w = servers[0];
						this.StopServer( w, true );
					} 
					catch( Exception t ) {
						LogException( t );
						log.LogException( 0, "Error while stopping server: " + t.Message );
					}
				}
			}

			//stop hoster interface
			try {
				if( config.HosterInterfaceActive == true ) {
					log.Log( 0, "Stopping hoster interface..." );
					StopHosterListener();
					DisconnectAllHosterClients();
				}
			} 
			catch( Exception u ) {
				LogException( u );
				log.LogException( 0, "Error while stopping hoster interface: " + u.Message );
			}

			//stop webservice interface
			try {
				if( config.WebServiceActive == true ) {
					log.Log( 0, "Stopping SOAP interface..." );
					soapService.stop();
				}
			}
			catch( Exception v ) {
				LogException( v );
				log.LogException( 0, "Error while stopping SOAP interface: " + v.Message );
			}

			//remove database connection
			try {
				log.Log( 0, "Closing database connection..." );
				database.Dispose();
			} 
			catch( Exception w ) {
				LogException( w );
				log.LogException( 0, "Error while closing DB: " + w.Message );
			}

			//remove plugins
			try {
				log.Log( 0, "Removing plugins..." );
				pluginHandler.Dispose();
			} 
			catch( Exception x ) {
				LogException( x );
				log.LogException( 0, "Error while removing plugins: " + x.Message );
			}

			limits.DeactivateSocketLock();
		}

		#endregion
		
		#region Constructors & destructors

		///<summary>
		/// <para>Constructor that reads the configuration and starts all servers.</para>
		///</summary>
		public SvServer()
		: base( "SvServer" )
		{
			this.Initialize();
		}

		#endregion

		#region Server list

		///<summary>
		///<para>Returns the number of running servers.</para>
		///</summary>
		///<returns>The number of running servers.</returns>
		public int CountServers() {
			int c;

			lock( servers ) {
        		c = servers.Count;
			}

			return c;
		}

		///<summary>
		///<para>Returns a list of running servers.</para>
		///</summary>
		///<returns>A list of running servers.</returns>
		public List<ServerCore.ServerBase> CopyServers() {
        	List<ServerCore.ServerBase> c;

    		lock( servers ) {
				c = new List<ServerCore.ServerBase>( servers );
			}

			return c;
		}

		///<summary>
		///<para>Returns a server by its server ID.</para>
		///</summary>
		///<param name="c">The ID of the server to return.</param>
		///<returns>The server with the given ID, or null if no such server exists.</returns>
		public ServerCore.ServerBase FindServerByPort( int c ) {
			lock( servers ) {
				foreach( ServerCore.ServerBase e in servers ) {
					if( e.GetData().pg == c ) {
						return e;
					}
				}
			}

			return null;
		}

		///<summary>
		///<para>Replaces a server object with another server object.</para>
		///</summary>
		///<param name="c">The server object to remove from the list.</param>
		///<param name="e">The server object to replace the on to remove with.</param>
		public void ReplaceServer( ServerCore.PassiveServer c, ServerCore.ClientServer e ) {
        	e.Start();

			lock( servers ) {
        		servers.Remove( c );
				servers.Add( e );
			}

			c.Shutdown();
		}

		///<summary>
		///<para>Replaces a server object with another server object.</para>
		///</summary>
		///<param name="c">The server object to put back into the list.</param>
		///<param name="e">The server object to remove from the list.</param>   		
		public void RestoreServer( ServerCore.PassiveServer c, ServerCore.ClientServer e ) {
			c.Start();

			lock( servers ) {
        		servers.Remove( e );
				servers.Add( c );
			}

			e.Shutdown();
		}

		///<summary>
		///<para>Starts a server.</para>
		///</summary>
		///<param name="c">The ID of the server to start.</param>
		///<returns>True if the server was not running yet, otherwise false.</returns>
		public bool CreateServer( int c ) {
        	if( this.FindServerByPort( c ) != null ) {
				return false;
			}

			this.StartServer( new ServerCore.LoginInfo( database, c ) );
			return true;
		}

		///<summary>
		///<para>Starts a server.</para>
		///</summary>
		///<param name="c">The server to start.</param>
		public void StartServer( ServerCore.LoginInfo c ) {
        	//check limits
			int e = limits.GetInstances();
			if( e >= 0 && this.CountServers() >= e ) {
				log.Log( 0, "  - Cannot start server '" + c.pi + "'! Instancelimit reached." );
				return;
			}

			int f = limits.A();
			if( f >= 0 && CountUsersOnline() + c.ph > f ) {
				log.Log( 0, "  - Cannot start server '" + c.pi + "'! Slotlimit reached." );
				return;
			}

			//check if server is to be set to active
			if( c.pn == false ) {
				try {
					c.pn = true;
					c.j();
				}
				catch( Exception g ) {
					LogException( g );
					log.Log( 0, "  - Cannot set server '" + c.pi + "' on port " + c.pm + " to active! : " + g.Message );
				}
			}

			//start server thread
			log.Log( 0, "  - Starting '" + c.pi + "' on port " + c.pm + " with " + c.ph + " max users..." );
			ServerCore.PassiveServer h = new ServerCore.PassiveServer( this, c );
			h.Start();

			lock( servers ) {
				servers.Add( h );
			}
		}

		///<summary>
		///<para>Stops a server and starts it again.</para>
		///</summary>
		///<param name="c">The ID of the server to restart.</param>
		///<param name="e">Stop forcefully if the value is true.</param>
		///<returns>True if the server could be restarted, otherwise false.</returns>
		public bool StopServerByPort( int c, bool e ) {
        	if( !this.TryStopServer( c, e ) ) {
				return false;
			}
			else {
				return this.CreateServer( c );
			}
		}

		///<summary>
		///<para>Stops a server.</para>
		///</summary>
		///<param name="c">The ID of the server to stop.</param>
		///<param name="e">Stop forcefully if the value is true.</param>
		///<returns>True if the server could be stopped, otherwise false.</returns>
		public bool TryStopServer( int c, bool e ) {
        	ServerCore.ServerBase f = FindServerByPort( c );

			if( f != null ) {
				StopServer( f, e );
				return true;
			}
			else {
				return false;
			}
		}

		///<summary>
		///<para>Stops a server.</para>
		///</summary>
		///<param name="c">The server to stop.</param>
		///<param name="e">Stop forcefully if the value is true.</param>
		public void StopServer( ServerCore.ServerBase c, bool e ) {
        	log.Log( 0, "Stopping '" + c.GetData().pi + "'..." );
			c.Shutdown();

			lock( servers ) {
				servers.Remove( c );
			}
		}

		///<summary>
		///<para>Resets the second offset of a running server.</para>
		///</summary>
		///<param name="c">The ID of the server.</param>
		///<returns>True if the server was found, otherwise false.</returns>
		public bool KickServer( int c ) {
        	ServerCore.ServerBase e = FindServerByPort( c );
			
			if( e == null ) {
				return false;
			}
			
			e.SetSecondOffset( 0 );
			return true;
		}

		#endregion

		#region Servlet

		///<summary>
		///<para>Reads options from config file and starts all servers.</para>
		///</summary>
		private void Initialize() {
			//options
			try {
				config = new ServerCore.ServerConfig( ServerCore.ServerConfig.jc() + "/config.xml" );
			}
			catch( Exception c ) {
				LogException( c );
				Console.Out.WriteLine( c.Message );
				Console.Out.WriteLine("Could not read configuration. Exiting..." );
				throw new Exception();
			}

			log = new ServerCore.Logger( config.DebugMode, config.LogPath, config.WriteHtml, config.WriteText, config.WriteConsole, config.DeleteAfter );

			log.Log( 0, "QUARAVEL Server starting..." );
			log.Log( 0, "Version 0.9.5 - Build " + 2918 );
			log.Log( 0, "Running on Architecture '" + Environment.OSVersion.ToString() + "'" );

			switch( config.ih ) {
				case 0: {
					log.Log( 0, "Encryption mode: Allow choice." );
				} break;
				case 1: {
					log.Log( 0, "Encryption mode: Always encrypt." );
				} break;
				case 2: {
					log.Log( 0, "Encryption mode: Never encrypt." );
				} break;
			}

			if( config.DebugMode ) {
				log.Log( 0, "DEBUGMODE ON!" );
			}

			limits = new ServerCore.Limiter( this );

			if( !limits.ActivateSocketLock() ) {
				throw new Exception();
			}

			log.Log( 0, "Init RSA encryption..." );
			encryption = Encryption.create("rsa");
			publicKey = encryption.getKey();
			
			//protocol
			log.Log( 0, "Reading protocol definition..." );

			try {
				//try from DLL
				string c = "";
				
				try {
					c = LibraryProperties.LibraryResources.protocol;
					
				} catch( Exception e ) {
					Console.Out.WriteLine( e.ToString() );
					LogException( e );
					
					//try from path
					string f = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
					c = System.IO.File.ReadAllText( f + "/protocol.xml" );
				}
				
				protocol = new ServerCore.ProtocolDef( c );
				protocolHandler = new ServerCore.CommandTree( protocol, this );
			}
			catch( Exception g ) { 
				LogException( g );
				log.Log( 0, g.Message );
				log.Log( 0, "Could not read protocol definition. Exiting..." );
				throw new Exception();
			}

			//open database connection

			log.Log( 0, "Opening database connection (" + config.DbType + "://" + config.DbUser + "@" + config.DbServer + "/" + config.DbName + ")..." );
			try {
				database = DbConn.create( config.DbType );
				database.open( config.DbServer, config.DbName, config.DbUser, config.DbPassword );
			}
			catch( Exception h ) { 
				LogException( h );
				log.Log( 0, h.Message );
				log.Log( 0, "Could not open database connection. Exiting..." );
				throw new Exception();
			}
			
			//Check database integrity
			log.Log( 0, "Doing database maintenance..." );

			try {
				ServerCore.Channel2.CheckIntegrity( database );
				ServerCore.LoginInfo.CheckIntegrity( database );
			}
			catch( Exception i ) { 
				LogException( i );
				log.Log( 0, i.Message );
				log.Log( 0, "Error during database maintenance. Exiting..." );
				throw new Exception();
			}

			log.Log( 0, "Installing permissions in database..." );
			
			try {
				ServerCore.PermissionRegistry.Install( database, log );
			}
			catch( Exception j ) { 
				LogException( j );
				log.Log( 0, j.Message );
				log.Log( 0, "Could not install permissions. Exiting..." );
				throw new Exception();
			}

			//read server plugins
			log.Log( 0, "Reading plugins..." );
			
			try {
				pluginHandler = new PluginHandler( "/plugins/", "serverplugin_" );

				for( int k = pluginHandler.getPluginCount(), l = 0; l < k; l++ ) {
					Plugin m = pluginHandler.getPlugin(l);
					
					log.Log( 0, "   - " + m.getName() );
					InstallPluginPermissions(m);
					this.InstallPluginTables(m);
				}
			}
			catch( Exception q ) { 
				LogException( q );
				log.Log( 0, q.Message );
				log.Log( 0, "Could not read plugins. Exiting..." );
				throw new Exception();
			}

			log.Log( 0, " - " + pluginHandler.getPluginCount() + " plugins found." );
			ServerCore.PermissionRegistry.Install( database, log );

			//read registered servers
			List<ServerCore.LoginInfo> r = null;

			log.Log( 0, "Reading server list..." );
			
			try {
				r = ServerCore.LoginInfo.bdx( database );
			}
			catch( Exception s ) { 
				LogException( s );
				log.Log( 0, s.Message );
				log.Log( 0, "Could not read server list. Exiting..." );
				throw new Exception();
			}

			log.Log( 0, " - " + r.Count + " registered servers found." );

			//start all registered and "up" servers
			log.Log( 0, "Starting up servers..." );
			
			foreach( ServerCore.LoginInfo t in r ) {
				if( t.pn ) {
					this.StartServer( t );
				}
			}

			//start up hoster interface
			try {
				if( config.HosterInterfaceActive == true ) {
					log.Log( 0, "Starting up hoster interface on port " + config.HosterInterfacePort + "..." );
					StartHosterListener();
				}
			}
			catch( Exception u ) { 
				LogException( u );
				log.LogException( 0, "Error while starting hoster interface: " + u.Message );
			}

			//start up webservice
			try {
				if( config.WebServiceActive == true ) {
					log.Log( 0, "Starting up webservice on port " + config.WebServicePort + "..." );

					IPAddress v;
					if( !IPAddress.TryParse( config.WebServiceIp, out v ) ) {
						v = IPAddress.Any;
					}

					soapService = new SoapService( v, config.WebServicePort );
					soapApi = new ServerCore.SoapApi( this );

					soapService.addServiceObject( soapApi, "/" );
					soapService.setLogger( this );

					string w = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

					try {
						soapService.loadPasswords( w + "/soap_passwd.xml" );
					}
					catch {
						log.LogException( 0, "Could not load soap_passwd.xml. Your SOAP interface is not secure!" );
					}
				}
			} 
			catch( Exception x ) {
				LogException( x );
				log.LogException( 0, "Error while starting webservice: " + x.Message );
			}
		}

		#endregion

		#region Helper methods

		public void logSoapEvent( string message ) {
			log.Log( 0, message );
		}
		
		///<summary>
		///<para>Converts a parameter string into a version object.</para>
		///</summary>
		///<param name="c">The version string to convert in the format of ## . ## . ##.</param>
		///<returns>A valid version object on success, or null if the given parameter was invalid.</returns>
		public static ServerCore.SemanticVersion ParseServerAddress( string c ) {
			string[] e = c.Split( '.' );
			
        	if( e.Length != 3 ) {
				return null;
			}

			ServerCore.SemanticVersion f = new ServerCore.SemanticVersion();

        	if( !Int32.TryParse( e[0], out f.Major ) ) {
				return null;
			}

			if( !Int32.TryParse( e[1], out f.Minor ) ) {
				return null;
			}

			if( !Int32.TryParse( e[2], out f.Build ) ) {
				return null;
			}

			return f;
		}

		///<summary>
		///<para>Returns the pointer size of the running process.</para>
		///</summary>
		///<returns>Enum element for 32 bit, 64 bit or an unknown size.</returns>
		public static PointerSize GetPointerSize() {
			if( IntPtr.Size == 4 ) {
				return PointerSize.Bits32;
			}
			else if( IntPtr.Size == 8 ) {
				return PointerSize.Bits64;
			}
			else {
				return PointerSize.UnknownBits;
			}
		}

		///<summary>
		///<para>Returns the architecture the binary is compiled for.</para>
		///</summary>
		///<returns>Any 32/64 bit string representation of architecture, or empty string if not recognized.</returns>
		public static string GetPointerSizeLabel() {
			if( IntPtr.Size == 4 ) {
				return "32bit";
			}
			else if( IntPtr.Size == 8 ) {
				return "64bit";
			}
			else {
				return "";
			}
		}

		///<summary>
		///<para>Returns the uptime of the system.</para>
		///</summary>
		///<returns>The uptime of the system.</returns>
		public double GetTickCount() {
        	return Environment.TickCount;
		}
		
		///<summary>
		///<para>Discards an exception reported from a given location.</para>
		///</summary>
		///<param name="c">The exception.</param>
		///<param name="e">The location from which the exception was reported.</param>
		public static void LogExceptionSilently( Exception c, string e ) {
		}
		
		///<summary>
		///<para>Converts a string to an integer.</para>
		///</summary>
		///<param name="c">The string to convert.</param>
		///<returns>The value of the string converted to a signed integer.</returns>
		public static int ParseIntOrZero( string c ) {
			int e = 0;
			
			if( !Int32.TryParse( c, out e ) ) {
				return 0;
            }

			else {
				return e;
			}
		}
		
		///<summary>
		///<para>Converts a string to a boolean value.</para>
		///</summary>
		///<param name="c">The string to convert.</param>
        ///<returns>The value of the string converted to a boolean value, which is true if the input string is not zero, and otherwise false.</returns>
		///<seealso cref="ParseIntOrZero" />
        public static bool IsNonZeroInt( string c ) {
			return ParseIntOrZero(c) != 0;
		}

		///<summary>
		///<para>Logs exceptions.</para>
		///</summary>
		///<param name="c">The exception to log.</param>
		public static void LogException( Exception c ) {
        	try {
				exceptionCount++;

				string e = "";

				e += DateTime.Now.ToString() + " ---------------------------------------\r\n";
			
				if( System.Threading.Thread.CurrentThread.Name != null ) {
					e += "Thread: " + System.Threading.Thread.CurrentThread.Name + "\r\n";
				}

				if( c != null ) {					
					e += c.ToString() + "\r\n";
				}
				else {
					System.Diagnostics.StackTrace f = new System.Diagnostics.StackTrace( true );
					e += f.ToString();
				}
				
				e += "\r\n";
				
				System.Console.Error.Write( e );
			}
			catch {}
		}

		public static void aox( Exception c ) {
			LogException( c );
		}

		///<summary>
		///<para>Returns the current exception count and resets it.</para>
		///</summary>
		///<returns>The current exception count.</returns>
		public static int TakeExceptionCount() {
        	int c = exceptionCount;
        	exceptionCount = 0;
        	return c;
		}

		#endregion

		#region Types

		///<summary>
		///<para>Pointer size of the running process.</para>
		///</summary>
		public enum PointerSize : int {
			Bits32 = 0,
			Bits64 = 1,
			UnknownBits = 2,
		}

		#endregion
	}
}
