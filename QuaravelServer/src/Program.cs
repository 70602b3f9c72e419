using System;
using Mono.Unix;
using Mono.Unix.Native;
using Quaravel.Server.Library;

namespace Quaravel.Server
{
	/// <summary>
	/// Starts the server from its own folder (config.xml beside the executable) and stops it
	/// cleanly on Ctrl+C (SIGINT) or SIGTERM.
	/// </summary>
	public static class Program
	{
		public static int Main()
		{
			SvServer server;

			try {
				server = new SvServer();
			}
			catch( Exception e ) {
				Console.Error.WriteLine( e.Message );
				return 1;
			}

			server.start();

			UnixSignal.WaitAny( new UnixSignal[] { new UnixSignal( Signum.SIGINT ), new UnixSignal( Signum.SIGTERM ) } );

			server.GetLog().LogStop();
			server.stopAndWait();

			// Threads the server leaves behind (the registration queue) must not keep the process up.
			Environment.Exit( 0 );
			return 0;
		}
	}
}
