/*
 * Reads a login, password, host, port and a command with its arguments from the command line, and
 * prints usage when fewer than five arguments are given. Otherwise it builds an Executer, which
 * connects and waits for login, then passes it the command words, prints the string that process
 * returns and disconnects. Any exception is printed with a "FAILED:" prefix.
 */
using System;
using System.Collections.Generic;
using System.Threading; // Thread
using Quaravel.Client.Hif; // Network class

namespace ServerAdmin
{
	class Program
	{
		public const string Version = "0.9.0";
		
		/// <summary>
		/// Any text that isn't a valid int yields 0, so a bad port such as "abc" becomes 0 instead
		/// of raising an error.
		/// </summary>
		static int s2i(string s)
		{
			int result = 0;
			if (!int.TryParse(s,out result)) return 0;
			return result;
		}
	  
		private static void Main(string[] args)
		{
			// Five is the minimum: four connection values plus a command name; process checks each
			// command's own arguments.
			if (args.Length<5)
			{
				Console.WriteLine("Quaravel Hoster Interface Client v0.9.0");
				Console.WriteLine(" - Usage:        svctl <login> <password> <host> <port> <command>");
				Console.WriteLine(" - Commands:     server_stop <server-id>");
				Console.WriteLine("                 server_start <server-id>");
				Console.WriteLine("                 server_create <name> <description> <password> <max-users> <port> <no-anonymous> <active> <homepage> <register> <list-on-svn>");
				Console.WriteLine("                 server_modify <server-id> <name> <description> <max-users> <port> <no-anonymous> <active> <homepage> <register> <list-on-svn>");
				Console.WriteLine("                 server_clone <server-id> <newname> <newport>");
				Console.WriteLine("                 server_delete <server-id>");
				Console.WriteLine("                 server_reload <server-id>");
				Console.WriteLine("                 server_stats");
				Console.WriteLine("                 plugin_activate <server-id> <plugin-id>");
				Console.WriteLine("                 plugin_deactivate <server-id> <plugin-id>");
				Console.WriteLine("                 user_create <name> <password> <is-admin> <server-id>");
				Console.WriteLine("                 user_modify <user-id> <password> <is-admin> <server-id>");
				Console.WriteLine("                 user_delete <user-id>");
				Console.WriteLine("                 user_clone <user-id> <server-id> <username> <password>");
				Console.WriteLine(" - Response:     server_create / server_clone / user_create will respond with the ID of the new server/user.");
				Console.WriteLine("                 all other commands will respond with message codes or 'FAILED:<reason>'");
				return;
			}
			try
			{			
				// Extract parameters from command line
				List<string> commands = new List<string>();
				string login = args[0];
				string password = args[1];
				string host = args[2];
				int port = s2i(args[3]);
				// Everything from the fifth argument on is the command and its parameters, e.g.
				// "server_stop 3" gives a list of two.
				for (int i=4;i<args.Length;i++)
					commands.Add(args[i]);
				// Opening Connection
				Executer client = new Executer(login,password,host,port);
				// An empty line means the command was sent; "FAILED: No login!" appears if login
				// did not finish within the connection wait.
				Console.WriteLine(client.process(commands));
				// Waits up to three seconds for a bye or login-failure message before closing the
				// socket.
				client.disconnect();
			} catch (Exception e)
			{
				Console.WriteLine("FAILED:"+e.Message);
			}
		}
	}
}
