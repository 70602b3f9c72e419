using System;
using System.Collections.Generic;
using System.Text;
using System.Net; // IPAddress, IPEndPoint, Dns
using System.Net.Sockets; // Socket, NetworkStream, AddressFamily, SocketType, ProtocolType
using System.IO; // StreamReader, StreamWriter
using System.Threading; // Thread

namespace Quaravel.Client.Hif
{
	public class Executer
	{
		// Messages from Server
		public const int MSG_BYE						= 102;
		public const int MSG_LOGGEDIN				= 104;
		public const int MSG_CHALLENGE			= 107;
		public const int MSG_LOGIN_FAILED		= 205;

		public const int MSG_WELCOME_HIF			= 114;

		private const string DELIMITER = "\r\n";

		// Network Variables
		private Socket _socket = null;
		private NetworkStream _network = null;
		private StreamReader _input = null;
		private StreamWriter _output = null;

		private Thread _listenerThread = null;

		// Connection Status
		private bool _closing = false;
		private bool _loggedin = false;
		private bool _finished = false;

		// Login credentials
		private string _login = "";
		private string _password = "";

		public Executer(string login, string password, string host, int port)
		{
			_login = login;
			_password = password;
			connect(host,port);
		}

		private void connect(string host, int port)
		{
			_socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream, ProtocolType.Tcp);

			IPAddress addr = null;
			try
			{
				addr = IPAddress.Parse(host);
			}
			catch ( FormatException )
			{
				foreach (IPAddress a in Dns.GetHostEntry(host).AddressList)
					if (a.AddressFamily == AddressFamily.InterNetwork) { addr = a; break; }
			}
			// --------------------------------------------
			IPEndPoint endPoint = new IPEndPoint(addr,port);
			// This call won't return until the socket's connected
			_socket.Connect(endPoint);
			Console.WriteLine("Connected to "+host+":"+port);
			// --------------------------------------------
			_network = new NetworkStream(_socket);
			_input = new StreamReader(_network);
			_output = new StreamWriter(_network);
			// --------------------------------------------
			_listenerThread = new Thread(listener);
			_listenerThread.Start();  

			// Wait up to 3 seconds for the login to complete
			for (int i=0;i<300;i++)
			{
				if (_loggedin || _finished) 
					break;
				Thread.Sleep(10);
			}		
			
		}

		public void disconnect()
		{
			for (int i=0;i<300;i++)
			{
				if (_finished) 
					break;
				Thread.Sleep(10);
			}													
			if (_socket!=null)
			{
				_closing = true;
				_socket.Shutdown(SocketShutdown.Both);
				_socket.Close();
				_socket = null;
			}
		}

		#region networking functions
		public void sendData(string data)
		{
			if (_output==null) return;

			try
			{
				_output.Write(data);
				_output.Flush();
			} catch (Exception e)
			{
				throw new Exception("sendData() : " + e.Message);
			}
		}
    
		// It hashes a string and returns the md5 hash
		public string md5(string data)
		{
			// Create a byte array
			byte[] bArray = System.Text.Encoding.ASCII.GetBytes(data);

			// Create a new instance of the MD5CryptoServiceProvider object.
			System.Security.Cryptography.MD5 MD5Obj = new System.Security.Cryptography.MD5CryptoServiceProvider();

			// Compute and get the hash result as a byte array.
			byte[] bArrayOutput = MD5Obj.ComputeHash(bArray);

			// Converts the byte array to a readable string
			string sOutput = "";
			for (int i = 0; i < bArrayOutput.Length; i ++)
				sOutput = sOutput + bArrayOutput[i].ToString("x").PadLeft(2, '0');

			return sOutput;
		}

		// Function to encode URL-Strings
		public string urlencode(string input)
		{
			string encoded = "";
			int strleng=input.Length;
			for (int i=0;i<strleng;i++)
			{
				char c = input[i];
				// Space speciall ;-)
				if (c == ' ') encoded = encoded + '+'; else
				// Alphanumeric
				if ( (c >= '0' && c <= '9') ||
					(c >= 'a' && c <= 'z') ||
					(c >= 'A' && c <= 'Z') 
					)
					encoded = encoded + c;
					// Everything else as hex code
				else
				{
					string h = System.Convert.ToString((int)c,16);
					if (h.Length==1) h = "0"+h;
					encoded=encoded+'%'+h;
				}
			}
			return encoded;
		}

		public string encode(string str)
		{
			return '"'+urlencode(str)+'"';
		}

		#endregion

		private static int s2i(string s)
		{
			int result = 0;
			if (!int.TryParse(s,out result)) return 0;
			return result;
		}
		private static int s2b(string s)
		{
			int result = 0;
			if (!int.TryParse(s,out result)) return 0;
			return result>0?1:0;
		}


		#region receiving messages
		/// <summary>
		/// Loop until disconnect is requested, read message, parse messages 
		/// </summary>
		private void listener() 
		{
			while (!_closing) 
			{
				try 
				{
					string message = "";					
					try
					{
						message = _input.ReadLine();
					} catch (Exception e)
					{
						Console.WriteLine(e.Message);
						message = null;
					}
					
					if (message!=null) 
					{
						message = message.Trim(); // filter spaces before and after
						if (message.Length>0)
						{
							// MESSAGE PROCESSING
							parse(message);
						}
					} else 
						return; // Thread exit when client is disconnected :-)		
				} catch (Exception e) 
				{			
					Console.WriteLine("Error while parsing incoming message: " + e.Message);
				}
			}
			_closing=false;
		}
    
		/// <summary>
		/// This function parses _every_ incoming message
		/// </summary>
		public void parse(string message) 
		{
			// Get Messgage code first
			if (message.Length<3) return;
			string message_code = message.Substring(0,3);
			string message_parameters = message.Substring(3,message.Length-3).Trim();
			int imessage_code=0;
			try
			{
				imessage_code = Int32.Parse(message_code);
			} catch
			{
				return;
			}

			switch (imessage_code)
			{
				case MSG_WELCOME_HIF:
					break;
				// --------------------------------------------
				case MSG_LOGGEDIN:
					_loggedin=true;
					break;
				// --------------------------------------------
				case MSG_BYE:
				case MSG_LOGIN_FAILED:
					_finished=true;
					break;
				// --------------------------------------------
				case MSG_CHALLENGE:
					command_login(_login,md5(md5(_password)+message_parameters));
					break;
				// --------------------------------------------
				default:
					Console.WriteLine(imessage_code + " " + message_parameters);
					break;
			}
		}
		#endregion 

		#region sending messages

		public string process(List<string> command)
		{
			if (_loggedin==false)
				return "FAILED: No login!";
			string c = command[0].ToLower();
			if (c=="server_start") 
			{
				if (command.Count<2) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				command_server_start(server_id);
			} else
			if (c=="server_stop") 
			{
				if (command.Count<2) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				command_server_stop(server_id);
			} else
			if (c=="server_create") 
			{
				if (command.Count<11) return "FAILED:Parameters missing!";
				string name = command[1];
				string description = command[2];				
				string password = command[3];	
				int max_users = s2i(command[4]);
				int port = s2i(command[5]);
				int no_anonymous = s2b(command[6]);
				int active = s2b(command[7]);
				string homepage = command[8];
				int register = s2b(command[9]);
				int list_on_svn = s2b(command[10]);
				command_server_create(name,description,password,max_users,port,no_anonymous,active,homepage,register,list_on_svn);
			} else
			if (c=="server_modify") 
			{
				if (command.Count<11) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				string name = command[2];
				string description = command[3];
				int max_users = s2i(command[4]);
				int port = s2i(command[5]);
				int no_anonymous = s2b(command[6]);
				int active = s2b(command[7]);
				string homepage = command[8];
				int register = s2b(command[9]);
				int list_on_svn = s2b(command[10]);
				command_server_modify(server_id,name,description,max_users,port,no_anonymous,active,homepage,register,list_on_svn);
			} else 
			if (c=="server_clone") 
			{
				if (command.Count<4) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				string newname = command[2];
				int newport = s2i(command[3]);
				command_server_clone(server_id,newname,newport);
			} else
			if (c=="server_reload") 
			{
				if (command.Count<2) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				command_server_reload(server_id);
			} else
			if (c=="server_delete") 
			{
				if (command.Count<2) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				command_server_delete(server_id);
			} else
			if (c=="server_stats")
			{
				command_server_stats();
			} else
			if (c=="plugin_activate") 
			{
				if (command.Count<3) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				string plugin_id = command[2];
				command_plugin_activate(server_id, plugin_id);
			} else
			if (c=="plugin_deactivate") 
			{
				if (command.Count<3) return "FAILED:Parameters missing!";
				int server_id = s2i(command[1]);
				string plugin_id = command[2];
				command_plugin_deactivate(server_id, plugin_id);
			} else
			if (c=="user_create") 
			{
				if (command.Count<5) return "FAILED:Parameters missing!";
				string user_name = command[1];
				string user_password = command[2];
				int user_is_admin = s2i(command[3]);
				int server_id = s2i(command[4]);
				command_user_create(user_name,user_password,user_is_admin,server_id);
			} else
			if (c=="user_modify") 
			{
				if (command.Count<5) return "FAILED:Parameters missing!";
				int user_id = s2i(command[1]);
				string user_password = command[2];
				int user_is_admin = s2i(command[3]);
				int server_id = s2i(command[4]);
				command_user_modify(user_id,user_password,user_is_admin,server_id);
			} else
			if (c=="user_delete") 
			{
				if (command.Count<2) return "FAILED:Parameters missing!";
				int user_id = s2i(command[1]);
				command_user_delete(user_id);
			} else
			if (c=="user_clone") 
			{
				if (command.Count<5) return "FAILED:Parameters missing!";
				int user_id = s2i(command[1]);
				int server_id = s2i(command[2]);
				string new_name = command[3];
				string new_password = command[4];
				command_user_clone(user_id,server_id,new_name,new_password);
			} else 
			{
				command_logout();
				return "FAILED: '"+c+"' is not a valid command!";
			}
			command_logout();
			return "";
		}

		#region MSG_LOGIN

		/// <summary>
		/// User Authentification
		/// </summary>
		public void command_login(string login, string password) 
		{
			sendData("login "+encode(login)+" "+encode(password)+DELIMITER);
		}

		#endregion

		#region MSG_LOGOUT

		/// <summary>
		/// User Deauthentification
		/// Once this is running, all other commands will fail, until you reconnect.
		/// </summary>
		public void command_logout()
		{
			sendData("logout" + DELIMITER);
		}

		#endregion

		#region MSG_SERVER_START

		/// <summary>
		/// Starts a server | INPUT<server-id>
		/// </summary>
		public void command_server_start(int server_id) 
		{
			sendData("server_start "+server_id+DELIMITER);
		}
	
		#endregion

		#region MSG_SERVER_STOP

		/// <summary>
		/// Stops a server | INPUT<server-id>
		/// </summary>
		public void command_server_stop(int server_id)
		{
			sendData("server_stop "+server_id+DELIMITER);
		}

		#endregion

		#region MSG_SERVER_CREATE

		/// <summary>
		/// Add a new server | INPUT<sname, sdescription, spassword, smaxusers, sport, noanonymous, active, homepage, register, listonsvn>
		/// A non-empty password is sent as md5 hash
		/// </summary>
		public void command_server_create(string name, string description, string password, int max_users, int port, int no_anonymous, int active, string homepage, int register, int list_on_svn) 
		{
			if (password.Length>0) password=md5(password);
			sendData("server_create "+
				encode(name)+" "+encode(description)+" "+encode(password)+" "+max_users
				+" "+port+" "+no_anonymous+" "+active+" "+encode(homepage)+" "+register+" "+list_on_svn+DELIMITER);
		}

		#endregion

		#region MSG_SERVER_MODIFY

		/// <summary>
		/// Modify an existing server | INPUT<server-id, sname, sdescription, smaxusers, sport, noanonymous, active, homepage, register, listonsvn>
		/// </summary>
		public void command_server_modify(int server_id, string name, string description, int max_users, int port, int no_anonymous, int active, string homepage, int register, int list_on_svn) 
		{
			sendData("server_modify "+server_id+" "+
				encode(name)+" "+encode(description)+" "+max_users
				+" "+port+" "+no_anonymous+" "+active+" "+encode(homepage)+" "+register+" "+list_on_svn+DELIMITER);
		}

		#endregion

		#region MSG_SERVER_CLONE

		/// <summary>
		/// Clone server | INPUT<server-id, newname, newport>
		/// </summary>
		public void command_server_clone(int server_id, string newname, int newport) 
		{
			sendData("server_clone "+server_id+" "+ encode(newname)+" "+newport+DELIMITER);												
		}

		#endregion

		#region MSG_SERVER_DELETE

		/// <summary>
		/// Deletes an existing server | INPUT<server-id>
		/// </summary>
		public void command_server_delete(int server_id) 
		{
			sendData("server_delete "+server_id+DELIMITER);
		}

		#endregion

		#region MSG_SERVER_RELOAD

		/// <summary>
		/// Reload server configuration | INPUT<server-id>
		/// </summary>
		public void command_server_reload(int server_id)
		{
			sendData("server_reload "+server_id+DELIMITER);
		}
	
		#endregion

		#region MSG_SERVER_STATS

		/// <summary>
		/// Requests server statistics
		/// </summary>
		public void command_server_stats()
		{
			sendData("server_stats"+DELIMITER);
		}

		#endregion
	
		#region MSG_PLUGIN_ACTIVATE

		/// <summary>
		/// Activate a plugin on a server | INPUT<server-id, plugin-id>
		/// </summary>
		public void command_plugin_activate(int server_id, string plugin_id) 
		{
			sendData("plugin_activate "+server_id+" "+encode(plugin_id)+DELIMITER);
		}

		#endregion

		#region MSG_PLUGIN_DEACTIVATE

		/// <summary>
		/// Deactivate a plugin on a server | INPUT<server-id, plugin-id>
		/// </summary>
		public void command_plugin_deactivate(int server_id, string plugin_id) 
		{
			sendData("plugin_deactivate "+server_id+" "+encode(plugin_id)+DELIMITER);
		}		
	
		#endregion

		#region MSG_USER_CREATE

		/// <summary>
		/// Create a user | INPUT<user-name, user-password, user-admin, server-id>
		/// A non-empty password is sent as md5 hash
		/// </summary>
		public void command_user_create(string name, string password, int is_admin, int server_id) 
		{		
			if (password.Length>0) password=md5(password);
			sendData("user_create "+encode(name)+" "+encode(password)+" "+is_admin+" "+server_id+DELIMITER);
		}

		#endregion

		#region MSG_USER_MODIFY

		/// <summary>
		/// Modify an existing user | INPUT<user-id, spassword, admin, server-id>
		/// A non-empty password is sent as md5 hash
		/// </summary>
		public void command_user_modify(int user_id, string password, int is_admin, int server_id) 
		{			
			if (password.Length>0) password=md5(password);
			sendData("user_modify "+user_id+" "+encode(password)+" "+is_admin+" "+server_id+DELIMITER);
		}

		#endregion

		#region MSG_USER_DELETE

		/// <summary>
		/// Deletes an existing user | INPUT<user-id>
		/// </summary>
		public void command_user_delete(int user_id) 
		{
			sendData("user_delete "+user_id+DELIMITER);
		}

		#endregion

		#region MSG_USER_CLONE

		/// <summary>
		/// Clone a user | INPUT<user-id, server-id, newname, newpassword>
		/// A non-empty password is sent as md5 hash
		/// </summary>
		public void command_user_clone(int user_id, int server_id, string name, string password) 
		{		
			if (password.Length>0) password=md5(password);
			sendData("user_clone "+user_id+" "+server_id+" "+encode(name)+" "+encode(password)+DELIMITER);
		}

		#endregion

		#endregion
		
	}
} 
