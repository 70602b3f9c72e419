using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Cryptography;

namespace Quaravel.Tools
{
    /// <summary>
    /// Provides several cryptographic functions.
    /// </summary>
    /// <example>
    /// <para>Class can be used as follows, here MD5, SHA1, and SHA256 are generated, nonce also produces some string</para>
    /// <code lang="cs" title="Crypt usage">
    /// string hash;
    /// hash = Crypt.md5("string " + Crypt.nonce(32));
    /// hash = Crypt.sha1("string " + Crypt.nonce(32));
    /// hash = Crypt.sha256("string " + Crypt.nonce(32));
    /// </code>
    /// </example>
    public sealed class Crypt
    {
        /// <summary>
        /// Creates a hashed MD5 string from a given string.
        /// </summary>
        /// <param name="data">String to calculate hash from.</param>
        /// <returns>Hashed string</returns>
        public static string md5(string data)
        {
            // Characters outside ASCII become '?' before hashing, so strings differing only in
            // such characters hash the same. The result is 32 lowercase hex characters.
            byte[] asciifiedString = ASCIIEncoding.ASCII.GetBytes(data); // Convert string to ascii byte array
            MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(asciifiedString);               // Create hash from byte array
            return toHex(hash);                                 // Convert hash to hex string
        }

        /// <summary>
        /// Creates a hashed SHA1 string from a given string.
        /// </summary>
        /// <param name="data">String to calculate hash from.</param>
        /// <returns>Hashed string</returns>
        public static string sha1(string data)
        {
            // Uses the same ASCII reduction as md5. The 20-byte SHA-1 digest becomes 40 hex
            // characters.
            byte[] asciifiedString = ASCIIEncoding.ASCII.GetBytes(data); // Convert string to ascii byte array
            SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            byte[] hash = sha1.ComputeHash(asciifiedString);              // Create hash from byte array
            return toHex(hash);                                 // Convert hash to hex string
        }

        /// <summary>
        /// Creates a hashed SHA256 string from a given string.
        /// </summary>
        /// <param name="data">String to calculate hash from.</param>
        /// <returns>Hashed string</returns>
        public static string sha256(string data)
        {
            // Uses the same ASCII reduction as md5. The 32-byte digest becomes 64 hex characters.
            byte[] asciifiedString = ASCIIEncoding.ASCII.GetBytes(data); // Convert string to ascii byte array
            SHA256Managed sha256 = new System.Security.Cryptography.SHA256Managed();
            byte[] hash = sha256.ComputeHash(asciifiedString);            // Create hash from byte array
            return toHex(hash);                                 // Convert hash to hex string
        }

        /// <summary>
        /// Creates a MD5 hash from a given string.
        /// </summary>
        /// <param name="data">String to calculate hash from.</param>
        /// <returns>Hash bytes</returns>
        public static byte[] md5Binary(string data)
        {
            // Returns the raw 16-byte digest. md5 of the same input equals toHex of this result.
            byte[] asciifiedString = ASCIIEncoding.ASCII.GetBytes(data); // Convert string to ascii byte array
            MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            return md5.ComputeHash(asciifiedString);                      // Create hash from byte array and return
        }

        /// <summary>
        /// Creates a SHA1 hash from a given string.
        /// </summary>
        /// <param name="data">String to calculate hash from.</param>
        /// <returns>Hash bytes</returns>
        public static byte[] sha1Binary(string data)
        {
            // Raw 20-byte digest of the ASCII-reduced string.
            byte[] asciifiedString = ASCIIEncoding.ASCII.GetBytes(data); // Convert string to ascii byte array
            SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            return sha1.ComputeHash(asciifiedString);                     // Create hash from byte array and return
        }

        /// <summary>
        /// Creates a SHA256 hash from a given string.
        /// </summary>
        /// <param name="data">String to calculate hash from.</param>
        /// <returns>Hash bytes</returns>
        public static byte[] sha256Binary(string data)
        {
            // Raw 32-byte digest of the ASCII-reduced string.
            byte[] asciifiedString = ASCIIEncoding.ASCII.GetBytes(data); // Convert string to ascii byte array
            SHA256Managed sha256 = new System.Security.Cryptography.SHA256Managed();
            return sha256.ComputeHash(asciifiedString);                   // Create hash from byte array and return
        }

        /// <summary>
        /// Converts a byte array into a hex string.
        /// </summary>
        /// <param name="data">Byte array</param>
        /// <returns>Hex string</returns>
        public static string toHex(byte[] data)
        {
            string s = "";
            // "x" alone drops a leading zero, so PadLeft keeps every byte at two characters: 0x0a
            // gives "0a", not "a". An empty array gives "".
            for (int i = 0; i < data.Length; i++) s += data[i].ToString("x").PadLeft(2, '0');
            return s;
        }

        /// <summary>
        /// Creates a random nonce string with specified length.
        /// </summary>
        /// <param name="len">Target length in bytes</param>
        /// <returns>Hex encoded random string</returns>
        public static string nonce(int len)
        {
            string s = "";
            // len counts random bytes, so the string is twice as long: nonce(32) gives 64 hex
            // characters. A negative len is clamped to 0 and yields "".
            byte[] random = randomKey(Math.Max(len, 0));
            for (int i = 0; i < random.Length; i++)
            {
                s += random[i].ToString("x").PadLeft(2, '0');
            }
            return s;
        }

        /// <summary>
        /// Creates a random byte array with specified length
        /// </summary>
        /// <param name="len">Length in bytes</param>
        /// <returns>Random byte array</returns>
        public static byte[] randomKey(int len)
        {
            // A negative len throws here, since array sizes cannot be negative. The bytes come
            // from the cryptographic generator, not System.Random.
            byte[] s = new byte[len];
            using (RandomNumberGenerator random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(s);
            }
            return s;
        }

        /// <summary>
        /// Converts a byte array to a hex string
        /// </summary>
        /// <param name="key">the array to convert</param>
        /// <returns>the hex string</returns>
        public static string keyToHex(byte[] key)
        {
            // Output matches toHex, and the capacity is exactly two characters per byte.
            StringBuilder hex = new StringBuilder(key.Length * 2);
            for (int i = 0; i < key.Length; i++)
            {
                hex.Append(key[i].ToString("x").PadLeft(2, '0'));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Convert a hex string to a byte array
        /// </summary>
        /// <param name="hex">the string to convert</param>
        /// <returns>the byte array</returns>
        public static byte[] keyFromHex(string hex)
        {
            // Each pair of characters becomes one byte. An odd trailing character is ignored, so
            // "abc" gives the single byte 0xab.
            int numChars = hex.Length >> 1;
            byte[] bytes = new byte[numChars];
            for (int i = 0; i < numChars; i++)
            {
                // A pair that is not valid hex leaves temp at 0, so that byte becomes 0 and no
                // error is raised.
                int.TryParse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out int temp);
                bytes[i] = (byte)temp;
            }
            return bytes;
        }

        /// <summary>
        /// Create the keys for signature verification
        /// </summary>
        /// <param name="key_private">the private key XML string</param>
        /// <param name="key_pub">the public key XML string</param>
        public static void signatureKeys(out string key_private, out string key_pub)
        {
            // Each call generates a new key pair. The private XML includes the public parameters,
            // while the public XML omits the private ones.
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            key_private = dsa.ToXmlString(true); //private
            key_pub = dsa.ToXmlString(false); // public
        }

        /// <summary>
        /// Create the DSA signature based on a private key XML string
        /// </summary>
        /// <param name="key_private">the private key XML</param>
        /// <param name="hash">the hashed data to sign</param>
        /// <param name="algorithm">the algorithm to use for signing. Has to match the hash algorithm</param>
        /// <returns>the signature</returns>
        public static byte[] signatureCreate(string key_private, byte[] hash, string algorithm)
        {
            // The freshly constructed provider's own key is replaced by the one in key_private.
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            dsa.FromXmlString(key_private);
            DSASignatureFormatter osig = new DSASignatureFormatter(dsa);
            osig.SetHashAlgorithm(algorithm);
            return osig.CreateSignature(hash);
        }

        /// <summary>
        /// Verifies a DSA signature based on a public key XML string
        /// </summary>
        /// <param name="key_pub">the public key XML</param>
        /// <param name="signature">the signature</param>
        /// <param name="hash">the hashed data that was signed</param>
        /// <returns>returns true on verification success</returns>
        public static bool signatureVerify(string key_pub, byte[] signature, byte[] hash)
        {
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            dsa.FromXmlString(key_pub);
            // No hash algorithm is set on the deformatter, so the signature and hash must fit its
            // default algorithm.
            DSASignatureDeformatter dsig = new DSASignatureDeformatter(dsa);
            return dsig.VerifySignature(hash, signature);
        }
    }
}
