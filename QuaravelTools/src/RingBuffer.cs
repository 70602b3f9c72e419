/*
 * Stores bytes in a fixed-capacity circular array: push writes at the write index and pop reads at
 * the read index, and both wrap to zero at the array end. The size counter tells a full buffer
 * from an empty one, since the two indices are equal in both cases. find scans the unread bytes
 * for a pattern without consuming them. rollback moves the read index back so bytes already popped
 * can be read again.
 */
using System.Resources;
using System.Xml.Serialization;

namespace Quaravel.Tools
{
    public sealed class Ringbuffer
    {
        byte[] m_Buffer = null;
        int m_intWrite = 0;
        int m_intRead = 0;
        /// <summary>
        /// Count of unread bytes, from 0 up to the array length.
        /// </summary>
        int m_intSize = 0;

        public Ringbuffer(int size)
        {
            m_Buffer = new byte[size];
        }

        public void empty()
        {
            m_intWrite = 0;
            m_intRead = 0;
            m_intSize = 0;
        }

        public int find(byte[] ba)
        {
            if (ba.Length > m_Buffer.Length) return -1;

            // Only start positions that leave room for the whole pattern inside the unread bytes
            // are tried, and physical indices wrap past the array end.
            for (int i = 0; i < m_intSize-ba.Length+1; i++)
            {
                int index = m_intRead + i;
                if (index > m_Buffer.Length - 1) index -= m_Buffer.Length;

                if (ba[0] == m_Buffer[index])
                {
                    // Returns the offset just past the match, counted from the read index. With
                    // unread "abcd" and pattern "bc", i is 1 and the result is 3, the number of
                    // bytes to pop to consume through the match.
                    if (compare(ba, index)) return i + ba.Length;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns how many bytes were stored, which is less than len once the buffer fills.
        /// </summary>
        public int push(byte[] ba, int len)
        {
            for (int i = 0; i < len; i++)
            {
                bool success = push(ba[i]);
                if (!success)
                    return i;
            }

            return len;
        }

        public int pop(ref byte[] ba, int len)
        {
            int i = 0;
            while (len-- > 0)
            {
                byte b = 0;
                bool success = pop(ref b);
                if (!success)
                    return i;

                ba[i++] = b;
            }
            return i;
        }

        public bool push(byte b)
        {
            if (m_intSize == m_Buffer.Length)
                return false;

            m_Buffer[m_intWrite++] = b;
            if (m_intWrite == m_Buffer.Length)
                m_intWrite = 0;

            m_intSize++;
            return true;
        }

        public bool pop(ref byte b)
        {
            if (m_intSize <= 0)
                return false;

            b = m_Buffer[m_intRead++];
            if (m_intRead == m_Buffer.Length)
                m_intRead = 0;

            m_intSize--;
            return true;
        }

        public void rollback(int len)
        {
            if (len > m_Buffer.Length) return;

            // Undoes pops: the read index moves back len places, wrapping below zero, and the
            // count grows by len.
            m_intRead -= len;
            if (m_intRead < 0) m_intRead += m_Buffer.Length;
            m_intSize += len;
        }
        
        public int size()
        {
            return m_intSize;
        }

        private bool compare(byte[] ba, int index)
        {
            for (int i = 0; i < ba.Length; i++)
            {
                int j = index + i;
                if (j > m_Buffer.Length - 1) j -= m_Buffer.Length;
                
                if (ba[i] != m_Buffer[j]) return false;
            }

            return true;
        }
    }
}
