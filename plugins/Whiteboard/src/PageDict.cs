/*
 * Keeps the live pages keyed by small integer ids, assigns those ids and looks pages up, with
 * every dictionary access done under a lock on it. Pages call addPage from their constructor and
 * removePage from killPage. userLeft deletes the pages a user owns and removes the user as a
 * viewer from the other pages.
 */
using System.Collections.Generic;

namespace Quaravel.ServerPlugin.Whiteboard
{
    public class PageDict
    {
        private Dictionary<int, Page> pages = new Dictionary<int,Page>();

        public PageDict()
        {
        }

        public void userLeft(int user_id)
        {
            lock (pages)
            {
                // A copy is iterated because killPage calls removePage, which changes the
                // dictionary during the loop. The lock is reentrant, so removePage's lock on the
                // same thread does not block.
                foreach (Page p in new List<Page>(pages.Values))
                {
                    if (p.getOwner() == user_id)
                    {
                        p.killPage();
                    }
                    else if (p.isViewer(user_id))
                    {
                        // The owner case is tested first because isViewer also returns true for
                        // the owner.
                        p.removeViewer(user_id);
                    }
                }
            }
        }

        public int getUserPageCount(int user_id)
        {
            int count = 0;
            lock (pages)
            {
                foreach (KeyValuePair<int, Page> pair in pages)
                {
                    Page p = pair.Value;
                    if (p.getOwner() == user_id) count++;
                }
            }
            return count;
        }

        public Page findPage(int page_id)
        {
            Page p = null;
            // Reads under the lock, so it cannot overlap addPage and removePage.
            lock (pages)
            {
                if (pages.TryGetValue(page_id, out p)) return p;
            }
            return null;
        }

        /// <summary>
        /// Returns the lowest unused positive id: with ids 1, 2 and 4 taken it returns 3. The
        /// caller must hold the lock.
        /// </summary>
        private int generateID()
        {
            Page p = null;
            int i = 1;
            while (true)
            {
                if (!pages.TryGetValue(i, out p)) return i;
                i++;
            }
        }

        public int addPage(Page p)
        {
            lock (pages)
            {
                int id = generateID();
                pages.Add(id, p);
                return id;
            }
        }

        public void removePage(Page p)
        {
            lock (pages)
            {
                pages.Remove(p.getID());
            }
        }
    }
}
