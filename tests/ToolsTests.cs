/*
 * Checks the Quaravel.Tools helpers without a running server: hashing, nonces and signatures, the
 * encryption schemes, line framing in the ring buffer, IP and CIDR parsing and matching, XML
 * reading and writing of Token, and WAV writing. Each test builds its own objects. The tests that
 * use files write to a temporary file, and a finally block deletes it even when an assertion
 * fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Quaravel.Tools;
using Xunit;

namespace Quaravel.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void CryptHashesNonceAndSignature()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypt.md5("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Crypt.sha1("abc"));
            // nonce(16) must give 32 lowercase hex characters, two for each byte, and a second
            // call must give a different value.
            string n = Crypt.nonce(16);
            Assert.Matches("^[0-9a-f]{32}$", n);
            Assert.NotEqual(n, Crypt.nonce(16));

            Crypt.signatureKeys(out string priv, out string pub);
            byte[] hash = Crypt.sha1Binary("licence");
            byte[] sig = Crypt.signatureCreate(priv, hash, "SHA1");
            // The signature verifies only against the exact hash it was made over: changing one
            // letter of the signed text fails, and so does flipping one bit of the signature.
            Assert.True(Crypt.signatureVerify(pub, sig, hash));
            Assert.False(Crypt.signatureVerify(pub, sig, Crypt.sha1Binary("licencf")));
            sig[0] ^= 1;
            Assert.False(Crypt.signatureVerify(pub, sig, hash));
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            byte[] plain = Encoding.ASCII.GetBytes("quaravel secret");

            // rsa: the peer encodes with our public key, we decode with the private one
            Encryption own = Encryption.create("rsa"), peer = Encryption.create("rsa");
            peer.setKey(own.getKey());
            Assert.Equal(plain, own.decode(peer.encode(plain)));

            // des: a second instance with the same key text decodes
            Encryption des = Encryption.create("des"), des2 = Encryption.create("des");
            des2.setKey(des.getKey());
            byte[] enc = des.encode(plain);
            // Only the first 15 bytes, the length of the plaintext, are compared, because the
            // encoded and decoded DES arrays may run past that length.
            Assert.NotEqual(plain, enc.Take(plain.Length));
            Assert.Equal(plain, des2.decode(enc).Take(plain.Length));

            // aes (libsvclient): the same key decodes, another one does not
            Encryption aes = Encryption.create("aes"), aes2 = Encryption.create("aes"), other = Encryption.create("aes");
            aes2.setKey(aes.getKey());
            enc = aes.encode(plain);
            // The 15-byte plaintext becomes one 16-byte block. Unlike DES, AES decoding returns
            // exactly the plaintext, with nothing to trim.
            Assert.Equal(16, enc.Length);
            Assert.Equal(plain, aes2.decode(enc));
            Assert.NotEqual(plain, other.decode(enc));

            Assert.Null(Encryption.create("rot13"));
        }

        [Fact]
        public void RingbufferFramesLinesAcrossTheWrap()
        {
            // Capacity 8. After 'ab\r\n' is popped, 'cd' is left, so the next push of 8 bytes is
            // cut to the 6 free bytes. The write wraps to the start of the buffer, and the line
            // 'cde\r\n' spans the wrap.
            Ringbuffer rb = new Ringbuffer(8);
            byte[] crlf = { 13, 10 };
            Assert.Equal(6, rb.push(Encoding.ASCII.GetBytes("ab\r\ncd"), 6));
            // find returns the length up to and including the CRLF, here 4 for 'ab\r\n', and pop
            // takes that count. It returns -1 when no complete line is buffered.
            Assert.Equal(4, rb.find(crlf));
            byte[] line = new byte[8];
            Assert.Equal(4, rb.pop(ref line, 4));
            Assert.Equal("ab\r\n", Encoding.ASCII.GetString(line, 0, 4));

            Assert.Equal(-1, rb.find(crlf));
            Assert.Equal(6, rb.push(Encoding.ASCII.GetBytes("e\r\nfghij"), 8)); // full after 6
            Assert.Equal(5, rb.find(crlf));
            Assert.Equal(5, rb.pop(ref line, 5));
            Assert.Equal("cde\r\n", Encoding.ASCII.GetString(line, 0, 5));

            // rollback(2) puts back the two bytes popped last, the CRLF. The buffer goes from
            // 'fgh' to 5 bytes with the terminator in front, so find returns 2.
            rb.rollback(2);
            Assert.Equal(5, rb.size());
            Assert.Equal(2, rb.find(crlf));
        }

        [Fact]
        public void IpToolsParsesAndMatchesRanges()
        {
            Assert.True(IpTools.verifyIPAddress("127.0.0.1", out IPAddress ip));
            Assert.False(IpTools.verifyIPAddress("300.1.2.3", out _));
            Assert.True(IpTools.verifyCIDRAddress("127.16.0.0/12", out IPAddress net, out int mask));
            Assert.Equal(12, mask);
            Assert.False(IpTools.verifyCIDRAddress("127.0.0.0/33", out _, out _));
            Assert.False(IpTools.verifyCIDRAddress("127.0.0.1", out _, out _));
            Assert.True(IpTools.verifyBanAddress("127.0.0.1"));
            Assert.False(IpTools.verifyBanAddress("localhost/8"));

            Assert.True(IpTools.matchIPToCIDR(net, mask, IPAddress.Parse("127.31.255.1")));
            Assert.False(IpTools.matchIPToCIDR(net, mask, IPAddress.Parse("127.32.0.1")));
            // A zero-length prefix matches any IPv4 address, but not an IPv6 one.
            Assert.True(IpTools.matchIPToCIDR(net, 0, IPAddress.Parse("10.0.0.1")));
            Assert.False(IpTools.matchIPToCIDR(net, 0, IPAddress.IPv6Loopback));
        }

        [Fact]
        public void XmlIOAndTokenReadWhatWasWritten()
        {
            string file = Path.GetTempFileName();
            try
            {
                XmlIO<Token>.save(file, new Token { CustomerID = 4, CustomerName = "Acme", Slots = 50 });
                Token t = XmlIO<Token>.load(file);
                Assert.Equal(new object[] { 4, "Acme", 50 }, new object[] { t.CustomerID, t.CustomerName, t.Slots });
            }
            finally { File.Delete(file); }

            // The XML has no CustomerName element, so CustomerName must come back as an empty
            // string, not null.
            Token x = Token.FromXmlString("<Token><CustomerID>9</CustomerID><Instances>3</Instances><TokenData>abc</TokenData></Token>");
            Assert.Equal(new object[] { 9, 3, "abc", "" }, new object[] { x.CustomerID, x.Instances, x.TokenData, x.CustomerName });
            Assert.Equal(9, Token.FromXmlString(Token.ToXmlString(x)).CustomerID);
        }

        [Fact]
        public void WavWriterOutputIsReadBack()
        {
            string file = Path.GetTempFileName();
            try
            {
                WavFileWriter w = new WavFileWriter(file, 8000, 1, 16);
                w.Write(new byte[100], 0, 100);
                w.CloseWav();

                byte[] b = File.ReadAllBytes(file);
                // The file is 144 bytes: the 44-byte header plus 100 data bytes. The byte rate of
                // 16000 is 8000 samples per second times one channel times two bytes.
                Assert.Equal(144, b.Length);
                Assert.Equal(136, BitConverter.ToInt32(b, 4));  // RIFF size: file length - 8
                Assert.Equal(16000, BitConverter.ToInt32(b, 28)); // bytes per second
                Assert.Equal(100, BitConverter.ToInt32(b, 40));

                // The reader's constructor must not throw on the file just written. Nothing else
                // about the reader is checked.
                new WavFileReader(file);
            }
            finally { File.Delete(file); }
        }
    }
}
