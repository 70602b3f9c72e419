using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Quaravel.Tools
{
	/// <summary>
	/// A special package which combines audio data with some more audio specific information
	/// </summary>
	public class AudioPackage : Package
	{
		/// <summary>
		/// Specifies per package the indices to fixed position data in the package
		/// </summary>
		public enum Offset
		{
			/// <summary>
			/// The fixed header is 14 bytes. Each destination then takes 5 bytes (4 for the id, 1
			/// for the type), so AUDIO_DEST_TYPE is AUDIO_DEST + 4 and destination n sits 5*n
			/// further on.
			/// </summary>
			AUDIO_RUN_NUMBER = 0, //Int32, the virtual client run number for this source audio stream
			AUDIO_SOURCE = 4, //Int32, the source of the audio as client id
			AUDIO_CODEC = 8,  //(4 Byte) codec
			AUDIO_QUALITY = 12, //1, Byte, quality
			AUDIO_DEST_COUNT=13,  //1, Byte, how many destinations does the audio have
			AUDIO_DEST = 14,  //4, Int, dest address
			AUDIO_DEST_TYPE = 18,//1, Byte (How is AUDIO_DEST to be interpreded) (channel=0, vchannel=1, vgroup=2)
		}

		/// <summary>
		/// Destination types that are sent to the server
		/// </summary>
		public enum DestType
		{
			CHANNEL,
			VCHANNEL,
			VOICEGROUP
		}

		//a audio package can be created from any other package
		public AudioPackage(Package p) : base(p.getEncryption())
		{
			m_Type = Package.Type.BINARY;
			m_Length = p.getLength();
			// Shares p's data array instead of copying it, so writes through either package affect
			// both.
			m_Data = p.getData();
		}

		//or from an encryption object type
		public AudioPackage(Encryption enc) : base (enc)
		{
			m_Type = Package.Type.BINARY;
		}

		public AudioPackage(Encryption enc, int datalen, int destcount) : base(enc)
		{
			m_Type = Package.Type.BINARY;
			allocate(datalen, destcount);
		}

		//Allocate the package for the given audio length and destination count
		public void allocate(int audiolen, int destcount)
		{
			// Example: 100 audio bytes and 2 destinations give 100 + 14 + 10 = 124 bytes, with the
			// audio starting at offset 24.
			m_Length = audiolen + 14 + 5 * destcount; //4 for run_number, 4 for source, 4 for codec, 1 for quality, 1 for dest count, and per dest 4 for dest + 1 for type
			m_Data = new byte[m_Length];
			setAudioDestCount(destcount);
		}

		//Writing functions
		//offset is determined from Offset enum

		private void writeInt32(int offset, int value)
		{
			// BitConverter uses the host byte order, so sender and receiver must share it.
			byte[] b = BitConverter.GetBytes(value);
			m_Data[offset] = b[0];
			m_Data[offset + 1] = b[1];
			m_Data[offset + 2] = b[2];
			m_Data[offset + 3] = b[3];
		}

		/// <summary>
		/// Writes every byte of value. Codec names longer than 4 characters overwrite the quality
		/// byte and the fields after it.
		/// </summary>
		private void writeString(int offset, string value)
		{
			byte[] b = ASCIIEncoding.ASCII.GetBytes(value);
			for (int i = 0; i < b.Length; i++)
			{
				m_Data[offset + i] = b[i];
			}
		}

		private int readInt32(int offset)
		{
			return BitConverter.ToInt32(m_Data, offset);
		}

		private string readString(int offset, int len)
		{
			return ASCIIEncoding.ASCII.GetString(m_Data, offset, len);
		}

		//setter and getter functions for audio fields
		public void setRunNumber(int nr) => writeInt32((int)Offset.AUDIO_RUN_NUMBER, nr);
		public int getAudioRunNumber() => readInt32((int)Offset.AUDIO_RUN_NUMBER);
		public void setAudioSource(int id) => writeInt32((int)Offset.AUDIO_SOURCE, id);
		public int getAudioSource() => readInt32((int)Offset.AUDIO_SOURCE);
		/// <summary>
		/// Stored as one byte, so counts above 255 wrap. Set it before setAudioData, which derives
		/// the audio offset from it.
		/// </summary>
		public void setAudioDestCount(int count) => m_Data[(int)Offset.AUDIO_DEST_COUNT] = (byte)count;
		public int getAudioDestCount() => m_Data[(int)Offset.AUDIO_DEST_COUNT];
		public void setAudioDest(int index, int id) => writeInt32((int)Offset.AUDIO_DEST + (int)index * 5, id);
		public int getAudioDest(int index) => readInt32((int)Offset.AUDIO_DEST + index * 5);
		public void setAudioDestType(int index, DestType t) => m_Data[(int)Offset.AUDIO_DEST_TYPE + ((int)index * 5)] = (byte)t;
		public DestType getAudioDestType(int index) => (DestType)m_Data[(int)Offset.AUDIO_DEST_TYPE + ((int)index * 5)];
		public void setAudioCodec(string name) => writeString((int)Offset.AUDIO_CODEC, name);
		/// <summary>
		/// Always reads 4 bytes. In a freshly allocated package, shorter names come back with
		/// trailing '\0' characters.
		/// </summary>
		public string getAudioCodec() => readString((int)Offset.AUDIO_CODEC, 4);
		public void setAudioQuality(int q) => m_Data[(int)Offset.AUDIO_QUALITY] = (byte)q;
		public int getAudioQuality() => m_Data[(int)Offset.AUDIO_QUALITY];
		public void setAudioData(byte[] data, int len) => Array.Copy(data, 0, m_Data, 14 + getAudioDestCount() * 5, len);

		//Retrieve the audio data from the package
		public void getAudioData(byte[] data, ref int length)
		{
			int audioOffset = 14 + getAudioDestCount() * 5;
			length = m_Length - audioOffset;
			// The caller's array must hold m_Length minus the header. A package shorter than its
			// header yields length 0.
			if (length < 0 || audioOffset + length > m_Data.Length)
			{
				length = 0;
				return;
			}
			Array.Copy(m_Data, audioOffset, data, 0, length);
		}
	}
}
