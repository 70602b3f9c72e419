using System;
using System.IO;

namespace Quaravel.Tools
{
    /// <summary>
    /// Reads RIFF/WAVE chunk headers in the constructor and keeps them, but never the sample data.
    /// The file is closed before the constructor returns. Apart from the Can* properties, every
    /// Stream member throws NotSupportedException.
    /// </summary>
    public sealed class WavFileReader : Stream
    {
        private BinaryReader reader;
        private riffChunk maindata;
        private fmtChunk format;
        private factChunk fact;
        private dataChunk data;

        public WavFileReader(string filename)
        {
            // Open the file using a stream and filemode, allowing simultaneous reads
            reader = new BinaryReader(
                new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read));

            // Read MainFileHeader, should be RIFF-chunk
            maindata = ReadMainFileHeader();
            // Now cycle the floowing Chunks to find the ones with the fmt and data header
            while (GetPosition() < maindata.dwFileLength)
            {
                // Each chunk starts with a four-character id and then a 32-bit little-endian size.
                // The id is consumed here and the size by the branch that follows.
                string type = GetChunkName();
                if (type == "fmt ")
                {
                    format = ReadFormatHeader();
                    if (GetPosition() + format.dwChunkSize == maindata.dwFileLength)
                    {
                        break; // wav-file, which fmt-part is the last chunk
                    }
                }
                else if (type == "fact")
                {
                    fact = ReadFactHeader();
                    if (GetPosition() + fact.dwChunkSize == maindata.dwFileLength)
                    {
                        break; // wav-file, which fact-part is the last chunk
                    }
                }
                else if (type == "data")
                {
                    data = ReadDataHeader();
                    if (GetPosition() + data.dwChunkSize == maindata.dwFileLength)
                    {
                        break; // wav-file, which fmt- and data-part are the last chunks
                    }
                    reader.BaseStream.Seek(data.dwChunkSize, SeekOrigin.Current);
                }
                else
                {
                    // Chunks with other ids are skipped by their size field, so they need no
                    // parser.
                    AdvanceToNext();
                }
            }
            reader.Close();
        }

        private long GetPosition()
        {
            return reader.BaseStream.Position;
        }

        private string GetChunkName()
        {
            // BinaryReader decodes these as UTF-8 by default, which gives one char per byte for
            // ASCII chunk ids.
            return new string(reader.ReadChars(4));
        }

        private void AdvanceToNext()
        {
            // The size excludes the 8-byte id and size header, so after reading it the body is
            // skipped from the current position.
            long len = reader.ReadUInt32();
            reader.BaseStream.Seek(len, SeekOrigin.Current);
        }


        /// <summary>
        /// The RIFF size counts bytes after the size field, so 8 is added for the "RIFF" id and the
        /// field itself. A stored 36 gives a 44-byte file.
        /// </summary>
        private riffChunk ReadMainFileHeader()
        {
            riffChunk retval = new riffChunk();

            //All wav-files begin with the word RIFF as 4 chars.
            retval.sGroupID = new string(reader.ReadChars(4));

            //The length of the complete file, LSB
            retval.dwFileLength = reader.ReadUInt32() + 8;

            // Followed by the word WAVE.
            retval.sRiffType = new string(reader.ReadChars(4));

            // Return the data in a structure
            return retval;
        }

        /// <summary>
        /// Fields are read in the order they appear in the file. Reordering these reads shifts
        /// every later value.
        /// </summary>
        private fmtChunk ReadFormatHeader()
        {
            fmtChunk retval = new fmtChunk();

            // The ASCII-Identifier for the fmt-chunk is "fmt " as 4 chars.
            retval.sChunkID = "fmt ";

            // Length of the Chunk, LSB
            retval.dwChunkSize = reader.ReadUInt32();

            // Get format code from file
            // PCM = 1, other values mean some sort of compression
            retval.wFormatTag = reader.ReadUInt16();

            // Get channel count from file
            // 1 = mono, 2 = stereo
            retval.wChannels = reader.ReadUInt16();

            // Get sample rate from file
            retval.dwSamplesPerSec = reader.ReadUInt32();
            // Byte rate is sample rate times channels times bytes per sample, for example 8000 × 1
            // × 2 = 16000. ReadDataHeader divides by it to get durations.
            retval.dwAvgBytesPerSec = reader.ReadUInt32();

            // Get block align ( not sure what that is )
            retval.wBlockAlign = reader.ReadUInt16();

            // Get bits per sample
            // 8 == 8, 16 == 16
            retval.dwBitsPerSample = reader.ReadUInt16();

            return retval;
        }

        private factChunk ReadFactHeader()
        {
            factChunk retval = new factChunk();
            // The ASCII-Identifier for the fact-chunk is "fact" as 4 chars.
            retval.sChunkID = "fact";
            // Length of the Chunk, LSB
            retval.dwChunkSize = reader.ReadUInt32();
            // Get samples in file
            retval.dwNumSamples = reader.ReadUInt32();
            return retval;
        }

        /// <summary>
        /// Needs the fmt chunk to have been read first, because format is dereferenced below. A
        /// fact chunk read earlier supplies the sample count. Otherwise the count is bytes divided
        /// by (bytes per sample × channels), so 32000 bytes of 16-bit stereo gives 8000.
        /// </summary>
        private dataChunk ReadDataHeader()
        {
            dataChunk retval = new dataChunk();
            retval.sChunkID = "data";
            retval.dwChunkSize = reader.ReadUInt32();
            // Recorded before anything else is read, so it points at the first sample byte.
            retval.lFilePosition = reader.BaseStream.Position;

            // Calculate wav-length depending on samples and sample properties
            // check if something has already set numsamples
            if (fact != null)
                // use the result of the fact chunk
                retval.dwNumSamples = fact.dwNumSamples;
            else
                // calculate it by dividing the size with channels, samples/sec and bytes.
                retval.dwNumSamples = retval.dwChunkSize /
                    (format.dwBitsPerSample / 8 * format.wChannels);

            //Now sort the rest...
            retval.dwMinLength = retval.dwChunkSize / format.dwAvgBytesPerSec / 60;
            // Splits the duration into whole minutes plus remaining seconds. 2,000,000 bytes at
            // 16000 bytes/s is 125 s, which gives 2 minutes and 5.0 seconds.
            retval.dSecLength = (double)retval.dwChunkSize / (double)format.dwAvgBytesPerSec - retval.dwMinLength * 60d;

            return retval;
        }

        // Nested riffChunk class, containing the info from the chunk
        public class riffChunk
        {
            public string FileName;
            public string sGroupID;         // Should be "RIFF"
            /// <summary>
            /// ReadMainFileHeader stores the whole file length here, which is the size field plus
            /// 8.
            /// </summary>
            public UInt32 dwFileLength;     // TOTAL File length minus 8
            public string sRiffType;        // Should be "WAVE"
        }

        // Nested fmtChunk class, containing important information, like bit-depth
        // and sample-rate
        public class fmtChunk
        {
            public string sChunkID;         // Should be "fmt "
            public UInt32 dwChunkSize;      // length of chunk in Bytes
            public UInt16 wFormatTag;       // data format, 1 means PCM
            public UInt16 wChannels;        // number of channels, 1=Mono, 2=Stereo
            public UInt32 dwSamplesPerSec;  // sampling rate of file
            public UInt32 dwAvgBytesPerSec; // average bytes per second for buffer est.
            public UInt16 wBlockAlign;      // number of bytes per sample (?)
            public UInt32 dwBitsPerSample;  // bit-depth of file, use this to open data-part
        }

        // Nested factChunk class, containing the sampleCount from the file
        public class factChunk
        {
            public string sChunkID;        // Should be "fact"
            public UInt32 dwChunkSize;      // length of chunk in Bytes
            public UInt32 dwNumSamples;     // Number of samples per channel (mono -> mono)
        }

        // Nested dataChunk class, containing the position and length of the samples
        public class dataChunk
        {
            public string sChunkID;         // Should be "data"
            public UInt32 dwChunkSize;      // length of chunk in Bytes
            public Int64 lFilePosition;     // Position in the file, at the start of data
            public UInt32 dwMinLength;      // Length of the file in Minutes
            /// <summary>
            /// Seconds left over after the whole minutes in dwMinLength, including any fraction.
            /// </summary>
            public double dSecLength;       // Length of the file's last second in decimal

            public UInt32 dwNumSamples;     // Number of samples per channel (mono -> mono)
        }

        // Default stream methods
        public override bool CanRead
        {
            get { return true; }
        }
        public override bool CanSeek
        {
            get { return false; }
        }
        public override bool CanWrite
        {
            get { return false; }
        }
        public override void Flush()
        {
            throw new NotSupportedException();
        }
        public override long Length
        {
            get { throw new NotSupportedException(); }
        }
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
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

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
