/*
 * Declares native entry points that read and write fields of a package identified by a ulong
 * handle. The fields cover payload data, frame, type, length, encryption, and audio values such as
 * run number, source, destinations, codec and quality. setMessage and getMessage build on
 * package_setData and package_getData to carry a text message as UTF-8. Package handles come from
 * the native side, for example from PackageProcessor.allocPackage or nextPackage, and NativeAES
 * passes its own cipher handles as the crypt argument.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Quaravel.Tools
{
    public class NPackage
    {
        /// <summary>
        /// The crypt argument is a native cipher handle such as those NativeAES creates with
        /// crypt_aes_create.
        /// </summary>
        [DllImport("libsvserver")]
        public static extern void package_encrypt(ulong p, ulong crypt);

        [DllImport("libsvserver")]
        public static extern void package_decrypt(ulong p, ulong crypt);

        [DllImport("libsvserver")]
        public static extern void package_clearEncrypted(ulong p);

        [DllImport("libsvserver")]
        public static extern void package_setData(ulong p, byte[] data, UInt32 length);

        /// <summary>
        /// length is passed by reference, so the native side writes back the number of bytes it
        /// placed in data.
        /// </summary>
        [DllImport("libsvserver")]
        public static extern void package_getData(ulong p, byte[] data, ref UInt32 length);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getLength(ulong p);

        [DllImport("libsvserver")]
        public static extern void package_setLength(ulong p, UInt32 length);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getType(ulong p);

        [DllImport("libsvserver")]
        public static extern void package_setType(ulong p, UInt32 t);

        [DllImport("libsvserver")]
        public static extern void package_getFrame(ulong p, byte[] data, ref UInt32 length);

        [DllImport("libsvserver")]
        public static extern void package_setFrame(ulong p, byte[] data, UInt32 len);

        [DllImport("libsvserver")]
        public static extern void package_setAudioRunNumber(ulong p, UInt32 nr);

        [DllImport("libsvserver")]
        public static extern void package_setAudioSource(ulong p, UInt32 id);

        [DllImport("libsvserver")]
        public static extern void package_setAudioDestCount(ulong p, UInt32 count);

        /// <summary>
        /// Destination id and type are set per index, alongside the count given to
        /// package_setAudioDestCount.
        /// </summary>
        [DllImport("libsvserver")]
        public static extern void package_setAudioDest(ulong p, UInt32 index, UInt32 id);

        [DllImport("libsvserver")]
        public static extern void package_setAudioDestType(ulong p, UInt32 index, UInt32 t);

        [DllImport("libsvserver")]
        public static extern void package_setAudioCodec(ulong p, UInt32 id);

        [DllImport("libsvserver")]
        public static extern void package_setAudioQuality(ulong p, UInt32 q);

        [DllImport("libsvserver")]
        public static extern void package_setAudioData(ulong p, byte[] data, UInt32 len);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioRunNumber(ulong p);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioSource(ulong p);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioDestCount(ulong p);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioDest(ulong p, UInt32 index);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioDestType(ulong p, UInt32 index);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioCodec(ulong p);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioQuality(ulong p);

        [DllImport("libsvserver")]
        public static extern UInt32 package_getAudioData(ulong p, byte[] data);

        public static void setMessage(ulong p, String msg)
        {
            // The message is sent as its UTF-8 bytes with no terminator added, and the byte count
            // is passed as the length.
            byte[] buffer = Encoding.UTF8.GetBytes(msg);
            NPackage.package_setData(p, buffer, (uint)buffer.Length);
        }

        public static String getMessage(ulong p)
        {
            // The receive buffer is fixed at 4096 bytes. length starts at 0 and is read back after
            // the call as the number of bytes to decode.
            byte[] incoming = new byte[4096];
            uint length = 0;
            NPackage.package_getData(p, incoming, ref length);

            String s = Encoding.UTF8.GetString(incoming, 0, (int)length);
            // The text ends at the first NUL, CR or LF, so "HELLO\r\nX" returns "HELLO". Any
            // earlier character below 32 or above 127, such as a tab or "é", makes the whole
            // result null; 127 itself passes.
            for (int a = 0; a < s.Length; a++)
            {
                char c = s[a];
                if (c == '\0' || c == '\r' || c == '\n')
                {
                    return s.Substring(0, a);
                }
                if (c < 32 || c > 127)
                {
                    return null;
                }
            }
            return s;
        }

    }
}
