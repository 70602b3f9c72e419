/*
 * Records that a user is talking to a destination id and type, stamping time with
 * Environment.TickCount milliseconds; refresh restamps it and leaves new_entry as it was.
 */
using System;

namespace Quaravel.API
{
    public class TalkingState
    {
        public int time;
        public int user_id;
        public int dest_id;
        public int dest_type;
        public bool new_entry;
        
        public TalkingState(int user_id, int dest_id, int dest_type)
        {
            this.user_id = user_id;
            this.dest_id = dest_id;
            this.dest_type = dest_type;
            new_entry = true;
            refresh();
        }

        public void refresh()
        {
            time = System.Environment.TickCount;
        }
    }
}
