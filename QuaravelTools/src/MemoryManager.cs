/*
 * Pools byte arrays by exact length: allocate pops a previously freed array of that size or
 * creates a new one, and free pushes an array back onto the stack for its length. The dictionary
 * lock guards creation of the per-size stacks, and each stack has its own lock for push and pop.
 */
using System.Collections.Generic;

namespace Quaravel.Tools
{
    public class MemoryManager
    {
        private static Dictionary<int, Stack<byte[]>> m_Blocks = new Dictionary<int, Stack<byte[]>>();

        private static Stack<byte[]> getList(int size)
        {
            lock (m_Blocks)
            {
                // A stack is created the first time a size is seen, whether by allocate or by
                // free.
                if (m_Blocks.ContainsKey(size)) return m_Blocks[size];
                Stack<byte[]> list = new Stack<byte[]>();
                m_Blocks.Add(size, list);
                return list;
            }
        }

        public static byte[] allocate(int size)
        {
            Stack<byte[]> list = getList(size);
            lock (list)
            {
                // A reused array keeps whatever contents it had when it was freed.
                if (list.Count > 0) return list.Pop();
                else return new byte[size];
            }
        }

        public static void free(byte[] data)
        {
            // data.Length is read before any lock is taken, so a null array throws here.
            Stack<byte[]> list = getList(data.Length);
            lock (list)
            {
                list.Push(data);
            }
        }
    }
}
