using System;
using System.Runtime.CompilerServices;

namespace Quaravel.Tools
{
	public abstract class Encryption
	{

		//@retval NULL wenn der Type nicht passt
		/// <summary>
		/// This method returns an encryption object from type argument. If the type is not known the method will return null.
		/// </summary>
		/// <param name="type">type argument can be rsa, aes, or des</param>
		/// <returns>a Encryption object based on the submitted type</returns>
		public static Encryption create(string type)
		{
			// The comparison is exact and case-sensitive, so "AES" or any unknown name returns
			// null and callers must check for it.
			Encryption encryption = null;
			if (type == "rsa")
				encryption = new EncryptionRSA();
			else if (type == "aes")
				encryption = new EncryptionAES();
			else if (type == "des")//this is not useful for network communication but for password storage for example
				encryption = new EncryptionDES();

			return encryption;
		}

		public static string getAvailableCyphers()
		{
			return "rsa, aes";
		}

		//important: this is not the raw data from the ram. You'll have to use this function to access
		//the key
		public abstract string getKey();

		//important: this is not the raw data from the ram. You'll have to use this function to set access
		//the key
		public abstract void setKey(string key);

		/// <summary>
		/// encode and decode must be inverses under the same key, because Package applies them when
		/// it builds and reads frames.
		/// </summary>
		public abstract byte[] encode(byte[] data);

		public abstract byte[] decode(byte[] data);
	}
}
