/*
 * Tracks one shared page: its owner, and lists of viewer, modifier and invited user ids. It relays
 * tool commands to everyone on the page. The constructor registers the page with a PageDict, which
 * assigns its id, and killPage notifies viewers and unregisters it. Each tool command builds a
 * response string and hands it to sendToViewers, which skips the sending user. Backdrop data
 * arrives in chunks through addBackdropData until endBackdropData. Clients that ask for it are
 * queued by addBackdropRequest and served by handleBackdropRequests, which gives each client its
 * own thread that streams a snapshot of the chunks and then an end marker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Quaravel.API;

namespace Quaravel.ServerPlugin.Whiteboard
{
    public class Page
    {
        /// <summary>
        /// Assigned by PageDict.addPage in the constructor; it is the key under which the
        /// dictionary stores this page.
        /// </summary>
        private int id;
        /// <summary>
        /// The owner is not stored in viewers, but isViewer and mayUserModify accept it, and
        /// sendToViewers messages it separately.
        /// </summary>
        private int user_origin;
        private Whiteboard wb;
        /// <summary>
        /// Each list is locked on itself; viewers and modifiers accept duplicate ids, while invite
        /// rejects a repeated id.
        /// </summary>
        private List<int> viewers = new List<int>();
        private List<int> modifiers = new List<int>();
        private List<int> invitations = new List<int>();
        private PageDict pagedict;

        public Page(Whiteboard wb, PageDict pd, int user_id)
        {
            this.wb = wb;
            this.user_origin = user_id;
            this.pagedict = pd;
            // Registration is the last step, so every field is set before the page can be found
            // through the dictionary.
            id = pagedict.addPage(this);
        }

        public void killPage()
        {
            // Only listed viewers get the deletion notice; the owner, who is not in viewers, is
            // not messaged here.
            foreach (int c in viewers)
            {
                wb.sendSingleData(Response.pageDeleted(id), c);
            }
            // After removal, findPage returns null for this id, and generateID may hand the id to
            // a new page.
            pagedict.removePage(this);
        }

        public void invite(int user_id)
        {
            lock (invitations)
            {
                // The check and the add share one lock, so two concurrent invites cannot both add
                // the same id.
                if (invitations.Contains(user_id)) return;
                invitations.Add(user_id);
            }
        }

        public void removeInvitation(int user_id)
        {
            lock (invitations)
            {
                // List.Remove deletes only the first matching entry and does nothing if the id is
                // absent.
                invitations.Remove(user_id);
            }
        }

        public bool isInvited(int user_id)
        {
            lock (invitations)
            {
                return invitations.Contains(user_id);
            }
        }

        public void addViewer(int user_id)
        {
            lock (viewers)
            {
                viewers.Add(user_id);
            }
            // Passing 0 as the sender excludes only a user with id 0, so the new viewer also
            // receives the join notice.
            this.sendToViewers(0, Response.userJoined(user_id, this.id));
        }

        public void removeViewer(int user_id)
        {
            lock (viewers)
            {
                viewers.Remove(user_id);
            }
            // The user is removed before the broadcast, so the leaver gets no userLeft notice,
            // while the owner and the remaining viewers do.
            this.sendToViewers(0, Response.userLeft(user_id, this.id));
        }

        public bool isViewer(int user_id)
        {
            // The owner counts as a viewer without being in the list.
            if (this.user_origin == user_id) return true;
            lock (viewers)
            {
                return viewers.Contains(user_id);
            }
        }

        public int getID()
        {
            return id;
        }

        public int getOwner()
        {
            return user_origin;
        }

        public void addModifier(int user_id)
        {
            lock (modifiers)
            {
                modifiers.Add(user_id);
            }
            // The grant notice goes to the owner and to the viewers; a modifier who is not a
            // viewer receives none.
            this.sendToViewers(0, Response.modifyGranted(user_id, this.id));
        }

        public void removeModifier(int user_id)
        {
            lock (modifiers)
            {
                modifiers.Remove(user_id);
            }
            this.sendToViewers(0, Response.modifyRevoked(user_id, this.id));
        }

        public bool mayUserModify(int user_id)
        {
            // Viewer status alone does not allow modifying; only the owner or a listed modifier
            // does.
            if (user_id == this.user_origin) return true;
            if (modifiers.Contains(user_id)) return true;
            return false;
        }

        public void sendToViewers(int from_user_id, String msg)
        {
            // The owner is messaged apart because it is not in viewers; the sender is skipped so
            // its own command is not echoed back.
            if (from_user_id != this.user_origin) wb.sendSingleData(msg, this.user_origin);
            lock (viewers)
            {
                foreach (int c in viewers)
                {
                    // Sending happens while the viewers lock is held, so addViewer and
                    // removeViewer wait until the broadcast ends.
                    if (from_user_id != c) wb.sendSingleData(msg, c);
                }
            }
        }

        #region commands

        public class Point
        {
            public int X;
            public int Y;
            public Point() { }
            public Point(int x, int y) { X = x; Y = y; }
        }

        public class PointF
        {
            public float X;
            public float Y;
            public PointF() { }
            public PointF(float x, float y) { X = x; Y = y; }
        }

        public void commandPen(Client c, float x, float y, float x2, float y2, int col)
        {
            // Every tool command follows this pattern: the response carries this page's id and the
            // sender's id and goes to everyone on the page except the sender.
            String msg = Response.tool_pen(this.id, c.clientId, x, y, x2, y2, col);
            sendToViewers(c.clientId, msg);
        }

        public void commandEraser(Client c, float x, float y, float x2, float y2)
        {
            String msg = Response.tool_ers(this.id, c.clientId, x, y, x2, y2);
            sendToViewers(c.clientId, msg);
        }

        public void commandLine(Client c, float x, float y, float x2, float y2, int col)
        {
            String msg = Response.tool_lin(this.id, c.clientId, x, y, x2, y2, col);
            sendToViewers(c.clientId, msg);
        }

        public void commandRect(Client c, float x, float y, float x2, float y2, int col)
        {
            String msg = Response.tool_rec(this.id, c.clientId, x, y, x2, y2, col);
            sendToViewers(c.clientId, msg);
        }

        public void commandRectFilled(Client c, float x, float y, float x2, float y2, int col)
        {
            String msg = Response.tool_recf(this.id, c.clientId, x, y, x2, y2, col);
            sendToViewers(c.clientId, msg);
        }

        public void commandCircle(Client c, float x, float y, float x2, float y2, int col)
        {
            String msg = Response.tool_crc(this.id, c.clientId, x, y, x2, y2, col);
            sendToViewers(c.clientId, msg);
        }

        public void commandCircleFilled(Client c, float x, float y, float x2, float y2, int col)
        {
            String msg = Response.tool_crcf(this.id, c.clientId, x, y, x2, y2, col);
            sendToViewers(c.clientId, msg);
        }

        public void commandText(Client c, float x, float y, String text, String font, int size, bool bold, bool italic, int col)
        {
            String msg = Response.tool_text(this.id, c.clientId, x, y, text, font, size, bold, italic, col);
            sendToViewers(c.clientId, msg);
        }

        public void commandBackdrop(Client c, String filename, String md5hash)
        {
            // A new backdrop is refused while chunks are still arriving, so the upload in progress
            // is not wiped.
            if (backdrop_receiving) return;
            backdrop_user = c.clientId;
            backdrop_filename = filename;
            backdrop_md5hash = md5hash;
            // Pending requests and stored chunks from the previous backdrop are dropped, so later
            // requests wait for the new upload.
            this.backdrop_requests.Clear();

            lock (backdrop_data)
            {
                backdrop_data.Clear();
            }

            String msg = Response.tool_backdrop(this.id, filename, md5hash);
            sendToViewers(c.clientId, msg);
        }

        public void commandBackdropClear(Client c)
        {
            lock (backdrop_data)
            {
                backdrop_data.Clear();
            }
            // Only the data is dropped; backdrop_user stays set, so hasBackdrop still returns
            // true.
            String msg = Response.tool_backdropclear(this.id);
            sendToViewers(c.clientId, msg);
        }

        public void commandClear(Client c)
        {
            String msg = Response.tool_clear(this.id);
            sendToViewers(c.clientId, msg);
        }

        #endregion

        #region backdrops

        /// <summary>
        /// Zero means no backdrop has been announced; hasBackdrop and addBackdropRequest test for
        /// it.
        /// </summary>
        private int backdrop_user = 0;
        private List<String> backdrop_data = new List<String>();
        private String backdrop_filename = "";
        private String backdrop_md5hash = "";
        /// <summary>
        /// Set by the first addBackdropData chunk and cleared by endBackdropData.
        /// </summary>
        private bool backdrop_receiving = false;
        private List<int> backdrop_requests = new List<int>();

        public bool hasBackdrop()
        {
            if (backdrop_user == 0) return false;
            return true;
        }

        public bool hasBackdropData()
        {
            // Data counts as available only once the upload is complete; two chunks added without
            // endBackdropData still return false.
            if (backdrop_data.Count > 0 && !backdrop_receiving) return true;
            return false;
        }

        public void addBackdropData(String data)
        {
            // The first chunk of an upload discards the earlier chunks, and later chunks append
            // until endBackdropData.
            if (!backdrop_receiving)
            {
                backdrop_data.Clear();
                backdrop_receiving = true;
            }

            backdrop_data.Add(data);
        }

        public void endBackdropData()
        {
            backdrop_receiving = false;
        }

        public int getBackdropUser()
        {
            return backdrop_user;
        }

        public bool addBackdropRequest(Client c)
        {
            bool b = false;
            if (backdrop_user == 0) return false;
            // True only when the queue was empty before this request; three clients asking in turn
            // get true, false, false.
            if (backdrop_requests.Count == 0) b = true;
            lock (backdrop_requests)
            {
                backdrop_requests.Add(c.clientId);
            }
            return b;
        }

        public void handleBackdropRequests()
        {
            List<int> clients = null;
            lock (backdrop_requests)
            {
                // Copying and clearing under one lock means a request arriving during sending is
                // kept for the next call, not lost or served twice.
                clients = new List<int>(backdrop_requests);
                backdrop_requests.Clear();
            }

            foreach (int i in clients)
            {
                Client c = wb.getClient(i);
                // Ids for which getClient returns null are skipped and are already gone from the
                // queue.
                if (c != null) sendBackdropData(c);
            }
        }

        public void sendBackdropCommand(Client c)
        {
            // Only the announcement with the stored filename and hash goes to this client; the
            // chunks are sent by sendBackdropData.
            String msg = Response.tool_backdrop(this.id, backdrop_filename, backdrop_md5hash);
            wb.sendSingleData(msg, c.clientId); 
        }

        public void sendBackdropData(Client c)
        {
            // Each client gets a new thread, so streaming a large backdrop does not hold up the
            // caller.
            Thread t = new Thread(new ParameterizedThreadStart(sendBackdropThread));
            t.Start(c);
        }

        public void sendBackdropThread(object arg)
        {
            // Any exception stops the transfer and is swallowed, so the remaining chunks and the
            // end marker are not sent.
            try
            {
                Client c = arg as Client;
                List<String> data = null;
                lock (backdrop_data)
                {
                    // The snapshot keeps a concurrent clear or new upload from changing the list
                    // during iteration.
                    data = new List<String>(backdrop_data);
                }
                foreach (String s in data)
                {
                    try
                    {
                        // Each chunk has its own startSend and endSend pair, with endSend in
                        // finally so it runs even when sendData throws.
                        wb.startSend(c.clientId);
                        wb.sendData(Response.backdrop(this.id, s), c);
                    }
                    finally
                    {
                        wb.endSend(c.clientId);
                    }
                }
                try
                {
                    wb.startSend(c.clientId);
                    // The end marker follows the last chunk, and it is still sent when the
                    // snapshot is empty.
                    wb.sendData(Response.backdrop_end(this.id), c);
                }
                finally
                {
                    wb.endSend(c.clientId);
                }

            }
            catch
            {
            }
        }
        #endregion
    }
}
