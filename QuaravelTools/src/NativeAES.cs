/*
 * Keeps two native AES cipher handles that share one 16-byte key, one for encryption and one for
 * decryption. Each handle has its own lock, so an encode and a decode can run at the same time
 * without sharing a handle. The constructor creates both handles and loads the key, setKey
 * replaces the key on both, and the finalizer destroys them. encode and decode pass a package
 * handle and the matching cipher handle to the native package functions.
 */
using System;
using System.Runtime.InteropServices;

namespace Quaravel.Tools
{
    public class NativeAES
    {
        /// <summary>
        /// Both sizes are in bits; a 128-bit key is the 16 bytes that setKey requires.
        /// </summary>
        private const int KEYLENGTH = 128;
        private const int BLOCKLENGTH = 128;

        private ulong m_HandleEnc = 0;
        private ulong m_HandleDec = 0;

        [DllImport("libsvserver")]
        public static extern ulong crypt_aes_create(int keylength, int blocklength);

        [DllImport("libsvserver")]
        public static extern void crypt_aes_destroy(ulong handle);

        [DllImport("libsvserver")]
        public static extern void crypt_aes_setEncryptKey(ulong handle, byte[] key);

        [DllImport("libsvserver")]
        public static extern void crypt_aes_setDecryptKey(ulong handle, byte[] key);

        [DllImport("libsvserver")]
        public static extern int crypt_aes_encrypt(ulong handle, byte[] datain, byte[] dataout, int length);

        [DllImport("libsvserver")]
        public static extern int crypt_aes_decrypt(ulong handle, byte[] datain, byte[] dataout, int length);

        object m_EncryptLock = "ENC";
        object m_DecryptLock = "DEC";
        /// <summary>
        /// Field initializers run before the constructor body, so m_Key already holds a key when
        /// both handles are created.
        /// </summary>
        byte[] m_Key = Crypt.randomKey(16);

        public NativeAES()
        {
            lock (m_DecryptLock)
            {
                m_HandleDec = crypt_aes_create(KEYLENGTH, BLOCKLENGTH);
                crypt_aes_setDecryptKey(m_HandleDec, m_Key);
            }
            lock (m_EncryptLock)
            {
                m_HandleEnc = crypt_aes_create(KEYLENGTH, BLOCKLENGTH);
                crypt_aes_setEncryptKey(m_HandleEnc, m_Key);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected; the class has no other path
        /// that releases the native handles.
        /// </summary>
        ~NativeAES()
        {
            lock (m_EncryptLock)
            {
                crypt_aes_destroy(m_HandleEnc);
            }
            lock (m_DecryptLock)
            {
                crypt_aes_destroy(m_HandleDec);
            }
        }

        public String getKey()
        {
            // The key is passed in and out as text through Crypt.keyToHex and Crypt.keyFromHex.
            return Crypt.keyToHex(m_Key);
        }

        public void setKey(String key)
        {
            // m_Key is assigned before the length check, so getKey returns the parsed value even
            // when it is not 16 bytes long. In that case the native handles keep the previous key.
            m_Key = Crypt.keyFromHex(key);
            if (m_Key.Length == 16)
            {
                lock (m_DecryptLock)
                {
                    crypt_aes_setDecryptKey(m_HandleDec, m_Key);
                }
                lock (m_EncryptLock)
                {
                    crypt_aes_setEncryptKey(m_HandleEnc, m_Key);
                }
            }
        }

        public void decode(ulong package)
        {
            lock (m_DecryptLock)
            {
                NPackage.package_decrypt(package, m_HandleDec);
            }
        }
        public void encode(ulong package)
        {
            lock (m_EncryptLock)
            {
                NPackage.package_encrypt(package, m_HandleEnc);
            }
        }
    }
}
