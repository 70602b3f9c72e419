using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Quaravel.Tools
{
	/// <summary>
	/// A message packed together with its length
	/// The package reacts on received frames and gives you access to its message and binary content
	/// The package also takes care of encrypting and decrypting it's content 
	/// </summary>
	public class Package
	{
		/// <summary>
		/// Scans a byte array for a single message
		/// </summary>
		/// <param name="enc">The encryption to use</param>
		/// <param name="data">The array to scan for a message</param>
		/// <param name="len">The length of the available data</param>
		/// <param name="offset">The offset at which to start scan (read), gets updated in case message is found</param>
		/// <returns>the message as Package object, or null if no valid message could be detected</returns>
		public static Package read(Encryption enc, byte[] data, int len, ref int offset)
		{
			// Returns null both for an invalid frame and for an incomplete one. offset then stays
			// unchanged, so the caller can retry once more data arrives.
			Package pac = new Package(enc);
			int usedBytes = pac.setFrame(data, len, offset); //empfangenes Paket bereitstellen
			if (usedBytes < 0)//unvollstaendig oder falsch
				return null; //nichts zurueck-> wird hoeher behandelt
			offset += usedBytes;
			return pac;
		}

		/// <summary>
		/// Specifies the available types of packages
		/// </summary>
		public enum Type
		{
			UNKNOWN, //package is of unknown type, can happen when a package is empty
			MESSAGE, //message package, its content can be accessed by getMessage()
			BINARY   //binary package, its content can be accessed by getData()
		}

		public Package(Encryption enc, string msg)
		{
			if (msg == null)
				throw new System.Exception("data cannot be null!");
			if (msg.Length == 0)
				throw new System.Exception("message cannot be empty!");

			m_Encryption = enc;
			m_Type = Package.Type.MESSAGE;

			setMessage(msg);
		}

		public Package(Encryption enc, byte[] binary, Package.Type t)
		{
			if (binary == null)
				throw new System.Exception("data cannot be null!");

			m_Encryption = enc;
			m_Type = t;

			setData(binary, binary.Length);
		}

		public Package(Encryption enc, byte[] binary, int length, Package.Type t)
		{
			if (binary == null)
				throw new System.Exception("data cannot be null!");
			// Only an explicit length of zero is refused. The form without a length accepts an
			// empty array.
			if (length == 0)
				throw new System.Exception("length cannot be zero!");

			m_Encryption = enc;
			m_Type = t;

			setData(binary, length);
		}

		//an package can also be an empty frame received from net, that we fill ourselves
		public Package(Encryption enc)
		{
			m_Encryption = enc;
		}

		public void setEncryption(Encryption enc) => m_Encryption = enc;

		public Encryption getEncryption() => m_Encryption;


		public int setFrame(byte[] data, int len) => setFrame(data, len, 0);

		public int setFrame(byte[] data, int len, int offset)
		{
			if (data == null)
				throw new System.Exception("data cannot be null!");
			// Requires more than the 3-byte header, so even a complete frame with an empty payload
			// returns -1.
			if (len - offset <= 3) //minimaler fall -> noch nichtmal die laenge verfuegbar -> aussteigen
				return -1;
			m_Type = ((Package.Type)data[offset]);
			// Frame layout: byte 0 is the type, bytes 1-2 hold the payload length as an Int16 in
			// host order, then the payload follows. A 5-byte payload makes an 8-byte frame, and
			// this call returns 8.
			m_Length = BitConverter.ToInt16(data, offset + 1);
			if (m_Length < 0) //ungueltige Laenge -> falsch
				return -1;
			// -2 means the header is present but the payload has not been fully received yet.
			if (offset + m_Length + 3 > len) //Paket nicht vollstaendig, aber zumindest die Laenge innerhalb des Pakets, ok, weniger Bytes abziehen
				return -2;
			byte[] frameData = new byte[m_Length];
			Array.Copy(data, offset + 3, frameData, 0, m_Length);
			if (m_Encryption != null)
				m_Data = m_Encryption.decode(frameData);
			else
				m_Data = frameData;

			// The wire size is taken before m_Length is replaced by the decoded length, which can
			// differ after decryption.
			int retVal = m_Length + 3;
			//set new length
			m_Length = m_Data.Length;
			return retVal;
		}


		public byte[] getFrame()
		{
			if (m_Data == null)
				throw new System.Exception("data cannot be null!");


			byte[] enc = null;
			if (m_Encryption != null)
				enc = m_Encryption.encode(m_Data);
			else
				enc = m_Data;

			byte[] ret = new byte[enc.Length + 3];
			Array.Copy(enc, 0, ret, 3, enc.Length);
			ret[0] = ((byte)(int)m_Type);
			// Payloads above 32767 bytes wrap to a negative length, which setFrame rejects.
			byte[] len = BitConverter.GetBytes((Int16)enc.Length);
			ret[1] = (len[0]);
			ret[2] = (len[1]);
			return ret;
		}

		public void setMessage(string msg)
		{
			byte[] msgAsByte = ASCIIEncoding.UTF8.GetBytes(msg);
			setData(msgAsByte, msgAsByte.Length);
		}

		public string getMessage()
		{
			string s = ASCIIEncoding.UTF8.GetString(getData());

			// The text ends at the first NUL, CR or LF. Any earlier character outside 32..127
			// makes the result null.
			for (int i = 0; i < s.Length; i++)
			{
				if ((s[i] == 0) || (s[i] == 13) || (s[i] == 10))
				{
					return s.Substring(0, i);
				}

				if ((s[i] < 32) || (s[i] > 127))
				{
					return null;
				}
			}

			return s;
		}

		public void setData(byte[] data, int length)
		{
			// Copies the first length bytes, so length must not exceed data.Length. Later changes
			// to data do not reach the package.
			m_Data = new byte[length];
			System.Array.Copy(data, m_Data, length);
			m_Length = length;
		}

		/// <summary>
		/// Returns the internal array itself, not a copy.
		/// </summary>
		public byte[] getData() => m_Data;

		// Used for encrypted messages which apply length on different place
		public int getLength() => m_Length;

		/// <summary>
		/// Changes only the recorded length; m_Data keeps its size.
		/// </summary>
		public void setLength(int length) => m_Length = length;

		public Package.Type getType() => m_Type;

		public void setType(Package.Type t) => m_Type = t;

		// -----------------------------------------
		//---- private members

		//interne Zuordnung fuer diese Komponente
		protected byte[] m_Data = null;
		protected Encryption m_Encryption = null;
		protected Package.Type m_Type = Package.Type.UNKNOWN;
		protected int m_Length = 0;

	}

}
