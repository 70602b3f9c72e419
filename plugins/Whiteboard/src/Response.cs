/*
 * Builds the CRLF-terminated text lines that a whiteboard server plugin sends to clients, and
 * tracks which page each user has open. Every line starts with a three-digit code. The public
 * lowercase static methods on Response pass their arguments unchanged to the internal Builder,
 * which joins the code, the integer fields, the floats formatted by Tools.floatToString and free
 * text run through Tools.encode, all separated by single spaces. The constant prefixes group the
 * codes by hundreds: MSG notices, ERR errors, TOOL drawing operations, and DATA streams with end
 * markers. Users holds a dictionary from user id to page id, and its public methods reach that
 * dictionary through the static helpers in Store.
 */
using System;
using System.Collections.Generic;
using Quaravel.API;

namespace Quaravel.ServerPlugin.Whiteboard
{
    public class Response
    {
        /// <summary>
        /// Builder writes these codes as literal string prefixes and does not read these constants,
        /// so changing a value here leaves the emitted text unchanged; the constant and the
        /// matching Builder literal must be edited together.
        /// </summary>
        public const String MSG_OK = "100";
        public const String MSG_PAGE_CREATED = "101";
        public const String MSG_PAGE_DELETED = "102";
        public const String MSG_YOU_WERE_INVITED = "103";
        public const String MSG_YOU_WERE_KICKED = "104";
        public const String MSG_MODIFY_GRANTED = "105";
        public const String MSG_MODIFY_REVOKED = "106";
        public const String MSG_USER_JOINED = "107";
        public const String MSG_USER_LEFT = "108";
        public const String MSG_PAGE_OPENED = "109";
        public const String MSG_USER_OPENED_WHITEBOARD = "110";
        public const String MSG_USER_CLOSED_WHITEBOARD = "111";
        public const String MSG_REQUEST_BACKDROP = "112";

        /// <summary>
        /// Each error reply is a fixed string with a readable message after the code and no
        /// arguments, so the reply does not say which command or page caused it.
        /// </summary>
        public const String ERR_TOO_FEW_PARAMETERS = "200";
        public const String ERR_PERMISSION_DENIED = "201";
        public const String ERR_NO_PAGE_SELECTED = "202";
        public const String ERR_YOU_CANNOT_OPEN_MORE_PAGES = "203";
        public const String ERR_PAGE_DOES_NOT_EXIST = "204";
        public const String ERR_USER_HAS_NO_WB_PERMISSION = "205";

        /// <summary>
        /// Pen, line and the four shape codes carry a page, a user, two points and a colour; the
        /// eraser omits the colour, text has its own layout, and clear and backdrop-clear carry
        /// only a page id.
        /// </summary>
        public const String TOOL_PEN = "300";
        public const String TOOL_ERASER = "301";
        public const String TOOL_LINE = "302";
        public const String TOOL_RECT = "303";
        public const String TOOL_RECTFILL = "304";
        public const String TOOL_CIRCLE = "305";
        public const String TOOL_CIRCLEFILL = "306";
        public const String TOOL_TEXT = "307";
        public const String TOOL_BACKDROP = "308";
        public const String TOOL_CLEAR = "309";
        public const String TOOL_BACKDROP_CLEAR = "310";

        /// <summary>
        /// Each streamed kind (user list, backdrop, page) has its own END code, which Builder emits
        /// as a separate line after the entries or chunks.
        /// </summary>
        public const String DATA_USERLIST_ENTRY = "400";
        public const String DATA_USERLIST_END = "401";
        public const String DATA_BACKDROP = "402";
        public const String DATA_BACKDROP_END = "403";
        
        public const String DATA_PAGE = "404";
        public const String DATA_PAGE_END = "405";

        /// <summary>
        /// Appended by most Builder methods; the fixed-text replies embed the same "\r\n" bytes
        /// directly.
        /// </summary>
        public const String CRLF = "\r\n";



        /// <summary>
        /// Returns the fixed line "100 ok!\r\n".
        /// </summary>
        public static String ok()
        {
            return Response.Builder.Ok();
        }

        /// <summary>
        /// The integer is concatenated with default formatting, so pageCreated(7) gives "101
        /// 7\r\n".
        /// </summary>
        public static String pageCreated(Int32 page_id)
        {
            return Response.Builder.PageCreated(page_id);
        }

        public static String pageDeleted(Int32 page_id)
        {
            return Response.Builder.PageDeleted(page_id);
        }

        /// <summary>
        /// The user id comes before the page id, so youWereInvited(3, 7) gives "103 3 7\r\n"; codes
        /// 104 to 109 use the same order.
        /// </summary>
        public static String youWereInvited(Int32 user_id, Int32 page_id)
        {
            return Response.Builder.YouWereInvited(user_id, page_id);
        }

        public static String youWereKicked(Int32 user_id, Int32 page_id)
        {
            return Response.Builder.YouWereKicked(user_id, page_id);
        }

        public static String modifyGranted(Int32 user_id, Int32 page_id)
        {
            return Response.Builder.ModifyGranted(user_id, page_id);
        }

        public static String modifyRevoked(Int32 user_id, Int32 page_id)
        {
            return Response.Builder.ModifyRevoked(user_id, page_id);
        }

        public static String userJoined(Int32 user_id, Int32 page_id)
        {
            return Response.Builder.UserJoined(user_id, page_id);
        }

        public static String userLeft(Int32 user_id, Int32 page_id)
        {
            return Response.Builder.UserLeft(user_id, page_id);
        }

        public static String pageOpened(Int32 user_id, Int32 page_id)
        {
            return Response.Builder.PageOpened(user_id, page_id);
        }

        /// <summary>
        /// Only the name goes through Tools.encode; the id is written as a plain integer.
        /// </summary>
        public static String userOpenedWhiteboard(Int32 user_id, String name)
        {
            return Response.Builder.UserOpenedWhiteboard(user_id, name);
        }

        /// <summary>
        /// Carries only the user id, for example "111 3\r\n".
        /// </summary>
        public static String userClosedWhiteboard(Int32 user_id)
        {
            return Response.Builder.UserClosedWhiteboard(user_id);
        }

        public static String requestBackdrop(Int32 page_id)
        {
            return Response.Builder.RequestBackdrop(page_id);
        }


        /// <summary>
        /// The error helpers take no context and return Builder's fixed text for codes 200 to 205.
        /// </summary>
        public static String tooFewParameters()
        {
            return Response.Builder.TooFewParameters();
        }

        public static String permissionDenied()
        {
            return Response.Builder.PermissionDenied();
        }

        public static String noPageSelected()
        {
            return Response.Builder.NoPageSelected();
        }

        public static String youCannotOpenMorePages()
        {
            return Response.Builder.YouCannotOpenMorePages();
        }

        public static String pageDoesNotExist()
        {
            return Response.Builder.PageDoesNotExist();
        }

        public static String userHasNoWbPermission()
        {
            return Response.Builder.UserHasNoWbPermission();
        }



        /// <summary>
        /// The page id comes first in both the parameter list and the output. tool_pen(2, 5, x1,
        /// y1, x2, y2, 255) gives "300 2 5 " followed by the four floats as formatted by
        /// Tools.floatToString, then " 255\r\n".
        /// </summary>
        public static String tool_pen(Int32 page_id, Int32 user_id, Single x1, Single y1, Single x2, Single y2, Int32 col)
        {
            return Response.Builder.Pen(page_id, user_id, x1, y1, x2, y2, col);
        }

        /// <summary>
        /// Has no colour parameter, so a 301 line has one field fewer than the other two-point tool
        /// lines and a reader must not expect a colour after the coordinates.
        /// </summary>
        public static String tool_ers(Int32 page_id, Int32 user_id, Single x1, Single y1, Single x2, Single y2)
        {
            return Response.Builder.Eraser(page_id, user_id, x1, y1, x2, y2);
        }

        public static String tool_lin(Int32 page_id, Int32 user_id, Single x1, Single y1, Single x2, Single y2, Int32 col)
        {
            return Response.Builder.Line(page_id, user_id, x1, y1, x2, y2, col);
        }

        public static String tool_rec(Int32 page_id, Int32 user_id, Single x1, Single y1, Single x2, Single y2, Int32 col)
        {
            return Response.Builder.Rect(page_id, user_id, x1, y1, x2, y2, col);
        }

        public static String tool_recf(Int32 page_id, Int32 user_id, Single x1, Single y1, Single x2, Single y2, Int32 col)
        {
            return Response.Builder.RectFill(page_id, user_id, x1, y1, x2, y2, col);
        }

        public static String tool_crc(Int32 page_id, Int32 user_id, Single x1, Single y1, Single x2, Single y2, Int32 col)
        {
            return Response.Builder.Circle(page_id, user_id, x1, y1, x2, y2, col);
        }

        public static String tool_crcf(Int32 page_id, Int32 user_id, Single x1, Single y1, Single x2, Single y2, Int32 col)
        {
            return Response.Builder.CircleFill(page_id, user_id, x1, y1, x2, y2, col);
        }

        /// <summary>
        /// Text uses a single anchor point instead of two, and its string fields go through
        /// Tools.encode (see Builder.Text for the field order).
        /// </summary>
        public static String tool_text(Int32 page_id, Int32 user_id, Single x1, Single y1, String text, 
            String font, Int32 size, Boolean bold, Boolean italic, Int32 col)
        {
            return Response.Builder.Text(page_id, user_id, x1, y1, text, font, size, bold, italic, col);
        }

        /// <summary>
        /// Both the name and the hash are encoded before being written after the page id.
        /// </summary>
        public static String tool_backdrop(Int32 page_id, String name, String md5hash)
        {
            return Response.Builder.Backdrop(page_id, name, md5hash);
        }

        /// <summary>
        /// Only the page id is sent, for example "309 2\r\n"; 310 for clearing the backdrop has the
        /// same shape.
        /// </summary>
        public static String tool_clear(Int32 page_id)
        {
            return Response.Builder.Clear(page_id);
        }

        public static String tool_backdropclear(Int32 page_id)
        {
            return Response.Builder.BackdropClear(page_id);
        }

        /// <summary>
        /// Emits one user per line; userListEnd writes the line that closes the list.
        /// </summary>
        public static String userListEntry(Int32 user_id, String name)
        {
            return Response.Builder.UserListEntry(user_id, name);
        }


        public static String userListEnd()
        {
            return Response.Builder.UserListEnd();
        }

        /// <summary>
        /// Each call emits one encoded chunk for the page; backdrop_end with the same page id
        /// writes the closing 403 line.
        /// </summary>
        public static String backdrop(Int32 page_id, String data)
        {
            return Response.Builder.BackdropData(page_id, data);
        }

        public static String backdrop_end(Int32 page_id)
        {
            return Response.Builder.BackdropEnd(page_id);
        }

        /// <summary>
        /// Page content follows the same chunk-then-end pattern as the backdrop, using codes 404
        /// and 405.
        /// </summary>
        public static String page(Int32 page_id, String data)
        {
            return Response.Builder.PageData(page_id, data);
        }

        public static String page_end(Int32 page_id)
        {
            return Response.Builder.PageEnd(page_id);
        }

        /// <summary>
        /// Has no fields and all of its other members are static, so an instance created through
        /// the constructor holds no state and calls need no object.
        /// </summary>
        internal class Builder
        {
            public Builder()
            {
            }

            /// <summary>
            /// Uses a literal "\r\n", which is the same two bytes as Response.CRLF.
            /// </summary>
            internal static String Ok()
            {
                return "100 ok!\r\n";
            }

            internal static String PageCreated(Int32 pageId)
            {
                return "101 " + pageId + Response.CRLF;
            }

            internal static String PageDeleted(Int32 pageId)
            {
                return "102 " + pageId + Response.CRLF;
            }

            internal static String YouWereInvited(Int32 userId, Int32 pageId)
            {
                return "103 " + userId + " " + pageId + Response.CRLF;
            }

            internal static String YouWereKicked(Int32 userId, Int32 pageId)
            {
                return "104 " + userId + " " + pageId + Response.CRLF;
            }

            internal static String ModifyGranted(Int32 userId, Int32 pageId)
            {
                return "105 " + userId + " " + pageId + Response.CRLF;
            }

            internal static String ModifyRevoked(Int32 userId, Int32 pageId)
            {
                return "106 " + userId + " " + pageId + Response.CRLF;
            }

            internal static String UserJoined(Int32 userId, Int32 pageId)
            {
                return "107 " + userId + " " + pageId + Response.CRLF;
            }

            internal static String UserLeft(Int32 userId, Int32 pageId)
            {
                return "108 " + userId + " " + pageId + Response.CRLF;
            }

            internal static String PageOpened(Int32 userId, Int32 pageId)
            {
                return "109 " + userId + " " + pageId + Response.CRLF;
            }

            /// <summary>
            /// Code 110, the plain user id, a space, then the encoded name and CRLF.
            /// </summary>
            internal static String UserOpenedWhiteboard(Int32 userId, String name)
            {
                return "110 " + userId + " " + Tools.encode(name) + Response.CRLF;
            }

            internal static String UserClosedWhiteboard(Int32 userId)
            {
                return "111 " + userId + Response.CRLF;
            }

            internal static String RequestBackdrop(Int32 pageId)
            {
                return "112 " + pageId + Response.CRLF;
            }

            /// <summary>
            /// Each of these returns a constant string and ignores all state.
            /// </summary>
            internal static String TooFewParameters()
            {
                return "200 too few parameters!\r\n";
            }

            internal static String PermissionDenied()
            {
                return "201 permission denied!\r\n";
            }

            internal static String NoPageSelected()
            {
                return "202 no page selected!\r\n";
            }

            internal static String YouCannotOpenMorePages()
            {
                return "203 you cannot open more pages!\r\n";
            }

            internal static String PageDoesNotExist()
            {
                return "204 page does not exist!\r\n";
            }

            internal static String UserHasNoWbPermission()
            {
                return "205 user has no whiteboard permission!\r\n";
            }

            /// <summary>
            /// The integers are concatenated directly, but every coordinate goes through
            /// Tools.floatToString; plain Single concatenation would follow the current culture's
            /// number format.
            /// </summary>
            internal static String Pen(Int32 pageId, Int32 userId, Single x1, Single y1, Single x2,
                    Single y2, Int32 color)
            {
                return "300 " + pageId + " " + userId + " " + Tools.floatToString(x1) + " " + Tools.floatToString(y1) + " " +
                    Tools.floatToString(x2) + " " + Tools.floatToString(y2) + " " + color + Response.CRLF;
            }

            /// <summary>
            /// Same as Pen up to the last coordinate, followed directly by CRLF with no colour
            /// field.
            /// </summary>
            internal static String Eraser(Int32 pageId, Int32 userId, Single x1, Single y1, Single x2, Single y2)
            {
                return "301 " + pageId + " " + userId + " " + Tools.floatToString(x1) + " " + Tools.floatToString(y1) + " " +
                    Tools.floatToString(x2) + " " + Tools.floatToString(y2) + Response.CRLF;
            }

            internal static String Line(Int32 pageId, Int32 userId, Single x1, Single y1, Single x2,
                    Single y2, Int32 color)
            {
                return "302 " + pageId + " " + userId + " " + Tools.floatToString(x1) + " " + Tools.floatToString(y1) + " " +
                    Tools.floatToString(x2) + " " + Tools.floatToString(y2) + " " + color + Response.CRLF;
            }

            internal static String Rect(Int32 pageId, Int32 userId, Single x1, Single y1, Single x2,
                    Single y2, Int32 color)
            {
                return "303 " + pageId + " " + userId + " " + Tools.floatToString(x1) + " " + Tools.floatToString(y1) + " " +
                    Tools.floatToString(x2) + " " + Tools.floatToString(y2) + " " + color + Response.CRLF;
            }

            internal static String RectFill(Int32 pageId, Int32 userId, Single x1, Single y1, Single x2,
                    Single y2, Int32 color)
            {
                return "304 " + pageId + " " + userId + " " + Tools.floatToString(x1) + " " + Tools.floatToString(y1) + " " +
                    Tools.floatToString(x2) + " " + Tools.floatToString(y2) + " " + color + Response.CRLF;
            }

            internal static String Circle(Int32 pageId, Int32 userId, Single x1, Single y1, Single x2,
                    Single y2, Int32 color)
            {
                return "305 " + pageId + " " + userId + " " + Tools.floatToString(x1) + " " + Tools.floatToString(y1) + " " +
                    Tools.floatToString(x2) + " " + Tools.floatToString(y2) + " " + color + Response.CRLF;
            }

            internal static String CircleFill(Int32 pageId, Int32 userId, Single x1, Single y1, Single x2,
                    Single y2, Int32 color)
            {
                return "306 " + pageId + " " + userId + " " + Tools.floatToString(x1) + " " + Tools.floatToString(y1) + " " +
                    Tools.floatToString(x2) + " " + Tools.floatToString(y2) + " " + color + Response.CRLF;
            }

            /// <summary>
            /// Field order is code, page, user, x, y, encoded text, encoded font, size, bold flag,
            /// italic flag and colour. For example, bold true and italic false write "1 0" before
            /// the colour value.
            /// </summary>
            internal static String Text(Int32 pageId, Int32 userId, Single x, Single y, String text,
                    String font, Int32 size, Boolean bold, Boolean italic,
                    Int32 color)
            {
                return "307 " + pageId + " " + userId + " " + Tools.floatToString(x) + " " + Tools.floatToString(y) + " " +
                    Tools.encode(text) + " " + Tools.encode(font) + " " + size + " " + (bold ? "1" : "0") + " " + (italic ? "1" : "0") + " " + color +
                    Response.CRLF;
            }

            /// <summary>
            /// The page id is followed by the encoded name and the encoded hash, in that order.
            /// </summary>
            internal static String Backdrop(Int32 pageId, String name, String hash)
            {
                return "308 " + pageId + " " + Tools.encode(name) + " " + Tools.encode(hash) + Response.CRLF;
            }

            internal static String Clear(Int32 pageId)
            {
                return "309 " + pageId + Response.CRLF;
            }

            internal static String BackdropClear(Int32 pageId)
            {
                return "310 " + pageId + Response.CRLF;
            }

            /// <summary>
            /// Code 400, the plain user id, then the encoded name.
            /// </summary>
            internal static String UserListEntry(Int32 userId, String name)
            {
                return "400 " + userId + " " + Tools.encode(name) + Response.CRLF;
            }

            /// <summary>
            /// A fixed closing line with no count or id; the user-list entries before it carry the
            /// data.
            /// </summary>
            internal static String UserListEnd()
            {
                return "401 End of userlist!\r\n";
            }

            /// <summary>
            /// The chunk is encoded in full and placed after the page id on one line.
            /// </summary>
            internal static String BackdropData(Int32 pageId, String data)
            {
                return "402 " + pageId + " " + Tools.encode(data) + Response.CRLF;
            }

            internal static String BackdropEnd(Int32 pageId)
            {
                return "403 " + pageId + Response.CRLF;
            }

            /// <summary>
            /// Same layout as BackdropData, but with code 404.
            /// </summary>
            internal static String PageData(Int32 pageId, String data)
            {
                return "404 " + pageId + " " + Tools.encode(data) + Response.CRLF;
            }

            internal static String PageEnd(Int32 pageId)
            {
                return "405 " + pageId + Response.CRLF;
            }
        }
    }

    /// <summary>
    /// Each user id is a dictionary key and appears at most once, so each user can have only one
    /// current page.
    /// </summary>
    public class Users
    {
        /// <summary>
        /// Maps user id to page id and is reached only through the static helpers in Store, which
        /// cast their owner argument back to Users.
        /// </summary>
        private Dictionary<Int32, Int32> pages = new Dictionary<int, int>();

        /// <summary>
        /// Adds the user or moves the user to another page; calling it again with the same page
        /// makes no change.
        /// </summary>
        public void usesPage(Int32 user_id, Int32 page_id)
        {
            Users.Store.SetPage(this, user_id, page_id);
        }

        /// <summary>
        /// Calling it for an unknown user does nothing, because Dictionary.Remove returns false and
        /// does not throw.
        /// </summary>
        public void removeUser(Int32 user_id) {
            Users.Store.Remove(this, user_id); }

        /// <summary>
        /// Returns 0 for a user who is not tracked, so a caller cannot tell "no page" from a real
        /// page id 0.
        /// </summary>
        public Int32 whichPage(Int32 user_id) { return Users.Store.GetPage(this, user_id); }

        /// <summary>
        /// Each helper takes the owner as Object and casts it to Users, so passing any other type
        /// throws InvalidCastException.
        /// </summary>
        internal class Store
        {
            public Store()
            {
            }

            /// <summary>
            /// Trace: with no entry for user 5, SetPage(owner, 5, 2) adds 5→2. SetPage(owner, 5, 2)
            /// again returns early. SetPage(owner, 5, 3) removes the old entry and adds 5→3. The
            /// remove-then-add pair has the same effect as assigning through the indexer.
            /// </summary>
            internal static void SetPage(Object  owner, Int32 userId, Int32 pageId)
            {
                // Overwritten by TryGetValue; it is set to 0 when the key is absent.
                Int32 currentPage = 0;
                // True when the user has no entry yet; the same variable is reused below with a
                // different meaning.
                Boolean missing = !((Users)owner).pages.TryGetValue(userId, out currentPage);
                if (!missing)
                {
                    // Now true when the stored page differs from the requested one, and false
                    // means there is nothing to change.
                    missing = !(currentPage == pageId);
                    if (!missing)
                        return;
                    ((Users)owner).pages.Remove(userId);
                    ((Users)owner).pages.Add(userId, pageId);
                }
                else
                {
                    ((Users)owner).pages.Add(userId, pageId);
                }
            }

            /// <summary>
            /// The user's entry is dropped if present; otherwise nothing changes.
            /// </summary>
            internal static void Remove(Object  owner, Int32 userId)
            {
                ((Users)owner).pages.Remove(userId);
            }

            /// <summary>
            /// Reads the stored page through TryGetValue, which needs one lookup and does not throw
            /// on a missing key.
            /// </summary>
            internal static Int32 GetPage(Object  owner, Int32 userId)
            {
                Int32 page = 0;
                if (((Users)owner).pages.TryGetValue(userId, out page))
                {
                    return page;
                }
                // The fallback for a missing user, the same 0 that TryGetValue leaves in page.
                return 0;
            }

        }

    }


}
