/*
 * Binds one client connection to its ClientServer: each line given to Parse goes to the command
 * tree that the owning SvServer returned from GetProtocolHandler when the parser was built.
 */
using System.Runtime.CompilerServices;
using ServerCore;

namespace Quaravel.Server.Library
{
	public sealed class Parser
	{
		private ClientServer clientServer;

		private ClientConnection2 connection;

		private SvServer svServer;

		private CommandTree commandTree;

		public Parser(ClientServer server, ClientConnection2 client, SvServer owner)
		{
			clientServer = server;
			connection = client;
			svServer = owner;
			commandTree = owner.GetProtocolHandler();
		}

		public void Parse(string line)
		{
			commandTree.Dispatch(connection, clientServer, line);
		}
	}
}
