using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

using Quaravel.Server.Library;
using Quaravel.Tools;

namespace ServerCore
{
	/// <summary>
	/// Provides a socket lock to prevent multiple instances of the server from being started.
	/// Also reads the signed license token, which sets how many instances and slots are allowed.
	/// </summary>
	public sealed class Limiter
	{
		private const int LockPort = 57703;		// port number to reserve for socket lock.
		private Socket lockSocket = null;			// socket used for socket lock.
		private SvServer server;
		private Quaravel.Tools.Token token = null;
		/// <summary>
		/// Defaults for a run without a valid license. A valid token replaces both, and there -1
		/// means unlimited.
		/// </summary>
		private int instances = 3;
		private int slots = 500;
		/// <summary>
		/// Create an instance of a responder to be used for socket locking.
		/// </summary>
		public Limiter( SvServer svServer )
		{
			server = svServer;

			try
			{
				// Both files are read from the directory ServerConfig.jc() returns. If either is
				// missing or unreadable, the catch below drops to community mode.
				string tokenXml = File.ReadAllText( ServerConfig.jc() + "/license.xml" );
				byte[] tokenSignatureBytes = XmlIO<byte[]>.load( ServerConfig.jc() + "/license.sig");
				
				// The hash is taken over the exact text of license.xml. Any change to the file,
				// even whitespace, stops it matching the signed hash and the check fails.
				byte[] tokenHash = Crypt.sha1Binary( tokenXml );

				// Only the public key is embedded, so this call can verify a signature but never
				// create one. The signature has to come from license.sig.
				if( Crypt.signatureVerify( @"<DSAKeyValue><P>yF/eHewluY7Ep5sreagGiH5bWJtiKmUgCVCvVTTKyq1PUGubZ35zoLKd" +
					@"OX9tZe554wZ3f0DAv7BUfxZJbMW12CCtjlX7q3q3rZuT5qDWugsAyi5ACBBlWBUaA895jNa6yAn+KQkf" +
					@"eZE5EhRw32u9oSj+TVA+krT1erk5pZoDWAs=</P><Q>2++1l/9TWgSeaVyfGu+bXDPHu8c=</Q><G>wQ7N" +
					@"C1wlCVF8RNG+1SnbStUoAgIMwQc1eHusXZumqxOTFmTvmRBEDGpvPWYkG6g//LilMU8d0ConXBujyB3h" +
					@"XheAy6vVo9yxbOSZzPXutQjodrKWDyezjN2j8Sg/fv+WQ81ldBcafA6Azx7+4ZdPNFs3BedEYUGBQi8P" +
					@"ZTJO5KU=</G><Y>cbAoeaHr0ew3vuI9UW3EthdkZPXP3nWiynYqj/z7BvERAeyFapRCnl29n9YPbNh7QPd" +
					@"n/ueTuNqidEm8FnCuRfyTaGh48/aNHOT4Bo2Rp2v2PBJ9w0gCVOQ6RZljsdkcAsJcWHZV1HJvcVhNl35P" +
					@"qqCbqRms7Ifu3xiz2GAG1+k=</Y><J>6TsB2pYHXlBW/CPXKtV3RBb87jFwqZ6s79e+UDUMd0NbMwPIb" +
					@"BPhuyNplxphuru3HIca64cSmeQAbURKJMu8FSC6+PIy4L4xsWl+aARHSZpZxwTtcBK+MpfF2YmQWKSQR" +
					@"v0/arfLgx7D0cOm</J><Seed>u9wOXi2pXXJ6RP7dMIJa2hyxPiU=</Seed><PgenCounter>ASE=</Pg" +
					@"enCounter></DSAKeyValue>", tokenSignatureBytes, tokenHash ) )
				{
                    // The token is parsed only after the signature passes, so the fields logged
                    // below come from signed content.
                    this.token = Token.FromXmlString(tokenXml);

					server.GetLog().Log( 0, "VALID TOKEN FOUND FOR: " + token.CustomerName );
					server.GetLog().Log( 0, "VALID FOR " + (token.Instances == -1 ? "UNLIMITED" : token.Instances.ToString()) + " INSTANCES" );
					server.GetLog().Log( 0, "VALID FOR " + (token.Slots == -1 ? "UNLIMITED" : token.Slots.ToString()) + " SLOTS" );

					// Token values may be -1 for unlimited. Callers of GetInstances and GetSlots
					// have to handle that.
					instances = token.Instances;
					slots = token.Slots;
					// Returning here skips the community-version message below.
					return;
				}
				else
					server.GetLog().Log( 0, "INVALID TOKEN FOUND!" );
			}
			catch {}

			// Reached on an invalid signature and on any exception above. The default instance and
			// slot limits stay in force.
			server.GetLog().Log( 0, "COMMUNITY SERVER VERSION!" );
		}

        public string GetTokenData()
        {
            // A non-null token means the signature check passed in the constructor.
            if (this.token != null)
                return this.token.TokenData;

            return "";
        }

        /// <summary>
        /// 1 means a verified license is loaded; 0 means community mode.
        /// </summary>
        public int vg()
        {
            if (this.token != null)
                return 1;

            return 0;
        }

		public int GetInstances()
		{
			return this.instances;
		}

		public int A()
		{
			return this.slots;
		}

		/// <summary>
		/// Open a socket and lock until we get a response, preventing multiple instances of the server from being run.
		/// </summary>
		public bool ActivateSocketLock()
		{
			// Licensed runs never bind the lock port, so several copies may run at once. Their
			// instance limit comes from the token instead.
			if( token != null )
				return true;

			try
			{
				//create a socket with a lock on a predefined port number (SocketType.Stream, ProtocolType.Tcp)
				lockSocket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				
				//bind to any address and specified port number
				IPEndPoint LocalEndPoint = new IPEndPoint( IPAddress.Any, 57703 );

				//"try" to bind the listener to the port we created above
				//this will tell us if another instance of the server is already
				//running; because only one application can bind successfully to a 
				//port and this port is only for use by us.
				lockSocket.Bind( LocalEndPoint );

				//start listening on the port
				lockSocket.Listen( 0 );

				//accept connections on the port until it is closed
				lockSocket.BeginAccept( new AsyncCallback( OnClientConnect ), null );

				// The socket stays open and bound for the whole run. The lock lasts until
				// DeactivateSocketLock closes it.
				return true;
			}
			catch( Exception e )
			{
				SvServer.LogException( e );

				server.GetLog().LogException( 0, "Limiter::activateSocketLock() : Lock socket not possible!! : " + e.Message );
				server.GetLog().Log( 0, "Either another instance of Quaravel is running or port " + LockPort + " is blocked by another application!" );
				
				// False tells the caller not to start, since the port is taken.
				return false;
			}
		}

		/// <summary>
		/// Release socket lock to allow other instances of the server to be started.
		/// </summary>
		public void DeactivateSocketLock()
		{
			// Mirrors ActivateSocketLock: licensed runs never opened a lock socket.
			if( token != null )
				return;

			try
			{
				// Null when ActivateSocketLock was never called or failed before creating the
				// socket.
				if( lockSocket != null )
					lockSocket.Close();
			}
			catch( Exception e )
			{
				SvServer.LogException( e );
				server.GetLog().LogException( 0, "Limiter::deactivateSocketLock() : Could not close lock socket!! : " + e.Message );
			}
		}
		
		/// <summary>
		/// Callback for accepting an incoming socket connection (should never happen).
		/// </summary>
		public void OnClientConnect( IAsyncResult result )
		{
			try
			{
				// Completes the accept and drops the connection. The socket only exists to hold
				// the port.
				lockSocket.EndAccept( result );
				server.GetLog().LogException( 0, "Limiter::onClientConnect() : A connection came in on the lock socket. You should block port " + LockPort + " on your firewall!" );
				// Re-arms the accept so later stray connections are also taken and logged.
				lockSocket.BeginAccept( new AsyncCallback( OnClientConnect ), null );
			}
			catch( ObjectDisposedException )
			{
				// Closing the socket in DeactivateSocketLock completes the pending accept with
				// this exception, so this is the usual way the callback chain ends.
				SvServer.LogException( null );
				server.GetLog().LogException( 0, "Limiter::onClientConnect() : Socket has been closed!" );
			}
			catch( SocketException e )
			{
				SvServer.LogException( e );
				server.GetLog().LogException( 0, "Limiter::onClientConnect() : " + e.Message );
			}
		}
	}
}
