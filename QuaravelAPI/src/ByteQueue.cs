/*
 * FIFO byte buffer shared by a writer and a reader; write, available and read each lock the same
 * queue, so calls from different threads don't interleave.
 */
using System;
using System.Collections.Generic;

namespace Quaravel.API
{
    public sealed class ByteQueue
    {
        private Queue<byte> m_Queue = new Queue<byte>();

        public void write(byte[] data, int len)
        {
            lock (m_Queue)
            {
                for (int i = 0; i < len; i++)
                    m_Queue.Enqueue(data[i]);
            }
        }

        public int available()
        {
            lock (m_Queue)
            {
                return m_Queue.Count;
            }
        }

        public void read(byte[] data, int len)
        {
            lock (m_Queue)
            {
                // A request beyond the queued count is cut down: with 3 bytes queued and len 5,
                // only data[0..2] are filled and the rest of data is left unchanged.
                if (m_Queue.Count < len)
                    len = m_Queue.Count;

                for (int i = 0; i < len; i++)
                {
                    data[i] = m_Queue.Dequeue();
                }
            }
        }
    }
}
