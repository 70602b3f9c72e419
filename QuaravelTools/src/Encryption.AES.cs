using System;
using System.Runtime.InteropServices;

namespace Quaravel.Tools
{
	/// <summary>
	/// Provides an aes encryption option by using the native library.
	/// Can be used with keys from 128, 192 and 256 bit as documented.
	/// As the keys are way to large for normal packages currently use only 128 bit keys
	/// </summary>
	public class EncryptionAES : Encryption
	{
		/// <summary>
		/// Both sizes are in bits. A 128-bit key matches the 16-byte m_Key used below.
		/// </summary>
		private const int KEYLENGTH = 128;
		private const int BLOCKLENGTH = 128;

		/// <summary>
		/// Uses our visual c++ library for aes encoding and decoding
		/// </summary>
		/// <param name="keylength">an integer specifying the number of bits in userKey (128, 192 or 256)</param>
		/// <param name="blocklength">an integer representing the number of bits to be encrypted or decrypted. bits must be a multiple of eight</param>
		/// <returns>a handle for the aes library. Use this for all instant methods</returns>
		[DllImport("libsvclient")]
		public static extern long crypt_aes_create(int keylength, int blocklength);

		[DllImport("libsvclient")]
		public static extern void crypt_aes_destroy(long handle);

		[DllImport("libsvclient")]
		public static extern void crypt_aes_setEncryptKey(long handle, byte[] key);

		[DllImport("libsvclient")]
		public static extern void crypt_aes_setDecryptKey(long handle, byte[] key);

		[DllImport("libsvclient")]
		public static extern int crypt_aes_encrypt(long handle, byte[] datain, byte[] dataout, int length);

		[DllImport("libsvclient")]
		public static extern int crypt_aes_decrypt(long handle, byte[] datain, byte[] dataout, int length);
		//---- private members

		//interne Zuordnung fuer diese Komponente
		long m_HandleEnc;
		/// <summary>
		/// Separate handles hold the encryption and decryption keys so each can be set
		/// independently. Within this class they are released only by the finalizer.
		/// </summary>
		long m_HandleDec;
		//der aktuelle Schluessel
		byte[] m_Key = Crypt.randomKey(16);

		/// <summary>
		/// Starts with a random 16-byte key so encode and decode work before setKey. Peers exchange
		/// the key through getKey and setKey.
		/// </summary>
		public EncryptionAES()
		{
			m_HandleEnc = crypt_aes_create(128, 128);
			m_HandleDec = crypt_aes_create(128, 128);
			crypt_aes_setEncryptKey(m_HandleEnc, m_Key);
			crypt_aes_setDecryptKey(m_HandleDec, m_Key);
		}
		//cleanup function is triggered by gc
		~EncryptionAES()
		{
			crypt_aes_destroy(m_HandleEnc);
			crypt_aes_destroy(m_HandleDec);
		}

		//---- functions
		//override the getKey to use the inherited hex interface
		public override string getKey()
		{
			return Crypt.keyToHex(m_Key);
		}

		//override the setKey to use the inherited hex interface
		public override void setKey(string key)
		{
			m_Key = Crypt.keyFromHex(key);
			// Only a hex string that parses to 16 bytes (32 characters) is passed to the native
			// handles.
			if (m_Key.Length == 16)
			{
				crypt_aes_setDecryptKey(m_HandleDec, m_Key);
				crypt_aes_setEncryptKey(m_HandleEnc, m_Key);
			}
		}

		//encode the data and return encrypted data
		public override byte[] encode(byte[] data)
		{
			int l = data.Length;
			// Output is padded to the next multiple of 16 and always grows by 1 to 16 bytes: 20
			// bytes give 32, and 32 bytes give 48.
			int i = 16 - l % 16;
			if (i == 0)
				i = 16;
			l += i;
			byte[] r = new byte[l];
			crypt_aes_encrypt(m_HandleEnc, data, r, data.Length);
			return r;
		}


		//decode and return unencrypted data
		public override byte[] decode(byte[] data)
		{
			byte[] l = new byte[data.Length];
			// The native call returns the plaintext length. Zero or a negative result gives an
			// empty array rather than null.
			Int32 i = crypt_aes_decrypt(m_HandleDec, data, l, data.Length);
			if (i > 0)
			{
				System.Array.Resize<byte>(ref l, i);
				return l;
			}
			else
				return new byte[0];
		}
	}
}
