using System;

namespace Quaravel.API
{
    /// <summary>
    /// Message passed to the user interface; the expected type of data depends on msgtype, as
    /// listed in the table inside the Type enum.
    /// </summary>
    public class GuiMessage
    {
        public string source;
        public string dest;
        public Type msgtype;
        public object data;

        public GuiMessage(string source, string dest, Type type, object data)
        {
            this.source = source;
            this.dest = dest;
            msgtype = type;
            this.data = data;
        }

        /// <summary>
        /// Source and destination are set to empty strings rather than left null.
        /// </summary>
        public GuiMessage(Type type, object data)
        {
            source = "";
            dest = "";
            msgtype = type;
            this.data = data;
        }

        public override string ToString()
        {
            return msgtype.ToString();
        }

        // structure for MessageUserContext
        public struct MoveInfo
        {
            public int source_id;
            public int dest_id;
            public MoveInfo(int src_id, int dst_id)
            {
                source_id = src_id; dest_id = dst_id;
            }
        }

        // structure for general mapping message
        public struct MapInfo
        {
            public int obj_id;
            public int mapto_id;
            public MapInfo(int obj_id, int mapto_id)
            {
                this.obj_id = obj_id; this.mapto_id = mapto_id;
            }
        }

        // structure for MESSAGE_USER_HAS_[NO_]PERMVOICE
        public struct RoleInfo
        {
            public int user_id;
            public int role_id;
            public int channel_id;
            public RoleInfo(int user_id, int role_id, int channel_id)
            {
                this.user_id = user_id; this.role_id = role_id; this.channel_id = channel_id;
            }
        }
        /// <summary>
        /// Payload for MESSAGE_SERVERMESSAGE.
        /// </summary>
        public struct ServerMessage
        {
            public string message;
            public int user_id;
            public ServerMessage(string message, int user_id)
            {
                this.message = message; this.user_id = user_id;
            }
        }
        /// <summary>
        /// Payload for MESSAGE_MAINTENANCE.
        /// </summary>
        public struct MaintenanceMessage
        {
            public string message;
            public string alt_server;
            public MaintenanceMessage(string message, string alt_server)
            {
                this.message = message; this.alt_server = alt_server;
            }
        }
        /// <summary>
        /// Payload for the many list entries and name changes that pair an id with a string.
        /// </summary>
        public struct IDAndString
        {
            public int obj_id;
            public string str;
            public IDAndString(int obj_id, string str)
            {
                this.obj_id = obj_id; this.str = str;
            }
        }
        public struct Banner
        {
            /// <summary>
            /// URL of the banner image. If the URL is an empty string, the banner image is to be removed.
            /// </summary>
            public string banner_url;

            /// <summary>
            /// URL of the website to be opened when the user clicks on the banner image.
            /// </summary>
            public string banner_link_url;

            public Banner(string banner_url, string banner_link_url)
            {
                this.banner_url = banner_url;
                this.banner_link_url = banner_link_url;
            }
        }

        /// <summary>
        /// Payload for the channel, VChannel and voice group list entries; holds the old and new
        /// objects.
        /// </summary>
        public struct ReplaceObjects
        {
            public object obj_old;
            public object obj_new;
        }

        /// <summary>
        /// Values are numbered implicitly from zero in declaration order, so inserting or
        /// reordering a member changes the number of every member after it.
        /// </summary>
        public enum Type
        {
            /* 
                data object structures:

                MESSAGE_ADD_CHANNEL           Types.Channel     The specified channel has been added.
                MESSAGE_REMOVE_CHANNEL        int               The specified channel has been removed.
                MESSAGE_UPDATE_CHANNEL        Types.Channel     The specified channel has been updated.
                MESSAGE_UPDATE_CHANNEL_POS    MoveInfo          A channel's position has been changed.

                MESSAGE_ADD_USER              Types.Client      The specified user has been added to the server.
                MESSAGE_REMOVE_USER           int               The specified user has been removed from the server.
                MESSAGE_MOVE_USER             MoveInfo          A user has been move from one channel to another.

                MESSAGE_ADD_VOICEGROUP        Types.VoiceGroup  A voice group has been added.
                MESSAGE_REMOVE_VOICEGROUP     int               A voice group has been removed.
                MESSAGE_UPDATE_VOICEGROUP     Types.VoiceGroup  A voice group has been updated.

                MESSAGE_USER_JOINED_VOICEGROUP  VoicegroupInfo  A user has joined a voice group.
                MESSAGE_USER_LEFT_VOICEGROUP    VoicegroupInfo  A user has left a voice group.

                MESSAGE_DATA_CODEC_ADDED      Types.Codec       A codec has been added to the codec list.
                MESSAGE_DATA_CODEC_REMOVED    int               A codec has been removed from the codec list.
                MESSAGE_DATA_CODEC_REPLACED   Types.Codec       A codec has been replaced in the codec list.

                MESSAGE_DATA_SERVER           string            The server's name.
                MESSAGE_DATA_CHANNEL          Types.Channel     A channel fetched from the channel list.
                MESSAGE_DATA_CHANNEL_BAN      string            A channel ban entry fetched from the server.
                MESSAGE_DATA_BAN              string            A ban entry fetched from the server.
                MESSAGE_DATA_ROLE             Types.Role        A role fetched from the server.
                MESSAGE_DATA_USER             Types.Client      A user fetched from the server.
                MESSAGE_DATA_VCHANNEL         Types.VirtualChannel   A VChannel fetched from the server.
                MESSAGE_DATA_VOICEGROUP       Types.VoiceGroup  A voice group fetched from the server.

                MESSAGE_DATA_SERVER_LIST_ENTRY                IDAndString               A server entry fetched from the server list.
                MESSAGE_DATA_SERVER_SHORT_LIST_ENTRY          IDAndString               A server entry fetched from the server list.
                MESSAGE_DATA_USER_LIST_ENTRY                  IDAndString               A user entry fetched from the user list.
                MESSAGE_DATA_USER_SHORT_LIST_ENTRY            int                       A user entry fetched from the user list.
                MESSAGE_DATA_ROLE_LIST_ENTRY                  IDAndString               A role entry fetched from the role list.
                MESSAGE_DATA_ROLE_PERMISSION_LIST_ENTRY       IDAndString               A role permission entry fetched from the role permission list.
                MESSAGE_DATA_CHANNEL_BAN_LIST_ENTRY           IDAndString               A channel ban entry fetched from the channel ban list.
                MESSAGE_DATA_BAN_LIST_ENTRY                   IDAndString               A ban entry fetched from the ban list.
                MESSAGE_DATA_USER_ROLE_LIST_ENTRY             IDAndString               A user role entry fetched from the user role list.
                MESSAGE_DATA_USER_SERVER_LIST_ENTRY           IDAndString               A user server entry fetched from the user server list.
                MESSAGE_DATA_CHANNEL_LIST_ENTRY               ReplaceObjects            A channel entry fetched from the channel list.
                MESSAGE_DATA_SERVERBAN_LIST_ENTRY             IDAndString               A server ban entry fetched from the server ban list.
                MESSAGE_DATA_CHANNELBAN_LIST_ENTRY            IDAndString               A channel ban entry fetched from the channel ban list.
                MESSAGE_DATA_PERMISSION_LIST_ENTRY            IDAndString               A permission entry fetched from the permission list.
                MESSAGE_DATA_VCHANNEL_LIST_ENTRY              ReplaceObjects            A VChannel entry fetched from the VChannel list.
                MESSAGE_DATA_VCHANNEL_MEMBER_LIST_ENTRY       IDAndString               A VChannel member entry fetched from the list of VChannel members.
                MESSAGE_DATA_VOICEGROUP_LIST_ENTRY            ReplaceObjects            A voice group entry fetched from the VChannel voice group list.
                MESSAGE_DATA_VOICEGROUPUSER_LIST_ENTRY        VoiceGroupUser            A voice group user entry fetched from the voicegroup user list.
                MESSAGE_DATA_VOICEGROUPKEY_LIST_ENTRY         byte[]                    A voicegroup key entry fetched from the voicegroup key list.
                MESSAGE_DATA_CODEC_LIST_ENTRY                 string                    A codec entry fetched from the codec list.

                MESSAGE_DATA_SERVER_LIST_END                  null                      The end of the specified server list has been reached.
                MESSAGE_DATA_SERVER_SHORT_LIST_END            null                      The end of the specified server list has been reached.
                MESSAGE_DATA_USER_LIST_END                    null                      The end of the specified user list has been reached.
                MESSAGE_DATA_USER_SHORT_LIST_END              null                      The end of the specified user list has been reached.
                MESSAGE_DATA_ROLE_LIST_END                    null                      The end of the specified role list has been reached.
                MESSAGE_DATA_ROLE_PERMISSION_LIST_END         null                      The end of the specified role permission list has been reached.
                MESSAGE_DATA_CHANNEL_BAN_LIST_END             null                      The end of the channel ban list has been reached.
                MESSAGE_DATA_BAN_LIST_END                     null                      The end of the ban list has been reached.
                MESSAGE_DATA_USER_ROLE_LIST_END               null                      The end of the user role list has been reached.
                MESSAGE_DATA_USER_SERVER_LIST_END             null                      The end of the user server list has been reached.
                MESSAGE_DATA_CHANNEL_LIST_END                 null                      The end of the channel list has been reached.
                MESSAGE_DATA_SERVERBAN_LIST_END               null                      The end of the server ban list has been reached.
                MESSAGE_DATA_CHANNELBAN_LIST_END              null                      The end of the channel ban list has been reached.
                MESSAGE_DATA_PERMISSION_LIST_END              null                      The end of the permission list has been reached.
                MESSAGE_DATA_PLUGIN_LIST_ENTRY                null                      A plugin entry fetched from the plugin list.
                MESSAGE_DATA_PLUGIN_LIST_END                  null                      The end of the specified plugin list has been reached.
                MESSAGE_DATA_PLUGIN_SERVER_LIST_ENTRY         null                      A plugin server entry fetched from the plugin server list.
                MESSAGE_DATA_PLUGIN_SERVER_LIST_END           null                      The end of the specified plugin server list has been reached.
                MESSAGE_DATA_VCHANNEL_LIST_END                null                      The end of the VChannel list has been reached.
                MESSAGE_DATA_VCHANNEL_MEMBER_LIST_END         null                      The end of the VChannel member list has been reached.
                MESSAGE_DATA_VOICEGROUP_LIST_END              null                      The end of the voice group list has been reached.
                MESSAGE_DATA_VOICEGROUPUSER_LIST_END          null                      The end of the voice group user list has been reached.
                MESSAGE_DATA_VOICEGROUPKEY_LIST_END           null                      The end of the voice group key list has been reached.
                MESSAGE_DATA_CODEC_LIST_END                   null                      The end of the codec list has been reached.



                MESSAGE_SERVER_VERSION                        int                       Server protocol version (not used)
                MESSAGE_SERVER_TOO_OLD                        null                      Server protocol version too old. Client can't connect.

                MESSAGE_SERVER_ID                             int                       The server's id.

                MESSAGE_BROWSER_URL                           string                    The server wants the client to open a web browser to that URL.

                MESSAGE_DISCONNECTED                          null                      The client has been disconnected from the server.
                MESSAGE_CONNECTED                             null                      The client has been successfully connected to the server.
                MESSAGE_SERVERNAME                            string                    The name of the server.

                MESSAGE_CONNECT_FAILED                        null                      A connection to the server could not be established.

                MESSAGE_USER_STARTED_TALKING                  int                       A remote user has started talking.
                MESSAGE_USER_STOPPED_TALKING                  int                       A remote user has stopped talking.

                MESSAGE_USER_QUIT                             null                      The user has, by his own request, unassigned from the server.
                MESSAGE_USER_LOGGED_IN                        int                       A remote user has logged in.

                MESSAGE_PING_TIMEOUT                          null                      The ping timed out. Either the server does not respond to client
                                                                                        pings or the client's connection is lost.

                MESSAGE_CHANNEL_LIST_COMPLETE                 null                      The channel list has been completely fetched.

                MESSAGE_YOU_MAY_REGISTER                      string                    You may register a new user account. You need to specify a password (string).
                MESSAGE_YOU_ARE_REGISTERED                    string                    You have been successfully registered under the specified username.
                MESSAGE_REGISTER_NAME_IN_USE                  null                      The username you tried to register is already in use. Retry with another user name.

                MESSAGE_PERMISSIONS_UPDATED                   null                      The user's permission flags have changed.
                MESSAGE_MAXQUALITY                            int                       The new maximum allowed quality which you may use when encoding audio data.
                                                                                        Audio data must be decoded with the maximum channels and frequency values
                                                                                        defined in next higher codec profile to prevent malicious buffer overflows.

                MESSAGE_USER_MUTED                            null                      The user muted a remote user.
                MESSAGE_USER_UNMUTED                          null                      The user unmuted a remote user.
                MESSAGE_USER_HAS_VOICE                        int                       A remote user is able to speak in the current channel.
                MESSAGE_USER_HAS_NO_VOICE                     int                       A remote user is not able to speak in the current channel.
                MESSAGE_USER_HAS_PERMVOICE                    Roleinfo                  A remote user is able to speak in certain channels due to his role's permission.
                MESSAGE_USER_HAS_NO_PERMVOICE                 Roleinfo                  A remote user is no logger able to speak in certain channels.

                MESSAGE_SERVERTYPE                            string                    The type of server used.
                MESSAGE_SLOTS                                 int                       Number of user slots the server has.
                MESSAGE_MOTD                                  string                    Server's Message of the day
                MESSAGE_MAINTENANCE                           MaintenanceMessage        If set, the server has to be shut down. Version
                                                                                        with version-upgrade URL or similar will be transmitted.
                MESSAGE_SERVERMESSAGE                         ServerMessage             Special server message
                MESSAGE_PASSWORD_CORRECT                      null                      Password correct.
                MESSAGE_PASSWORD_WRONG                        null                      Password incorrect. Please retry.
                MESSAGE_LOGIN_FINISHED                        null                      Login confirmed. Normal communication will start now.
                MESSAGE_PING_MEASURE                          int                       Measured ping (in milliseconds).
                MESSAGE_BANNER                                Banner                    Server banner image updated
                MESSAGE_TEMPPASSWORD                          object[]                  Temporary password.  Contains 3 objects: name (string)
                                                                                        password (string) and expiry date (DateTime)

                MESSAGE_KICKED_FROM_SERVER                    string                    The user got kicked from the server. Reason of kick
                                                                                        operation is contained in the string.
                MESSAGE_KICKED_FROM_CHANNEL                   string                    The user got kicked from the current channel.
                                                                                        Reason of kick operation is contained in the string.
                MESSAGE_BANNED_FROM_SERVER                    string                    The user got banned from the server.
                                                                                        Reason of kick operation is contained in the string.
                MESSAGE_BANNED_FROM_CHANNEL                   string                    The user got kicked from the current channel.
                                                                                        Reason of kick operation is contained in the string.

                MESSAGE_USER_CREATED                          int                       A user has been created. Contains the new user's id.
                MESSAGE_SERVER_CREATED                        int                       A server has been created. Contains the new server's id.
                MESSAGE_ROLE_CREATED                          int                       A user role has been created. Contains the new role's id.
                MESSAGE_CHANNEL_CREATED                       int                       A channeld has been created. Contains the new channel's id.
                MESSAGE_VCHANNEL_CREATED                      int                       A VChannel has been created. Contains the new channel's id.

                MESSAGE_USER_CHANGED                          int                       A user has been changed. Contains the changed user's id.
                MESSAGE_SERVER_CHANGED                        int                       A server has been changed. Contains the changed server's id.
                MESSAGE_ROLE_CHANGED                          int                       A user role has been changed. Contains the changed role's id.
                MESSAGE_CHANNEL_CHANGED                       int                       A channel has been changed. Contains the changed channel's id.
                MESSAGE_USER_NAME_CHANGED                     IDAndString               A user's name has been changed. Contains the changed user's id and new name.
                MESSAGE_USER_STATUS_CHANGED                   User status (see below)   A user status has been changed. User object contains new values.
                MESSAGE_USER_AWAY_MESSAGE_CHANGED             IDAndString               A user's away message has been changed. Contains the changed user's id and new away message.
                MESSAGE_USER_RECORD_CHANGED                   IDAndString               A user's account (record data of name and password) has been changed.
                MESSAGE_VCHANNEL_CHANGED                      int                       A VChannel has been changed. Contains the changed channel's id.

                MESSAGE_SERVER_STOPPED                        null                      Server has been stopped. No objectes available in this messages.
                MESSAGE_SERVER_STARTED                        null                      Server has been started. No objectes available in this messages.

                MESSAGE_PLUGIN_EXISTS                         Types.Plugin              A plugin has been scanned on the server. Object is of object Types.Plugin.

                MESSAGE_PLUGIN_ACTIVATED                      int                       The client has been informed that a certain plugin has been enabled on
                                                                                        a server. Contains the plugin's id.
                MESSAGE_PLUGIN_DEACTIVATED                    int                       The client has been informed that a certain plugin has been disabled on
                                                                                        a server. Contains the plugin's id.

                MESSAGE_VCHANNEL_STATS                        string[]                  Message for showing VChannel statistics to administrators
                                                                                        or moderators.

                MESSAGE_ERROR                                 string                    An error occurred while processing a command or streaming audio data.
                                                                                            The string contains a description of the error.
                MESSAGE_ERRORCODE                             object[]                  An error occurred while processing a command or streaming audio data.
                                                                                            Contains an array of two objects: First is an integer value describing the error code.
                                                                                            Second is a 64bit integer with a error dependent value.
                MESSAGE_NOTICE                                string                    Informational notice
                MESSAGE_NOTICECODE                            object[]                  Informational notice
                MESSAGE_EXCEPTION                             object[]                  An exception occured while a plugin called a function on the server.
                                                                                            Contains an array of two objects: First is the 64bit integer value
                                                                                            describing the unique id of the API function that has been called.
                                                                                            Second is a string containing the exception message.

                MESSAGE_HOTKEY                                object[]                  A hotkey has been assigned/released.
                                                                                            object[0] : role name
                                                                                            object[1] : flags (1 == down, 0 == up)
            */

            MESSAGE_ADD_CHANNEL,
            MESSAGE_REMOVE_CHANNEL,
            MESSAGE_UPDATE_CHANNEL,
            MESSAGE_UPDATE_CHANNEL_POS,

            MESSAGE_ADD_USER,
            MESSAGE_REMOVE_USER,
            MESSAGE_MOVE_USER,

            MESSAGE_ADD_VOICEGROUP,
            MESSAGE_REMOVE_VOICEGROUP,
            MESSAGE_UPDATE_VOICEGROUP,

            MESSAGE_USER_JOINED_VOICEGROUP,
            MESSAGE_USER_LEFT_VOICEGROUP,

            MESSAGE_DATA_CODEC_ADDED,
            MESSAGE_DATA_CODEC_REMOVED,
            MESSAGE_DATA_CODEC_REPLACED,


            MESSAGE_DATA_SERVER,
            MESSAGE_DATA_CHANNEL,
            MESSAGE_DATA_CHANNEL_BAN,
            MESSAGE_DATA_BAN,
            MESSAGE_DATA_ROLE,
            MESSAGE_DATA_USER,
            MESSAGE_DATA_VCHANNEL,
            MESSAGE_DATA_VOICEGROUP,
            /// <summary>
            /// Declared here but absent from the payload table above.
            /// </summary>
            MESSAGE_DATA_VOICEGROUPKEY,

            MESSAGE_DATA_SERVER_LIST_ENTRY,
            MESSAGE_DATA_SERVER_SHORT_LIST_ENTRY,
            MESSAGE_DATA_USER_LIST_ENTRY,
            MESSAGE_DATA_USER_SHORT_LIST_ENTRY,
            MESSAGE_DATA_ROLE_LIST_ENTRY,
            MESSAGE_DATA_ROLE_PERMISSION_LIST_ENTRY,
            MESSAGE_DATA_CHANNEL_BAN_LIST_ENTRY,
            MESSAGE_DATA_BAN_LIST_ENTRY,
            MESSAGE_DATA_USER_ROLE_LIST_ENTRY,
            MESSAGE_DATA_USER_SERVER_LIST_ENTRY,
            MESSAGE_DATA_CHANNEL_LIST_ENTRY,
            MESSAGE_DATA_SERVERBAN_LIST_ENTRY,
            MESSAGE_DATA_CHANNELBAN_LIST_ENTRY,
            MESSAGE_DATA_PERMISSION_LIST_ENTRY,
            MESSAGE_DATA_VCHANNEL_LIST_ENTRY,
            MESSAGE_DATA_VCHANNEL_MEMBER_LIST_ENTRY,
            MESSAGE_DATA_VOICEGROUP_LIST_ENTRY,
            MESSAGE_DATA_VOICEGROUPUSER_LIST_ENTRY,
            MESSAGE_DATA_VOICEGROUPKEY_LIST_ENTRY,
            MESSAGE_DATA_CODEC_LIST_ENTRY,

            MESSAGE_DATA_SERVER_LIST_END,
            MESSAGE_DATA_SERVER_SHORT_LIST_END,
            MESSAGE_DATA_USER_LIST_END,
            MESSAGE_DATA_USER_SHORT_LIST_END,
            MESSAGE_DATA_ROLE_LIST_END,
            MESSAGE_DATA_ROLE_PERMISSION_LIST_END,
            MESSAGE_DATA_CHANNEL_BAN_LIST_END,
            MESSAGE_DATA_BAN_LIST_END,
            MESSAGE_DATA_USER_ROLE_LIST_END,
            MESSAGE_DATA_USER_SERVER_LIST_END,
            MESSAGE_DATA_CHANNEL_LIST_END,
            MESSAGE_DATA_SERVERBAN_LIST_END,
            MESSAGE_DATA_CHANNELBAN_LIST_END,
            MESSAGE_DATA_PERMISSION_LIST_END,
            /// <summary>
            /// Plugin list entries sit among the list ends, so their numbers follow the end markers
            /// rather than the other entries.
            /// </summary>
            MESSAGE_DATA_PLUGIN_LIST_ENTRY,
            MESSAGE_DATA_PLUGIN_LIST_END,
            MESSAGE_DATA_PLUGIN_SERVER_LIST_ENTRY,
            MESSAGE_DATA_PLUGIN_SERVER_LIST_END,
            MESSAGE_DATA_VCHANNEL_LIST_END,
            MESSAGE_DATA_VCHANNEL_MEMBER_LIST_END,
            MESSAGE_DATA_VOICEGROUP_LIST_END,
            MESSAGE_DATA_VOICEGROUPUSER_LIST_END,
            MESSAGE_DATA_VOICEGROUPKEY_LIST_END,
            MESSAGE_DATA_CODEC_LIST_END,

            MESSAGE_SERVER_VERSION,
            MESSAGE_SERVER_TOO_OLD,

            MESSAGE_SERVER_ID,

            MESSAGE_BROWSER_URL,

            MESSAGE_DISCONNECTED,
            MESSAGE_CONNECTED,
            MESSAGE_SERVERNAME,

            MESSAGE_CONNECT_FAILED,

            MESSAGE_USER_STARTED_TALKING,
            MESSAGE_USER_STOPPED_TALKING,

            MESSAGE_USER_QUIT,
            MESSAGE_USER_LOGGED_IN,

            MESSAGE_PING_TIMEOUT,

            MESSAGE_CHANNEL_LIST_COMPLETE,

            MESSAGE_YOU_MAY_REGISTER,
            MESSAGE_YOU_ARE_REGISTERED,
            MESSAGE_REGISTER_NAME_IN_USE,

            MESSAGE_PERMISSIONS_UPDATED,
            MESSAGE_MAXQUALITY,

            MESSAGE_USER_MUTED,
            MESSAGE_USER_UNMUTED,
            MESSAGE_USER_HAS_VOICE,
            MESSAGE_USER_HAS_NO_VOICE,
            MESSAGE_USER_HAS_PERMVOICE,
            MESSAGE_USER_HAS_NO_PERMVOICE,

            MESSAGE_SERVERTYPE,
            MESSAGE_SLOTS,
            MESSAGE_MOTD,
            MESSAGE_MAINTENANCE,
            MESSAGE_SERVERMESSAGE,
            MESSAGE_PASSWORD_CORRECT,
            MESSAGE_PASSWORD_WRONG,
            MESSAGE_LOGIN_FINISHED,
            MESSAGE_PING_MEASURE,
            MESSAGE_BANNER,
            MESSAGE_TEMPPASSWORD,
            /// <summary>
            /// Not listed in the payload table above.
            /// </summary>
            MESSAGE_REDIRECT,

            MESSAGE_KICKED_FROM_SERVER,
            MESSAGE_KICKED_FROM_CHANNEL,
            MESSAGE_BANNED_FROM_SERVER,
            MESSAGE_BANNED_FROM_CHANNEL,

            MESSAGE_USER_CREATED,
            MESSAGE_SERVER_CREATED,
            MESSAGE_ROLE_CREATED,
            MESSAGE_CHANNEL_CREATED,
            MESSAGE_VCHANNEL_CREATED,

            MESSAGE_USER_CHANGED,
            MESSAGE_SERVER_CHANGED,
            MESSAGE_ROLE_CHANGED,
            MESSAGE_CHANNEL_CHANGED,
            MESSAGE_USER_NAME_CHANGED,
            MESSAGE_USER_STATUS_CHANGED,
            MESSAGE_USER_AWAY_MESSAGE_CHANGED,
            MESSAGE_USER_RECORD_CHANGED,
            MESSAGE_VCHANNEL_CHANGED,

            MESSAGE_SERVER_STOPPED,
            MESSAGE_SERVER_STARTED,

            MESSAGE_PLUGIN_EXISTS,

            MESSAGE_PLUGIN_ACTIVATED,
            MESSAGE_PLUGIN_DEACTIVATED,

            MESSAGE_VCHANNEL_STATS,

            MESSAGE_ERROR,
            MESSAGE_ERRORCODE,

            MESSAGE_NOTICE,
            MESSAGE_NOTICECODE,

            MESSAGE_EXCEPTION,
            /// <summary>
            /// Per the table, data is object[] with a name and a flag where 1 means down and 0
            /// means up.
            /// </summary>
            MESSAGE_HOTKEY
        }
    }
}
