/*
 * Runs a server-side chat plugin. Each incoming client line is split into tokens and checked
 * against the CHAT permission, then turned into a global, channel or private message built by
 * Response and sent through the ServerQuery. The plugin tracks which clients have opened the chat
 * in activeUsers, announces each open and close to everyone, and sends a newcomer the ids already
 * present. Every outgoing send holds thisLock, and activeUsers has its own mutex; where both are
 * held, activeUsersLock is taken first. The parameterless constructor leaves SQ unset, so only
 * instances returned by init can handle data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Quaravel.API;
using static Quaravel.API.Types;

namespace Quaravel.ServerPlugin.Chat
{
    /// <summary>
    /// The chat plugin can be used to provide text messaging for connected clients.
    /// </summary>
    public class Chat : API.ServerPlugin, API.Plugin
    {
        #region Variables

        
        private const string PLUGIN_ID = "sv_chat";
        private const string PLUGIN_NAME = "Quaravel Chat Plugin";
        private const string PLUGIN_DESCRIPTION = "This plugin allows you to text-chat with other people in the channel";

        private const int PLUGIN_VERSIONMAJOR = 1;
        private const int PLUGIN_VERSIONMINOR = 0;

        /// <summary>
        /// Reported unchanged by acceptsClients and runsInPassiveMode.
        /// </summary>
        private const bool PLUGIN_CLIENTACCEPT = true;
        private const bool PLUGIN_PASSIVE = false;

        /// <summary>
        /// All channel permissions this plugin knows about.
        /// </summary>
        private Permission[] permissions = new Permission[]
        {
            new Permission("CHAT", "User may use chat", PermissionType.TYPE_CHANNEL, PermissionDataType.DATATYPE_BOOL, 0, 1)
        };

        /// <summary>
        /// Used for every send, permission check and log entry; it is null in an instance built by
        /// the parameterless constructor.
        /// </summary>
        private ServerQuery SQ;
        /// <summary>
        /// Serializes all outgoing sends. A Mutex is owned by the thread that took it, so lockSend
        /// and releaseSend must run on the same thread.
        /// </summary>
        private Mutex thisLock = new Mutex();

        /// <summary>
        /// List of all clients that opened the chat.
        /// </summary>
        private List<int> activeUsers = new List<int>();
        /// <summary>
        /// Guards activeUsers. When both locks are needed, as in userRemove and the hi branch, take
        /// this one before thisLock.
        /// </summary>
        private Mutex activeUsersLock = new Mutex();

        #endregion
        #region Setup

        /// <summary>
        /// Empty call for the plugin manager :-)
        /// </summary>
        public Chat()
        {

        }

        public Chat(ServerQuery sq)
        {
            SQ = sq;
        }

        /// <summary>
        /// Returns a fresh instance bound to sq instead of setting up the instance it was called
        /// on.
        /// </summary>
        public API.ServerPlugin init(int server_id, ServerQuery sq, Dictionary<string, string> config)
        {
            return new Chat(sq);
        }

        #endregion
        #region API

        public void shutdown()
        {
        }

        public bool acceptsClients()
        {
            return PLUGIN_CLIENTACCEPT;
        }

        public bool runsInPassiveMode()
        {
            return PLUGIN_PASSIVE;
        }

        /// <summary>
        /// Returns a list of all permissions the plugin supports.
        /// </summary>
        public List<Permission> getPermissionList()
        {
            // Builds a new list on each call, so a caller that changes it leaves the plugin's
            // array untouched.
            return new List<Permission>(permissions);
        }

        /// <summary>
        /// If this plugin requires database tables in the database, it can signal it here.
        /// </summary>
        public List<DbTable> getDatabaseTables()
        {
            // Returns null rather than an empty list, so callers must accept null as meaning no
            // tables.
            return null;
        }

        public string getSvNetworkInfo()
        {
            return "";
        }

        /// <summary>
        /// Any failure, such as null, "abc" or an overflowing "99999999999", returns 0 instead of
        /// throwing, so a malformed id becomes id 0.
        /// </summary>
        private int parseInt(string s)
        {
            try
            {
                return int.Parse(s);
            }
            catch
            {
                return 0;
            }
        }

        public void serverDeleted(int server_id)
        {
        }

        public void userDeleted(int user_id)
        {

        }

        public void channelAdd(Channel c)
        {
        }

        public void channelRemove(Channel c)
        {
        }

        public void channelUpdate(Channel c)
        {
        }

        public void userAdd(Client c)
        {
        }

        /// <summary>
        /// Announces a departure only if the client had opened the chat. The broadcast runs while
        /// activeUsersLock is still held, and it takes thisLock inside it.
        /// </summary>
        public void userRemove(Client c)
        {
            try
            {
                //Inform the other users
                activeUsersLock.WaitOne();
                if (activeUsers.Contains(c.clientId))
                {
                    activeUsers.Remove(c.clientId);
                    serverBroadcast(Response.userClosedChat(c.clientId));
                }
            }
            finally
            {
                activeUsersLock.ReleaseMutex();
            }
        }

        public void userUpdate(Client c)
        {
        }

        /// <summary>
        /// The first token is the command, lowercased, so "GMSG" and "gmsg" match. Message text is
        /// decoded here and encoded again by the Response factories. A command that matches none of
        /// the branches gets no reply. Any exception is logged and swallowed. For example, "cmsg 5
        /// &lt;encoded text&gt;" broadcasts a 101 line to channel 5.
        /// </summary>
        public void incomingData(string data, Client c)
        {
            try
            {
                List<string> tokens = Splitter.process(data);

                // An empty line gets an error instead of an index exception on tokens[0].
                if (tokens.Count < 1)
                {
                    sendDataLocked(Response.tooFewParameters(), c);
                    return;
                }

                string cmd = tokens[0].ToLower();

                // The permission is checked before any command is dispatched, so a client without
                // CHAT gets a 203 reply even for an unknown command.
                if (!SQ.requireExecute(c.clientId, "CHAT"))
                {
                    sendDataLocked(Response.permissionDenied(), c);
                    return;
                }

                #region Global message

                if (cmd.CompareTo("gmsg") == 0)
                {
                    if (tokens.Count < 2)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    string rawmsg = Tools.decode(tokens[1]);

                    serverBroadcast(Response.messageGlobal(c.clientId, rawmsg));
                    return;
                }

                #endregion
                #region Channel message

                if (cmd.CompareTo("cmsg") == 0)
                {
                    if (tokens.Count < 3)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    // A non-numeric channel id becomes 0 through parseInt.
                    int channelRaw = parseInt(tokens[1]);
                    string rawmsg = Tools.decode(tokens[2]);

                    channelBroadcast(Response.messageChannel(c.clientId, rawmsg), channelRaw);
                    return;
                }

                #endregion
                #region Private message
                
                if (cmd.CompareTo("pmsg") == 0)
                {
                    if (tokens.Count < 3)
                    {
                        sendDataLocked(Response.tooFewParameters(), c);
                        return;
                    }

                    int receiver = parseInt(tokens[1]);
                    string rawmsg = Tools.decode(tokens[2]);

                    // The message goes only to the receiver id; the sender gets no copy.
                    sendDataLocked(Response.messageUser(c.clientId, rawmsg), receiver);
                    return;
                }

                #endregion
                #region Client chat opened
                
                if (cmd.CompareTo("hi") == 0)
                {
                    // The open notice goes out before the client is added to activeUsers.
                    serverBroadcast(Response.userOpenedChat(c.clientId));

                    try
                    {
                        activeUsersLock.WaitOne();
                        activeUsers.Add(c.clientId);

                        // thisLock is held for the whole loop, so the list reaches the newcomer as
                        // one uninterrupted run. It includes the newcomer itself. With active ids
                        // [4, 7], client 9 receives "105 4", "105 7" and "105 9".
                        lockSend();
                        foreach (int i in activeUsers)
                        {
                            sendData(Response.channelUser(i), c);
                        }
                        releaseSend();
                    }
                    finally
                    {
                        activeUsersLock.ReleaseMutex();
                    }

                    return;
                }

                #endregion
                #region Client chat closed
                
                if (cmd.CompareTo("bye") == 0)
                {
                    // The close notice is broadcast before the removal and outside
                    // activeUsersLock, unlike in userRemove.
                    serverBroadcast(Response.userClosedChat(c.clientId));

                    //Remove this user from our list
                    try
                    {
                        activeUsersLock.WaitOne();
                        activeUsers.Remove(c.clientId);
                    }
                    finally
                    {
                        activeUsersLock.ReleaseMutex();
                    }

                    return;
                }

                #endregion

            }
            catch (Exception e)
            {
                // Only the exception message is logged, prefixed with the method name.
                SQ.logEx("incomingData() : " + e.Message);
            }
        }


        private void lockSend()
        {
            thisLock.WaitOne();
        }

        private void releaseSend()
        {
            thisLock.ReleaseMutex();
        }

        /// <summary>
        /// The unlocked overloads expect the caller to hold thisLock already, as the hi loop does.
        /// </summary>
        private void sendData(string data, Client c)
        {
            SQ.sendData(data, c.clientId);
        }

        private void sendData(string data, int clientid)
        {
            SQ.sendData(data, clientid);
        }

        /// <summary>
        /// Takes and releases thisLock around a single send.
        /// </summary>
        private void sendDataLocked(string data, Client c)
        {
            lockSend();
            sendData(data, c);
            releaseSend();
        }

        private void sendDataLocked(string data, int clientid)
        {
            lockSend();
            sendData(data, clientid);
            releaseSend();
        }

        /// <summary>
        /// Passes the permission name "CHAT" along to SQ with the data.
        /// </summary>
        private void serverBroadcast(string data)
        {
            lockSend();
            SQ.serverBroadcast(data, "CHAT");
            releaseSend();
        }

        private void channelBroadcast(string data, int channelid)
        {
            lockSend();
            // SQ.channelBroadcast takes the channel id first, unlike this wrapper's parameter
            // order.
            SQ.channelBroadcast(channelid, data, "CHAT");
            releaseSend();
        }


        #endregion
        #region Helpers

        public string getID()
        {
            return PLUGIN_ID;
        }

        public string getName()
        {
            return PLUGIN_NAME;
        }

        public string getDescription()
        {
            return PLUGIN_DESCRIPTION;
        }

        public int getVersionMajor()
        {
            return PLUGIN_VERSIONMAJOR;
        }

        public int getVersionMinor()
        {
            return PLUGIN_VERSIONMINOR;
        }

        /// <summary>
        /// Tells the host this is a server-side plugin.
        /// </summary>
        public PluginType getPluginType()
        {
            return PluginType.SERVERSIDE_PLUGIN;
        }


        #endregion

    }
}
