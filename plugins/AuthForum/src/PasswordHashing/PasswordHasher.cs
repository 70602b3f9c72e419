/*
 * Computes phpBB3-style portable password hashes and plain lowercase hex MD5. ComputeCryptHash
 * passes the 64-character alphabet to CryptPrivate, which reads the iteration exponent and salt
 * from the stored hash, repeatedly applies MD5 to the previous digest plus the password, and
 * appends the encoded final digest to the stored prefix. Callers compare the result with the
 * stored hash, and a bad prefix or exponent returns "*".
 */
using System;

namespace PasswordHashing
{
	/// <summary>
	/// Portable password hashing as used by phpBB3
	/// </summary>
	internal class PasswordHasher
	{
		public static string Md5Hex(string data)
		{
			byte[] ascii_array = System.Text.Encoding.ASCII.GetBytes(data);
			System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] md5_calc = md5.ComputeHash(ascii_array);
			
			return BytesToHex(md5_calc);
		}
		
		public static string BytesToHex(byte[] data)
		{
			string result = "";
			for(int i=0;i<data.Length;i++)
				result += data[i].ToString("x").PadLeft(2, '0');
			return result;
		}
		
		public static string ComputeCryptHash(string password, string stored_hash)
		{
			string ITOA64 = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
			
			return CryptPrivate(password, stored_hash, ref ITOA64);
		}
		
		private static string EncodeBase64(byte[] input, int count, ref string itoa)
		{
			string output = "";
			int cur = 0;
			do
			{
				// Packs up to three bytes little-endian into value and emits six bits per
				// character, lowest bits first; 16 bytes give five full groups of 4 characters
				// plus 2 for the last byte, 22 in all.
				int value = input[cur++];
				output += itoa[value & 0x3f];
				if( cur < count )
					value |= input[cur] << 8;
				output += itoa[(value >> 6) & 0x3f];
				if(cur++ >= count)
					break;
				if(cur < count)
					value |= input[cur] << 16;
				output += itoa[(value >> 12) & 0x3f];
				if(cur++ >= count)
					break;
				output += itoa[(value >> 18) & 0x3f];
			}while(cur < count);
			return output;
		}
		
		private static string CryptPrivate(string password, string stored_hash, ref string itoa64)
		{
			string dont_care = "*";
			
			if(stored_hash.Substring(0, 3) != "$H$")
				return dont_care;
			
			// The exponent is the character's position in the alphabet, so 'B' (position 13) means
			// 2^13 = 8192 rounds; capping at 30 keeps 1 << count_log2 within int.
			int count_log2 = itoa64.IndexOf(stored_hash[3],0);
			if(count_log2 < 7 || count_log2 > 30)
				return dont_care;
			
			int count = 1 << count_log2;
			string salt = stored_hash.Substring(4, 8);
			if(salt.Length != 8)
				return dont_care;
			
			System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] un = System.Text.Encoding.UTF8.GetBytes(salt + password);
			byte[] pw = System.Text.Encoding.UTF8.GetBytes(password);
			
			byte[] hash = md5.ComputeHash(un);
			do
			{
				byte[] ext = ConcatBytes(hash, pw);
				hash = md5.ComputeHash(ext);
			}while(--count > 0);
			
			// The prefix is "$H$", the exponent character and the 8-character salt, so a full
			// result is 12 + 22 = 34 characters.
			dont_care = stored_hash.Substring(0, 12);
			dont_care += EncodeBase64(hash, 16, ref itoa64);
			
			return dont_care;
		}
		
		public static byte[] ConcatBytes(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			Array.Copy(first, result, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
