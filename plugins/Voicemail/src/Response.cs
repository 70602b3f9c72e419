/*
 * Builds the text lines the voicemail plugin sends back to a client, each made of a three-digit
 * code, a space, a payload and CRLF. The public static methods pass straight through to the nested
 * Format class, which does all the string assembly. Codes fall into three groups: 1xx reports a
 * number, 2xx reports a fixed error text, and 3xx carries list rows or voice data. Lists and voice
 * transfers are written as a run of entry lines closed by a matching end line.
 */
using System;
using Quaravel.API;

namespace Quaravel.ServerPlugin.Voicemail
{
    public class Response
    {
        /// <summary>
        /// These codes are only for reference. Format writes the same digits as literals, so
        /// changing a code means editing both the constant and the matching literal.
        /// </summary>
        public const string MSG_NEWMAIL = "100";
        public const string MSG_MAX_DATALEN = "101";
        public const string MSG_MAIL_CREATED = "102";
        public const string MSG_MAIL_SENT = "103";
        public const string MSG_QUOTA = "104";
        public const string MSG_QUOTA_USED = "105";

        /// <summary>
        /// The codes come in entry/end pairs: each 300 or 302 row is followed at the end by one 301
        /// or 303 line, and 304 voice chunks are closed by 305.
        /// </summary>
        public const string DATA_USERLIST_ENTRY = "300";
        public const string DATA_USERLIST_END = "301";
        public const string DATA_MAILLIST_ENTRY = "302";
        public const string DATA_MAILLIST_END = "303";
        public const string DATA_VOICE = "304";
        public const string DATA_VOICEEND = "305";

        /// <summary>
        /// Each error line has a fixed text and no parameters, so a client can tell the errors
        /// apart by their code alone.
        /// </summary>
        public const string ERR_TOO_FEW_PARAMETERS = "200";
        public const string ERR_USER_DOES_NOT_EXIST = "201";
        public const string ERR_MAIL_DOES_NOT_EXIST = "202";
        public const string ERR_PERMISSION_DENIED = "203";
        public const string ERR_INVALID_COMMAND = "204";
        public const string ERR_SUBJECT_TOO_LONG = "205";
        public const string ERR_USERLIST_INVALID = "206";
        public const string ERR_DATABASE_ERROR = "207";
        public const string ERR_MAIL_TOO_LONG = "208";
        public const string ERR_FILE_ERROR = "209";

        /// <summary>
        /// Every line in Format ends with CR and LF, so each response is exactly one line, as long
        /// as the encoded parts contain no line break.
        /// </summary>
        public const string CRLF = "\r\n";

        /// <summary>
        /// Each numeric message is the code, a space and the integer in decimal, so newMail(42)
        /// gives "100 42\r\n".
        /// </summary>
        public static string newMail(int mail_id) { return Format.NewMail(mail_id); }
        public static string maxDatalen(int maxdatalen) { return Format.MaxDatalen(maxdatalen); }
        public static string mailCreated(int mail_id) { return Format.MailCreated(mail_id); }
        public static string mailSent(int mail_id) { return Format.MailSent(mail_id); }
        public static string quota(int quota) { return Format.Quota(quota); }
        public static string quotaUsed(int quota_used) { return Format.QuotaUsed(quota_used); }

        /// <summary>
        /// A list row can carry several fields separated by spaces. The numbers are written raw,
        /// while the text fields go through Tools.encode.
        /// </summary>
        public static string userListEntry(int user_id, string name) { return Format.UserListEntry(user_id, name); }
        public static string userListEnd() { return Format.UserListEnd(); }
        /// <summary>
        /// The date is passed as a string and encoded like the subject, so its format is chosen by
        /// the caller.
        /// </summary>
        public static string mailListEntry(int mail_id, int user_id, string subject, string date, int size)
        { return Format.MailListEntry(mail_id, user_id, subject, date, size); }
        public static string mailListEnd() { return Format.MailListEnd(); }
        /// <summary>
        /// The mail_id is repeated on each chunk and on the end line, which lets a client match
        /// voice data to the mail it belongs to.
        /// </summary>
        public static string dataVoice(int mail_id, byte[] data) { return Format.DataVoice(mail_id, data); }
        public static string dataVoiceEnd(int mail_id) { return Format.DataVoiceEnd(mail_id); }

        public static string tooFewParameters() { return Format.TooFewParameters(); }
        public static string userDoesNotExist() { return Format.UserDoesNotExist(); }
        public static string mailDoesNotExist() { return Format.MailDoesNotExist(); }
        public static string permissionDenied() { return Format.PermissionDenied(); }
        public static string invalidCommand() { return Format.InvalidCommand(); }
        public static string subjectTooLong() { return Format.SubjectTooLong(); }
        public static string userlistInvalid() { return Format.UserlistInvalid(); }
        public static string databaseError() { return Format.DatabaseError(); }
        public static string mailTooLong() { return Format.MailTooLong(); }
        public static string fileError() { return Format.FileError(); }

        internal class Format
        {
            /// <summary>
            /// The int is joined into the string with its default ToString, so a negative value
            /// keeps its minus sign, for example "104 -1\r\n".
            /// </summary>
            internal static string NewMail(int value) { return "100 " + value + CRLF; }
            internal static string MaxDatalen(int value) { return "101 " + value + CRLF; }
            internal static string MailCreated(int value) { return "102 " + value + CRLF; }
            internal static string MailSent(int value) { return "103 " + value + CRLF; }
            internal static string Quota(int value) { return "104 " + value + CRLF; }
            internal static string QuotaUsed(int value) { return "105 " + value + CRLF; }

            /// <summary>
            /// For user 7, the result is "300 7 " followed by the encoded name and CRLF.
            /// </summary>
            internal static string UserListEntry(int userId, string name)
            {
                return "300 " + userId + " " + Tools.encode(name) + CRLF;
            }

            internal static string UserListEnd()
            {
                return "301 End of userlist!" + CRLF;
            }
            
            /// <summary>
            /// The field order is mail id, user id, subject, date, size. With ids 5 and 7 and a
            /// size of 1200, the line starts "302 5 7 " and ends " 1200\r\n".
            /// </summary>
            internal static string MailListEntry(int mailId, int userId, string subject, string date, int size)
            {
                return "302 " + mailId + " " + userId + " " + Tools.encode(subject) + " " + Tools.encode(date) + " " + size + CRLF;
            }

            internal static string MailListEnd()
            {
                return "303 End of maillist!" + CRLF;
            }

            /// <summary>
            /// The bytes are Base64-encoded and wrapped in double quotes. An empty array gives "304
            /// 5 \"\"\r\n", and a null array makes Convert.ToBase64String throw
            /// ArgumentNullException.
            /// </summary>
            internal static string DataVoice(int mailId, byte[] data)
            {
                return "304 " + mailId + " \"" + System.Convert.ToBase64String(data) + "\"" + CRLF;
            }

            /// <summary>
            /// The end line carries only the mail id and no data.
            /// </summary>
            internal static string DataVoiceEnd(int mailId)
            {
                return "305 " + mailId + CRLF;
            }

            internal static string TooFewParameters()
            {
                return "200 too few parameters!" + CRLF;
            }

            internal static string UserDoesNotExist()
            {
                return "201 user does not exist!" + CRLF;
            }

            internal static string MailDoesNotExist()
            {
                return "202 Mail does not exist!" + CRLF;
            }

            internal static string PermissionDenied()
            {
                return "203 permission denied!" + CRLF;
            }

            internal static string InvalidCommand()
            {
                return "204 invalid command!" + CRLF;
            }

            internal static string SubjectTooLong()
            {
                return "205 subject too long!" + CRLF;
            }

            internal static string UserlistInvalid()
            {
                return "206 userlist invalid!" + CRLF;
            }

            internal static string DatabaseError()
            {
                return "207 database error!" + CRLF;
            }

            internal static string MailTooLong()
            {
                return "208 mail too long!" + CRLF;
            }

            internal static string FileError()
            {
                return "209 file error!" + CRLF;
            }         
        }
    }
}
