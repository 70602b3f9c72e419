/*
 * Implements a server-side whiteboard plugin that receives text commands from clients, checks each
 * sender's permissions and routes the command to a shared Page object or answers it directly.
 * incomingData splits each message, checks the WBD permission, then handles page management
 * (create, delete, invite, kick, open, close, modify rights), drawing commands on the page chosen
 * with page_use, and relaying of backdrop and image data between clients. The users list records
 * who has the whiteboard open and is guarded by userlock; usersetup remembers each client's
 * current page, and pages holds all pages. Replies go through per-client mutexes so that a
 * multi-line reply such as the user list is not split by other messages sent to the same client.
 */
using System;
using System.Collections.Generic;
using Quaravel.API;
using static Quaravel.API.Types;

namespace Quaravel.ServerPlugin.Whiteboard
{

    /// <summary>
    /// The class is both the plugin descriptor (ID, name, version, permissions) and the per-server
    /// instance that handles traffic; init creates the working instance for a given server.
    /// </summary>
    public class Whiteboard : Quaravel.API.ServerPlugin, Quaravel.API.Plugin
    {
        // Quaravel plugin interface
        public Whiteboard(){}

        /// <summary>
        /// server_id is accepted but not stored; only the query handle is kept, and every
        /// permission check and send goes through it.
        /// </summary>
        public Whiteboard(int server_id, ServerQuery sq)
        {
            QUERY = sq;
        }

        /// <summary>
        /// config is ignored; each call returns a new, independent instance with its own page
        /// dictionary, user list and mutexes.
        /// </summary>
        public Quaravel.API.ServerPlugin init(int server_id, ServerQuery sq, Dictionary<string, string> config)
        {
            return new Whiteboard(server_id, sq);
        }
        
        public void shutdown() {}

        /// <summary>
        /// These return literals and do not read the ACCEPTS_CLIENTS and PASSIVE_MODE constants, so
        /// a change must be made in both places.
        /// </summary>
        public bool acceptsClients() { return true; }
        public bool runsInPassiveMode() { return false; }

        /// <summary>
        /// Server access for permission checks, client lists, sending, broadcasting and logging; it
        /// is set only by the two-argument constructor.
        /// </summary>
        private ServerQuery QUERY;

        private const string ID = "sv_wboard";
        private const string NAME = "Quaravel Whiteboard Plugin";
        private const string DESCRIPTION = "This plugin adds a whiteboard to Quaravel.";
        private const int VERSION_MAJOR = 1;
        private const int VERSION_MINOR = 0;
        private const bool ACCEPTS_CLIENTS = true;
        private const bool PASSIVE_MODE = false;

        public const int BITMAP_WIDTH = 800;
        public const int BITMAP_HEIGHT = 600;
        public const int LINE_WIDTH = 3;
        public const int ERASER_WIDTH = 32;

        /// <summary>
        /// WBD gates every whiteboard command and also decides whether a user can be invited; WPC
        /// is read in page_new as the per-user page limit.
        /// </summary>
        private Permission[] PermissionList =
        {
           new Permission("WBD", "User may use whiteboard", PermissionType.TYPE_SERVER, PermissionDataType.DATATYPE_BOOL, 0, 1),
           new Permission("WPC", "Maximum pagecount for whiteboard", PermissionType.TYPE_SERVER, PermissionDataType.DATATYPE_INTEGER, 0, 16)
        };

        /// <summary>
        /// Returns a new list each call, so callers can change it without touching the array.
        /// </summary>
        public List<Permission> getPermissionList()
        {
            return new List<Permission>(PermissionList);
        }
        /// <summary>
        /// Returns null rather than an empty list; the plugin keeps no database tables.
        /// </summary>
        public List<DbTable> getDatabaseTables()
        {
            return null;
        }
        public string getSvNetworkInfo()
        {
            return "";
        }

        public string getID() { return ID; }
        public string getName() { return NAME; }
        public string getDescription() { return DESCRIPTION; }
        public int getVersionMajor() { return VERSION_MAJOR; }
        public int getVersionMinor() { return VERSION_MINOR; }
        public PluginType getPluginType() { return PluginType.SERVERSIDE_PLUGIN; }

        public void serverDeleted(int server_id) {}
        public void userDeleted(int user_id) {}
        public void channelAdd(Channel c) {}
        public void channelRemove(Channel c) {}
        public void channelUpdate(Channel c) {}
        public void userAdd(Client c) {}
        /// <summary>
        /// Runs when a client leaves the server: the whiteboard-closed broadcast goes out only if
        /// the client had sent hi and not yet bye. Page cleanup and mutex cleanup run in every
        /// case. Any exception is swallowed so that removing the user never fails outward.
        /// </summary>
        public void userRemove(Client c)
        {
            try
            {
                userlock.WaitOne();
                if (users.Contains(c.clientId))
                {
                    users.Remove(c.clientId);
                    broadcast(Response.userClosedWhiteboard(c.clientId));
                }
                // Page cleanup runs even for clients not in users, since a client may hold page
                // state without having opened the whiteboard.
                pages.userLeft(c.clientId);
                // Runs while userlock is held, so the users list it reads cannot change during the
                // cleanup.
                cleanUserMutexList();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                userlock.ReleaseMutex();
            }
        }

        public void userUpdate(Client c) {}

        /// <summary>
        /// Turns a colour argument into a value with the top byte set. For example, if toInt
        /// returns 255, the sum is 0xFF0000FF, which is held as a long because int plus uint
        /// widens. Casting it back keeps the low 32 bits, giving a negative int whose top byte is
        /// 0xFF.
        /// </summary>
        public int parseColor(string str)
        {
            int col = (int)(Tools.toInt(str) + 0xFF000000);
            return col;
        }
        /// <summary>
        /// Used by every drawing command: the target page is the one the client last picked with
        /// page_use, not an argument. A page id of zero or below means nothing has been chosen yet.
        /// </summary>
        public Page getPageAndVerifyUser(Client c)
        {
            int pageid = usersetup.whichPage(c.clientId);
            if (pageid <= 0)
            {
                sendSingleData(Response.noPageSelected(), c);
                return null;
            }
            return getPageAndVerifyUser(c, pageid);
        }
        /// <summary>
        /// A page passes only if it exists and its modify check allows this client. On either
        /// failure the client gets the matching error and null is returned, so callers only need to
        /// test for null.
        /// </summary>
        public Page getPageAndVerifyUser(Client c, int page_id) {
            Page pg = pages.findPage(page_id);
            if (pg == null)
            {
                sendSingleData(Response.pageDoesNotExist(), c);
                return null;
            }

            if (!pg.mayUserModify(c.clientId))
            {
                sendSingleData(Response.permissionDenied(), c);
                return null;
            }

            return pg;
        }
        /// <summary>
        /// Same pattern as the modify check, but needs only viewer status; it guards backdrop and
        /// image data transfer, where viewers supply data for other viewers.
        /// </summary>
        public Page getPageAndVerifyView(Client c, int page_id) {
            Page pg = pages.findPage(page_id);
            if (pg == null)
            {
                sendSingleData(Response.pageDoesNotExist(), c);
                return null;
            }

            if (!pg.isViewer(c.clientId))
            {
                sendSingleData(Response.permissionDenied(), c);
                return null;
            }

            return pg;
        }

        /// <summary>
        /// Checks the WBD permission through the server query; it is applied both to the sender of
        /// every command and to the target of an invitation.
        /// </summary>
        public bool mayUserUseWb(int user_id)
        {
            bool flag = QUERY.requireExecute(user_id, "WBD");
            return flag;
        }

        /// <summary>
        /// Single entry point for client messages. Argument 0 is the command, and the other
        /// arguments sit at fixed positions per command. Every branch replies with an error and
        /// returns early when arguments are missing or a check fails. A command that matches no
        /// branch gets no reply.
        /// </summary>
        public void incomingData(string data, Client c)
        {
            try
            {
                // An empty list is rejected before the permission check, so such a client gets
                // tooFewParameters, not permissionDenied.
                List<string> arglist = Splitter.process(data);
                if (arglist.Count < 1) { sendSingleData(Response.tooFewParameters(), c); return; }

                // Lower-casing makes commands case-insensitive, for example PEN and pen take the
                // same branch.
                string command = arglist[0].ToLower();
                Page pg;

                // This check covers every command below, including bye and the data relays, so a
                // client that loses WBD can no longer even close the whiteboard here.
                if (!mayUserUseWb(c.clientId))
                {
                    sendSingleData(Response.permissionDenied(), c);
                    return;
                }

                if (command.CompareTo("hi") == 0)
                {
                    // adds userid to users-list
                    broadcast(Response.userOpenedWhiteboard(c.clientId, c.clientName));
                    // The broadcast goes out before the id is added, and adding does not check for
                    // an existing entry, so repeated hi messages leave duplicate ids; a single
                    // Remove in bye then takes out only one of them.
                    try
                    {
                        userlock.WaitOne();
                        users.Add(c.clientId);
                    }
                    finally
                    {
                        userlock.ReleaseMutex();
                    }
                }
                else if (command.CompareTo("bye") == 0)
                {
                    // remove userid from users-list
                    try
                    {
                        userlock.WaitOne();
                        users.Remove(c.clientId);
                    }
                    finally
                    {
                        userlock.ReleaseMutex();
                    }
                    // The broadcast and page cleanup happen outside userlock, after the list has
                    // been updated.
                    broadcast(Response.userClosedWhiteboard(c.clientId));
                    pages.userLeft(c.clientId);
                }
                else if (command.CompareTo("page_new") == 0)
                {
                    // request a page from the server
                    int num_pages = pages.getUserPageCount(c.clientId);
                    // With a default of 0, a client without a WPC value fails the check at once,
                    // since 0 >= 0. A value of -1 skips the limit entirely. With 16, the 17th page
                    // is refused once the count reaches 16.
                    int max_pages = QUERY.getExecute(c.clientId, "WPC", 0);
                    if ((num_pages >= max_pages)&&(max_pages != -1))
                    {
                        sendSingleData(Response.youCannotOpenMorePages(), c);
                        return;
                    }
                    // The new page is built with this plugin, the page dictionary and the
                    // creator's id; only its id is sent back, to the creator.
                    pg = new Page(this, pages, c.clientId);

                    sendSingleData(Response.pageCreated(pg.getID()), c);
                }
                else if (command.CompareTo("page_delete") == 0)
                {
                    // relinquish a page
                    if (arglist.Count < 2) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);
                    pg = pages.findPage(page_id);
                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }
                    // Only the owner may delete, invite, kick or change modify rights; each of
                    // those branches repeats this same owner test.
                    if (pg.getOwner() != c.clientId)
                    {
                        sendSingleData(Response.permissionDenied(), c);
                        return;
                    }
                    // The reply is built from pg.getID() after killPage, so it depends on the page
                    // object still holding its id once killed.
                    pg.killPage();

                    sendSingleData(Response.pageDeleted(pg.getID()), c);

                }
                else if (command.CompareTo("page_invite") == 0)
                {
                    // invite a person to a page
                    if (arglist.Count < 3) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);
                    int user_id = Tools.toInt(arglist[2]);

                    pg = pages.findPage(page_id);

                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }
                    if (pg.getOwner() != c.clientId)
                    {
                        sendSingleData(Response.permissionDenied(), c);
                        return;
                    }

                    // The invitee must hold WBD, because otherwise they could not send page_open
                    // to accept.
                    if (!mayUserUseWb(user_id))
                    {
                        sendSingleData(Response.userHasNoWbPermission(), c);
                        return;
                    }

                    pg.invite(user_id);

                    // The invitee is addressed by numeric id, so the notice is sent whether or not
                    // that id belongs to a connected client.
                    sendSingleData(Response.youWereInvited(c.clientId, page_id), user_id);
                    sendSingleData(Response.ok(), c);
                }
                else if (command.CompareTo("page_kick") == 0)
                {
                    // stop inviting a person
                    // or kick the person off the page
                    if (arglist.Count < 3) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);
                    int user_id = Tools.toInt(arglist[2]);

                    pg = pages.findPage(page_id);

                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }
                    if (pg.getOwner() != c.clientId)
                    {
                        sendSingleData(Response.permissionDenied(), c);
                        return;
                    }

                    // Both the pending invitation and viewer status are removed, so this single
                    // command covers both cases, and the kicked user is notified either way.
                    pg.removeInvitation(user_id);
                    pg.removeViewer(user_id);

                    sendSingleData(Response.youWereKicked(c.clientId, page_id), user_id);
                    sendSingleData(Response.ok(), c);
                }
                else if (command.CompareTo("page_open") == 0)
                {
                    // accept an invitation for a page
                    // or watch a public page
                    if (arglist.Count < 2) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);

                    pg = pages.findPage(page_id);

                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }

                    // Opening requires a pending invitation, and that invitation is used up below,
                    // so a viewer who closes the page needs a new invite to reopen it.
                    if (!pg.isInvited(c.clientId))
                    {
                        sendSingleData(Response.permissionDenied(), c);
                        return;
                    }

                    // The opened reply is sent before the client is added as viewer; the backdrop
                    // is sent after, so the client already knows the page when the data arrives.
                    sendSingleData(Response.pageOpened(pg.getOwner(), page_id), c);
                    pg.addViewer(c.clientId);
                    pg.removeInvitation(c.clientId);
                    // The two conditions exclude each other: cached backdrop data is sent as data,
                    // otherwise a known backdrop is sent only as a command, and a page without a
                    // backdrop sends neither.
                    if (pg.hasBackdropData())
                        pg.sendBackdropData(c);
                    if ((pg.hasBackdrop()) && (!pg.hasBackdropData())) 
                        pg.sendBackdropCommand(c);
                }
                else if (command.CompareTo("page_close") == 0)
                {
                    // stop seeing the page
                    if (arglist.Count < 2) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);

                    pg = pages.findPage(page_id);
                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }

                    // No owner or viewer check is made; removing a client that was not a viewer is
                    // passed straight to the page.
                    pg.removeViewer(c.clientId);

                    sendSingleData(Response.ok(), c);
                }
                else if (command.CompareTo("page_allow_modify") == 0)
                {
                    // allow a user to modify the page
                    if (arglist.Count < 3) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);
                    int user_id = Tools.toInt(arglist[2]);

                    pg = pages.findPage(page_id);
                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }

                    if (pg.getOwner() != c.clientId)
                    {
                        sendSingleData(Response.permissionDenied(), c);
                        return;
                    }

                    // Modify rights are granted by id with no check that the user is a viewer or
                    // holds WBD; the drawing commands later check them through mayUserModify.
                    pg.addModifier(user_id);

                    sendSingleData(Response.ok(), c);
                }
                else if (command.CompareTo("page_revoke_modify") == 0)
                {
                    // disallow a user to modify the page ( default )
                    if (arglist.Count < 3) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);
                    int user_id = Tools.toInt(arglist[2]);

                    pg = pages.findPage(page_id);
                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }

                    if (pg.getOwner() != c.clientId)
                    {
                        sendSingleData(Response.permissionDenied(), c);
                        return;
                    }

                    pg.removeModifier(user_id);

                    sendSingleData(Response.ok(), c);
                }
                else if (command.CompareTo("page_use") == 0)
                {
                    // the page this user is using now
                    if (arglist.Count < 2) { sendSingleData(Response.tooFewParameters(), c); return; }
                    int page_id = Tools.toInt(arglist[1]);

                    pg = pages.findPage(page_id);
                    if (pg == null)
                    {
                        sendSingleData(Response.pageDoesNotExist(), c);
                        return;
                    }

                    if (!pg.isViewer(c.clientId))
                    {
                        sendSingleData(Response.permissionDenied(), c);
                        return;
                    }

                    // Only viewers can select a page; this choice decides which page every later
                    // drawing, clear and backdrop command affects.
                    usersetup.usesPage(c.clientId, page_id);

                    sendSingleData(Response.ok(), c);
                }
                else if (command.CompareTo("userlist") == 0)
                {
                    // request a list of all people using whiteboard
                    List<Client> usertemps = QUERY.getClientList();
                    // The client list is fetched before taking userlock; entries are then filtered
                    // to ids in users while the lock keeps the list stable.
                    try
                    {
                        userlock.WaitOne();
                        // Holding the requester's send mutex across all entries and the end marker
                        // keeps the list contiguous. Only sendData is used inside, because
                        // sendSingleData would take the same mutex again.
                        startSend(c.clientId);
                        foreach (Client uu in usertemps)
                        {
                            // A failure on one entry is skipped so the rest of the list and the
                            // end marker are still sent.
                            try
                            {
                                if (users.Contains(uu.clientId))
                                {
                                    sendData(Response.userListEntry(uu.clientId, uu.clientName), c);
                                }
                            }
                            catch (Exception) { }
                        }
                        sendData(Response.userListEnd(), c);
                        endSend(c.clientId);
                    }
                    finally
                    {
                        userlock.ReleaseMutex();
                    }
                }
                else if (command.CompareTo("pen") == 0)
                {
                    // issue a pen command
                    if (arglist.Count < 6) { sendSingleData(Response.tooFewParameters(), c); return; }

                    // Arguments 1 to 4 are two points and argument 5 is the colour; the shape
                    // branches below use the same layout, and the eraser omits the colour.
                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    float x2 = Tools.toFloat(arglist[3]);
                    float y2 = Tools.toFloat(arglist[4]);
                    int color = parseColor(arglist[5]);

                    // Parsing happens before the page check, so a client with no page selected
                    // still has its arguments converted and then gets noPageSelected.
                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandPen(c, x, y, x2, y2, color);
                    }
                }
                else if (command.CompareTo("ers") == 0)
                {
                    // issue an eraser command
                    if (arglist.Count < 5) { sendSingleData(Response.tooFewParameters(), c); return; }

                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    float x2 = Tools.toFloat(arglist[3]);
                    float y2 = Tools.toFloat(arglist[4]);

                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandEraser(c, x, y, x2, y2);
                    }
                }
                else if (command.CompareTo("lin") == 0)
                {
                    // issue a line command
                    if (arglist.Count < 6) { sendSingleData(Response.tooFewParameters(), c); return; }

                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    float x2 = Tools.toFloat(arglist[3]);
                    float y2 = Tools.toFloat(arglist[4]);
                    int color = parseColor(arglist[5]);

                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandLine(c, x, y, x2, y2, color);
                    }
                }
                else if (command.CompareTo("rec") == 0)
                {
                    // issue a rectangle drawing command
                    if (arglist.Count < 6) { sendSingleData(Response.tooFewParameters(), c); return; }

                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    float x2 = Tools.toFloat(arglist[3]);
                    float y2 = Tools.toFloat(arglist[4]);
                    int color = parseColor(arglist[5]);

                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandRect(c, x, y, x2, y2, color);
                    }
                }
                else if (command.CompareTo("recf") == 0)
                {
                    // issue a filled rectangle command
                    if (arglist.Count < 6) { sendSingleData(Response.tooFewParameters(), c); return; }

                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    float x2 = Tools.toFloat(arglist[3]);
                    float y2 = Tools.toFloat(arglist[4]);
                    int color = parseColor(arglist[5]);

                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandRectFilled(c, x, y, x2, y2, color);
                    }
                }
                else if (command.CompareTo("crc") == 0)
                {
                    // issue a circle drawing command
                    if (arglist.Count < 6) { sendSingleData(Response.tooFewParameters(), c); return; }

                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    float x2 = Tools.toFloat(arglist[3]);
                    float y2 = Tools.toFloat(arglist[4]);
                    int color = parseColor(arglist[5]);

                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandCircle(c, x, y, x2, y2, color);
                    }
                }
                else if (command.CompareTo("crcf") == 0)
                {
                    // issue a filled circle command
                    if (arglist.Count < 6) { sendSingleData(Response.tooFewParameters(), c); return; }

                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    float x2 = Tools.toFloat(arglist[3]);
                    float y2 = Tools.toFloat(arglist[4]);
                    int color = parseColor(arglist[5]);

                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandCircleFilled(c, x, y, x2, y2, color);
                    }
                }
                else if (command.CompareTo("text") == 0)
                {
                    // Layout is x, y, encoded text, encoded font name, size, bold flag, italic
                    // flag and colour; any nonzero flag value counts as true.
                    if (arglist.Count < 9) { sendSingleData(Response.tooFewParameters(), c); return; }

                    float x = Tools.toFloat(arglist[1]);
                    float y = Tools.toFloat(arglist[2]);
                    string text = Tools.decode(arglist[3]);
                    string fontname = Tools.decode(arglist[4]);
                    int fontsize = Tools.toInt(arglist[5]);
                    bool bold = Tools.toInt(arglist[6]) != 0;
                    bool italic = Tools.toInt(arglist[7]) != 0;
                    int color = parseColor(arglist[8]);

                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandText(c, x, y, text, fontname, fontsize, bold, italic, color);
                    }
                }
                else if (command.CompareTo("clear") == 0)
                {
                    // clear the page
                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandClear(c);
                    }
                }
                else if (command.CompareTo("backdrop") == 0)
                {
                    // set the backdrop by filename on disk
                    if (arglist.Count < 3) { sendSingleData(Response.tooFewParameters(), c); return; }

                    string path = Tools.decode(arglist[1]);
                    string filename = Tools.decode(arglist[2]);

                    // The path and file name are passed to the page as given after decoding; the
                    // page decides what to do with them.
                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                        pg.commandBackdrop(c, path, filename);
                }
                else if (command.CompareTo("backdrop_clear") == 0)
                {
                    // clear the backdrop
                    pg = getPageAndVerifyUser(c);
                    if (pg != null)
                    {
                        pg.commandBackdropClear(c);
                    }
                }
                else if (command.CompareTo("request_backdrop") == 0)
                {
                    // request the backdrop as data
                    if (arglist.Count < 2) { sendSingleData(Response.tooFewParameters(), c); return; }

                    int page_id = Tools.toInt(arglist[1]);

                    // Requests need only viewer rights. A cached backdrop is answered at once,
                    // otherwise the request is queued on the page.
                    pg = getPageAndVerifyView(c, page_id);
                    if (pg != null)
                    {
                        if (pg.hasBackdropData())
                        {
                            pg.sendBackdropData(c);
                            return;
                        }

                        // The backdrop user is asked to upload only when addBackdropRequest
                        // returns true, and only if that user currently has the whiteboard open.
                        if (pg.addBackdropRequest(c))
                        {
                            int bg_user = pg.getBackdropUser();
                            // This reads users without taking userlock, unlike the other accesses
                            // to that list.
                            if (users.Contains(bg_user))
                            {
                                sendSingleData(Response.requestBackdrop(page_id), bg_user);
                            }
                        }
                    }
                }
                else if (command.CompareTo("data_backdrop") == 0)
                {
                    // this is backdrop data
                    if (arglist.Count < 3) { sendSingleData(Response.tooFewParameters(), c); return; }

                    int page_id = Tools.toInt(arglist[1]);
                    string backdrop_data = Tools.decode(arglist[2]);

                    // Backdrop data arrives in chunks, each appended to the page, and any viewer
                    // of the page may send chunks.
                    pg = getPageAndVerifyView(c, page_id);
                    if (pg != null)
                    {
                        pg.addBackdropData(backdrop_data);
                    }
                }
                else if (command.CompareTo("data_backdrop_end") == 0)
                {
                    // end transmission of backdrop data
                    if (arglist.Count < 2) { sendSingleData(Response.tooFewParameters(), c); return; }

                    int page_id = Tools.toInt(arglist[1]);

                    pg = getPageAndVerifyView(c, page_id);
                    if (pg != null)
                    {
                        // Finishing the data must come before answering queued requests, so that
                        // those requests are served the complete backdrop.
                        pg.endBackdropData();
                        pg.handleBackdropRequests();
                    }
                }
                else if (command.CompareTo("data_image") == 0)
                {
                    // an image data item
                    if (arglist.Count < 4) { sendSingleData(Response.tooFewParameters(), c); return; }

                    int page_id = Tools.toInt(arglist[1]);
                    int requester = Tools.toInt(arglist[2]);
                    string image_data = Tools.decode(arglist[3]);

                    // Image chunks are relayed, not stored: the sender must view the page, and the
                    // chunk goes only to a requester who is also a viewer of it.
                    pg = getPageAndVerifyView(c, page_id);
                    if ((pg != null) && (pg.isViewer(requester)))
                    {
                        sendSingleData(Response.page(page_id, image_data), requester);
                    }
                }
                else if (command.CompareTo("data_image_end") == 0)
                {
                    // an endline indicator
                    if (arglist.Count < 3) { sendSingleData(Response.tooFewParameters(), c); return; }

                    int page_id = Tools.toInt(arglist[1]);
                    int requester = Tools.toInt(arglist[2]);

                    pg = getPageAndVerifyView(c, page_id);
                    if ((pg != null) && (pg.isViewer(requester)))
                    {
                        // The end marker follows the same checks as the chunks, so a requester
                        // removed in between gets neither.
                        sendSingleData(Response.page_end(page_id), requester);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in a command is logged with its message only, and the client gets
                // no reply for that command.
                QUERY.logEx("incomingData() : " + ex.Message);
            }
        }

    
        /// <summary>
        /// Linear search of the current client list; returns null when no connected client has the
        /// id.
        /// </summary>
        public Client getClient(int id)
        {
            List<Client> uu = QUERY.getClientList();
            foreach (Client u in uu)
            {
                if (u.clientId == id)
                    return u;
            }
            return null;           
        }

        /// <summary>
        /// Drops send mutexes for clients not in users. Keys are gathered first, because removing
        /// from a Dictionary while enumerating it throws.
        /// </summary>
        public void cleanUserMutexList()
        {
            List<int> done = new List<int>();
            foreach (KeyValuePair<int, System.Threading.Mutex> pp in sendMutexes)
            {
                if (!users.Contains(pp.Key))
                    done.Add(pp.Key);
            }
            foreach (int ii in done)
            {
                sendMutexes.Remove(ii);
            }
        }

        /// <summary>
        /// Lazily creates one mutex per client id under a lock on the dictionary, so two threads
        /// asking for a new client get the same mutex.
        /// </summary>
        public System.Threading.Mutex getUserMutex(int client_id)
        {
            lock (sendMutexes)
            {
                System.Threading.Mutex m;
                if (!sendMutexes.TryGetValue(client_id, out m))
                {
                    m = new System.Threading.Mutex();
                    sendMutexes.Add(client_id, m);
                }
                return m;
            }
        }

        /// <summary>
        /// Exceptions from waiting are swallowed, so a send still goes ahead even if the mutex
        /// could not be taken.
        /// </summary>
        public void startSend(int client_id)
        {
            try
            {
                getUserMutex(client_id).WaitOne();
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// A release by a thread that does not own the mutex throws in .NET; that exception is
        /// swallowed here, so endSend never fails outward.
        /// </summary>
        public void endSend(int client_id)
        {
            try
            {
                getUserMutex(client_id).ReleaseMutex();
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Keyed by client id; entries are added by getUserMutex and removed by cleanUserMutexList
        /// when a client leaves.
        /// </summary>
        private Dictionary<int, System.Threading.Mutex> sendMutexes = new Dictionary<int, System.Threading.Mutex>();

        /// <summary>
        /// Stores each client's currently selected page, set by page_use and read by the drawing
        /// commands.
        /// </summary>
        private Users usersetup = new Users();
        private PageDict pages = new PageDict();
        /// <summary>
        /// Ids of clients that sent hi; it decides who appears in userlist and whether a close
        /// broadcast goes out on disconnect.
        /// </summary>
        private List<int> users = new List<int>();
        /// <summary>
        /// Guards users; the mutex is re-entrant for its owning thread, which userlist relies on
        /// while it also takes send mutexes.
        /// </summary>
        private System.Threading.Mutex userlock = new System.Threading.Mutex();

        public void sendData(string message, Client c)
        {
            QUERY.sendData(message, c.clientId);
        }
        public void sendData(string message, int client_id)
        {
            QUERY.sendData(message, client_id);
        }

        /// <summary>
        /// Wraps one message in the client's send mutex so it cannot land in the middle of a
        /// multi-part reply that another thread is sending to the same client.
        /// </summary>
        public void sendSingleData(string message, Client c)
        {
            startSend(c.clientId);
            sendData(message, c);
            endSend(c.clientId);
        }
        public void sendSingleData(string message, int client_id)
        {
            startSend(client_id);
            sendData(message, client_id);
            endSend(client_id);
        }

        /// <summary>
        /// Passes the WBD permission key with the message; open and close notices are delivered
        /// through this rather than by looping over users.
        /// </summary>
        public void broadcast(string message)
        {
            QUERY.serverBroadcast(message, "WBD");
        }
    }

}
