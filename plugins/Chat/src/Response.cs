/*
 * Builds the chat plugin's wire lines. Each line is a three-digit code followed by space-separated
 * fields and a CRLF terminator. Free-text fields pass through API.Tools.encode. Chat decodes
 * incoming text before handing it to these factories, so outgoing text is encoded exactly once.
 * The codes fall into three groups: 1xx for chat events, 2xx for errors, and 3xx for user and
 * channel list data. Errors and list-end lines carry fixed readable text instead of fields.
 */
namespace Quaravel.ServerPlugin.Chat
{

    /// <summary>
    /// Holds only constants and static factory methods, so it is never instantiated for use.
    /// </summary>
    public class Response
    {
        //All responses supported by the chat

        /// <summary>
        /// Format: [id (of sender)], "txt"
        /// </summary>
        public const string MSG_GLOBAL = "100";

        /// <summary>
        /// Format: [id (of sender)], "txt"
        /// </summary>
        public const string MSG_CHANNEL = "101";

        /// <summary>
        /// Format: [id (of sender)], "txt"
        /// </summary>
        public const string MSG_PRIVATE = "102";


        /// <summary>
        /// Format: [id]
        /// </summary>
        public const string MSG_USER_OPENED_CHAT = "103";

        /// <summary>
        /// Format: [id]
        /// </summary>
        public const string MSG_USER_CLOSED_CHAT = "104";


        /// <summary>
        /// Format: [id]
        /// </summary>
        public const string MSG_CHANNELUSER = "105";

        
        /// <summary>
        /// Format: [id], [name]
        /// </summary>
        public const string DATA_USERLIST_ENTRY = "300";

        /// <summary>
        /// Format: none
        /// </summary>
        public const string DATA_USERLIST_END = "301";

        /// <summary>
        /// Format: [id], [name]
        /// </summary>
        public const string DATA_USER_NEW = "302";

        /// <summary>
        /// Format: [id]
        /// </summary>
        public const string DATA_USER_REMOVE = "303";

        /// <summary>
        /// Format: [id], [name]
        /// </summary>
        public const string DATA_USER_UPDATE = "304";


        /// <summary>
        /// Format: [id], [name]
        /// </summary>
        public const string DATA_CHANNELLIST_ENTRY = "310";

        /// <summary>
        /// Format: none
        /// </summary>
        public const string DATA_CHANNELLIST_END = "311";

        /// <summary>
        /// Format: [id], [name]
        /// </summary>
        public const string DATA_CHANNEL_NEW = "312";

        /// <summary>
        /// Format: [id]
        /// </summary>
        public const string DATA_CHANNEL_REMOVE = "313";

        /// <summary>
        /// Format: [id], [name]
        /// </summary>
        public const string DATA_CHANNEL_UPDATE = "314";


        //Errors
        public const string ERR_TOO_FEW_PARAMETERS = "200";
        /// <summary>
        /// The error codes share the 2xx range, and each factory below pairs a code with a fixed
        /// message.
        /// </summary>
        public const string ERR_USER_DOES_NOT_EXIST = "201";
        public const string ERR_CHANNEL_DOES_NOT_EXIST = "202";
        public const string ERR_PERMISSION_DENIED = "203";
        public const string ERR_INVALID_COMMAND = "204";

        /// <summary>
        /// Ends the field-based lines; the fixed-text factories write "\r\n" literally instead of
        /// using this constant.
        /// </summary>
        public const string CRLF = "\r\n";

        #region Factory

        public static string messageGlobal(int user_id, string text)
        {
            // The id is appended as a decimal integer. For example, messageGlobal(7, text) gives
            // "100 7 " + encode(text) + "\r\n".
            return MSG_GLOBAL + " " + user_id + " " + API.Tools.encode(text) + CRLF;
        }

        /// <summary>
        /// Same layout as messageGlobal with code 101; the channel id is not part of the line.
        /// </summary>
        public static string messageChannel(int user_id, string text)
        {
            return MSG_CHANNEL + " " + user_id + " " + API.Tools.encode(text) + CRLF;
        }

        /// <summary>
        /// Same layout with code 102; the id is the sender, not the receiver.
        /// </summary>
        public static string messageUser(int user_id, string text)
        {
            return MSG_PRIVATE + " " + user_id + " " + API.Tools.encode(text) + CRLF;
        }


        public static string userOpenedChat(int user_id)
        {
            // The id-only events produce two fields, for example userOpenedChat(12) gives "103
            // 12\r\n".
            return MSG_USER_OPENED_CHAT + " " + user_id + CRLF;
        }

        public static string userClosedChat(int user_id)
        {
            return MSG_USER_CLOSED_CHAT + " " + user_id + CRLF;
        }

        public static string channelUser(int user_id)
        {
            // Chat sends one of these per active user to a client that has just opened the chat.
            return MSG_CHANNELUSER + " " + user_id + CRLF;
        }


        public static string userListEntry(int user_id, string name)
        {
            // Names are encoded like message text, so a name containing spaces stays one field.
            return DATA_USERLIST_ENTRY + " " + user_id + " " + API.Tools.encode(name) + CRLF;
        }

        public static string userListEnd()
        {
            // The trailing text is constant, so only the code 301 identifies this line.
            return DATA_USERLIST_END + " End of userlist!\r\n";
        }

        public static string userNew(int user_id, string name)
        {
            return DATA_USER_NEW + " " + user_id + " " + API.Tools.encode(name) + CRLF;
        }

        public static string userRemove(int user_id)
        {
            // Removal lines carry only the id, with no name.
            return DATA_USER_REMOVE + " " + user_id + CRLF;
        }

        public static string userUpdate(int user_id, string name)
        {
            return DATA_USER_UPDATE + " " + user_id + " " + API.Tools.encode(name) + CRLF;
        }


        public static string channelListEntry(int channel_id, string name)
        {
            // The channel factories mirror the user ones, using the 31x codes.
            return DATA_CHANNELLIST_ENTRY + " " + channel_id + " " + API.Tools.encode(name) + CRLF;
        }

        public static string channelListEnd()
        {
            // The trailing text is constant, so only the code 311 identifies this line.
            return DATA_CHANNELLIST_END + " End of channellist!\r\n";
        }

        public static string channelNew(int channel_id, string name)
        {
            return DATA_CHANNEL_NEW + " " + channel_id + " " + API.Tools.encode(name) + CRLF;
        }

        public static string channelRemove(int channel_id)
        {
            return DATA_CHANNEL_REMOVE + " " + channel_id + CRLF;
        }

        public static string channelUpdate(int channel_id, string name)
        {
            return DATA_CHANNEL_UPDATE + " " + channel_id + " " + API.Tools.encode(name) + CRLF;
        }

        //Errors
        public static string tooFewParameters()
        {
            // Error lines are the code and a fixed message, for example "200 too few
            // parameters!\r\n".
            return ERR_TOO_FEW_PARAMETERS + " too few parameters!\r\n";
        }

        public static string userDoesNotExist()
        {
            return ERR_USER_DOES_NOT_EXIST + " user does not exist!\r\n";
        }

        public static string channelDoesNotExist()
        {
            return ERR_CHANNEL_DOES_NOT_EXIST + " channel does not exist!\r\n";
        }

        public static string permissionDenied()
        {
            // Chat sends this when SQ.requireExecute refuses the CHAT permission.
            return ERR_PERMISSION_DENIED + " permission denied!\r\n";
        }

        public static string invalidCommand()
        {
            return ERR_INVALID_COMMAND + " invalid command!\r\n";
        }
        #endregion
    }
}
