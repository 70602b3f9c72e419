using System;
using System.Security.Cryptography;

namespace Quaravel.Tools
{
	/// <summary>
	/// Provides a simple RSA encryption method for stringing datas together
	/// </summary>
	public sealed class EncryptionRSA : Encryption
	{
		//--------- private members
		private RSACryptoServiceProvider m_RSAEncode;
		/// <summary>
		/// m_RSADecode holds this side's key pair and publishes its public part through getKey.
		/// m_RSAEncode receives the peer's public key through setKey.
		/// </summary>
		private RSACryptoServiceProvider m_RSADecode;

		public EncryptionRSA()
			: base()
		{
			m_RSAEncode = new RSACryptoServiceProvider();
			m_RSADecode = new RSACryptoServiceProvider();
		}

		//---- functions

		//important: this is not the raw data from the ram. You'll have to use this function to access
		//the key
		public override string getKey()
		{
			lock (m_RSADecode)
			{
				return m_RSADecode.ToXmlString(false);
			}
		}

		//important: this is not the raw data from the ram. You'll have to use this function to set access
		//the key
		public override void setKey(String key)
		{
			lock (m_RSAEncode)
			{
				m_RSAEncode.FromXmlString(key);
			}
		}

		//encode the data and return encrypted data
		public override byte[] encode(byte[] data)
		{
			lock (m_RSAEncode)
			{
				// false selects PKCS#1 v1.5 padding, which limits data to the key size in bytes
				// minus 11.
				return m_RSAEncode.Encrypt(data, false);
			}
		}


		//decode and return unencrypted data
		public override byte[] decode(byte[] data)
		{
			lock (m_RSADecode)
			{
				return m_RSADecode.Decrypt(data, false);
			}
		}
	}
}
