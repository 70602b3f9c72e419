using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Quaravel.Tools
{
    /// <summary>
    /// Provides a simple DES encryption option for stringing datas together.
    /// This will not work on network communications as it generates a random key on creation.
    /// </summary>
    public class EncryptionDES : Encryption
    {
        private TripleDES m_Enc = new TripleDESCryptoServiceProvider();
        private ICryptoTransform m_Encryptor = null;
        private ICryptoTransform m_Decryptor = null;

        /// <summary>
        /// Generate encryption.
        /// </summary>
        public EncryptionDES()
        {
            setKey(m_Key);
        }

        private string m_Key = Crypt.nonce(32); //new key as generated after creation

        /// <summary>
        /// Override getKey to use key as saved in encryption
        /// </summary>
        /// <returns>get the key (hex string)</returns>
        public override string getKey()
        {
            return m_Key;
        }

        /// <summary>
        /// Override setKey to generate a key based on the password rather than a direct byte array
        /// </summary>
        /// <param name="key">key (hex string)</param>
        public override void setKey(string key)
        {
            Rfc2898DeriveBytes k = new Rfc2898DeriveBytes(key, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            m_Enc.Key = k.GetBytes(16);
            m_Enc.IV = k.GetBytes(8);
            m_Key = key;
            if (m_Encryptor != null)
            {
                m_Encryptor.Dispose();
                m_Encryptor = null;
            }
            if (m_Decryptor != null)
            {
                m_Decryptor.Dispose();
                m_Decryptor = null;
            }
        }

        //encode the data and return encrypted data

        public override byte[] encode(byte[] data)
        {
            MemoryStream m = new MemoryStream();
            if (m_Encryptor == null || m_Encryptor.CanReuseTransform == false)
            {
                m_Encryptor = m_Enc.CreateEncryptor();
            }
            CryptoStream res = new CryptoStream(m, m_Encryptor, CryptoStreamMode.Write);
            res.Write(data, 0, data.Length);
            res.FlushFinalBlock();
            byte[] r = m.ToArray();
            res.Close();
            m.Close();
            if (m_Encryptor.CanReuseTransform == false)
            {
                m_Encryptor.Dispose();
                m_Encryptor = null;
            }
            return r;
        }

        //decode and return unencrypted data

        public override byte[] decode(byte[] data)
        {
            MemoryStream m = new MemoryStream(data);
            if (m_Decryptor == null || m_Decryptor.CanReuseTransform == false)
            {
                m_Decryptor = m_Enc.CreateDecryptor();
            }
            byte[] k = new byte[data.Length];
            CryptoStream res = new CryptoStream(m, m_Decryptor, CryptoStreamMode.Read);
            int total = 0, n;
            while (total < k.Length && (n = res.Read(k, total, k.Length - total)) > 0) total += n;
            System.Array.Resize(ref k, total);
            res.Close();
            m.Close();
            if (m_Decryptor.CanReuseTransform == false)
            {
                m_Decryptor.Dispose();
                m_Decryptor = null;
            }
            return k;
        }
    }
}
