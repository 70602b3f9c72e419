/*
 * Writes a PCM WAV file. The constructor writes a 44-byte header whose two size fields are zero,
 * Write appends raw sample bytes and counts them, and CloseWav goes back to patch the sizes and
 * close the file. CloseWav must be called after the last Write, or the header keeps its zero
 * sizes.
 */
using System;
using System.Text;
using System.IO;

namespace Quaravel.Tools
{
    public sealed class WavFileWriter : Stream
    {
        private BinaryWriter m_Writer = null;
        /// <summary>
        /// Sample bytes written so far, excluding the header; Length and Position both report it.
        /// </summary>
        private int m_intLen = 0;

        public WavFileWriter(string filename, int freq, int chan, int bits)
        {
            m_Writer = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Write));

            writeHeader(freq, chan, bits);
        }

        // Default stream methods
        public override bool CanRead
        {
            get { return false; }
        }
        public override bool CanSeek
        {
            get { return false; }
        }
        public override bool CanWrite
        {
            get { return true; }
        }
        public override void Flush()
        {
            throw new NotSupportedException();
        }
        public override long Length
        {
            get { return m_intLen; }
        }
        public override long Position
        {
            get
            {
                return m_intLen;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        private void writeHeader(int freq, int chan, int bits)
        {
            uint chunkSize = 0;
            uint sub1Size = 16;
            uint format = 1;
            // For 44100 Hz, 2 channels and 16 bits this gives 176400 bytes per second and 4-byte
            // blocks.
            uint byteRate = (uint)(freq * chan * (bits / 8));
            uint byteBlockSize = (uint)(chan * (bits / 8));

            m_Writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // Placeholder RIFF size at offset 4, patched by CloseWav.
            m_Writer.Write(chunkSize); //0
            m_Writer.Write(Encoding.ASCII.GetBytes("WAVE"));
            m_Writer.Write(Encoding.ASCII.GetBytes("fmt "));
            m_Writer.Write(sub1Size); //16
            m_Writer.Write((ushort)format);//1
            m_Writer.Write((ushort)chan);//chan
            m_Writer.Write((uint)freq);//freq
            m_Writer.Write((uint)byteRate);
            m_Writer.Write((ushort)byteBlockSize);
            m_Writer.Write((ushort)bits);
            m_Writer.Write(Encoding.ASCII.GetBytes("data"));
            // Placeholder data size at offset 40, patched by CloseWav.
            m_Writer.Write(chunkSize); //0
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_Writer.Write(buffer, offset, count);
            m_intLen += count;
        }

        public void CloseWav()
        {
            m_Writer.Seek(4, SeekOrigin.Begin);
            // The RIFF size counts everything after its own 8-byte prefix: the remaining 36 header
            // bytes plus the sample data, so 1000 sample bytes give 1036.
            m_Writer.Write((uint)(m_intLen + 36));

            m_Writer.Seek(40, SeekOrigin.Begin);
            m_Writer.Write((uint)m_intLen);

            m_Writer.Close();
        }
    }
}
