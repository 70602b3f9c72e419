/*
 * Wraps a native package processor handle. Raw bytes are fed in with incoming, parsed packages are
 * taken out as handles with nextPackage, and package handles are handed back with freePackage.
 * allocPackage creates a package of a given length through the same processor, and the finalizer
 * deletes the native processor.
 */
using System;
using System.Runtime.InteropServices;

namespace Quaravel.Tools
{
    public class PackageProcessor
    {
        [DllImport("libsvserver")]
        private static extern ulong pproc_create();

        [DllImport("libsvserver")]
        private static extern void pproc_delete(ulong pp);

        [DllImport("libsvserver")]
        private static extern void pproc_incoming(ulong pp, byte[] incoming, UInt32 length);

        [DllImport("libsvserver")]
        private static extern ulong pproc_nextPackage(ulong pp);

        [DllImport("libsvserver")]
        private static extern void pproc_freePackage(ulong pp, ulong pack);

        [DllImport("libsvserver")]
        private static extern ulong pproc_allocPackage(ulong pp, UInt32 length);

        /// <summary>
        /// Holds the raw native handle; it is set to 0 after deletion, so the finalizer never
        /// deletes it twice.
        /// </summary>
        public ulong m_Handle = 0;

        public PackageProcessor()
        {
            m_Handle = pproc_create();
        }

        ~PackageProcessor()
        {
            if (m_Handle != 0)
            {
                pproc_delete(m_Handle);
                m_Handle = 0;
            }
        }

        public void incoming(byte[] incoming, int length)
        {
            // The int length is passed as an unsigned count alongside the buffer, so the array may
            // be larger than the received data.
            pproc_incoming(m_Handle, incoming, (uint)length);
        }

        public ulong nextPackage()
        {
            return pproc_nextPackage(m_Handle);
        }

        public void freePackage(ulong pack)
        {
            // Package handles go back through m_Handle to the same processor that produced them.
            pproc_freePackage(m_Handle, pack);
        }

        public ulong allocPackage(int length)
        {
            return pproc_allocPackage(m_Handle, (uint)length);
        }
    }
}
