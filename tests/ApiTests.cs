/*
 * Unit tests for the static helpers of Quaravel.API: URL encoding and gzip round trips, splitting
 * a line into quoted words, the ByteQueue buffer and the string forms of InputEvent.
 * Tools.UseASCIIEncoding is a static switch, so the first test turns it off again in a finally
 * block and later tests see the default encoding.
 */
using System.Linq;
using System.Text;
using Quaravel.API;
using Xunit;

namespace Quaravel.Tests
{
    using Tools = Quaravel.API.Tools;

    public class ApiTests
    {
        [Fact]
        public void UrlEncodingAndDeflateRoundTrip()
        {
            // The text mixes a space, the query separators, quotes and a non-ASCII letter, so the
            // round trip covers characters that must be escaped.
            string text = "a b&c=d/\"ü\"";
            string enc = Tools.urlencode(text);
            Assert.DoesNotContain(" ", enc);
            Assert.DoesNotContain("\"", enc);
            Assert.Equal(text, Tools.urldecode(enc));
            try
            {
                Tools.UseASCIIEncoding = true;
                Assert.Equal("a+b%26c%3dd", Tools.urlencode("a b&c=d"));
                Assert.Equal("a b&c=d", Tools.urldecode("a+b%26c%3dd"));
            }
            finally { Tools.UseASCIIEncoding = false; }

            // 200 repeats of "voice " give 1200 very repetitive bytes, so the packed form must
            // come out under 120 bytes.
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("voice ", 200)));
            byte[] packed = Tools.gzipCompress(data);
            Assert.True(packed.Length < data.Length / 10);
            Assert.Equal(data, Tools.gzipDecompress(packed));
        }

        [Fact]
        public void SplitterKeepsQuotedWords()
        {
            // Runs of spaces, the tab and the trailing CR/LF only separate words and are dropped;
            // the quoted "a b" stays one word without its quotes.
            Assert.Equal(new[] { "login", "a b", "x", "last" }, Splitter.process("  login \"a b\"\tx  last \r\n"));
            Assert.Equal(new[] { "say", "rest of line" }, Splitter.process("say \"rest of line"));
            Assert.Empty(Splitter.process("   "));
            var words = Splitter.process("msg " + Tools.encode("hi \"you\" there"));
            Assert.Equal(2, words.Count);
            Assert.Equal("hi \"you\" there", Tools.decode(words[1]));
        }

        [Fact]
        public void ByteQueueReadsInOrderAndAtMostWhatIsQueued()
        {
            ByteQueue q = new ByteQueue();
            q.write(new byte[] { 1, 2, 3, 4, 5 }, 5);
            byte[] buf = new byte[4];
            // Reading 3 bytes into a 4-byte buffer leaves the fourth slot at 0; the next read asks
            // for 4 with only 2 queued, so just 4 and 5 are written and the 9s stay.
            q.read(buf, 3);
            Assert.Equal(new byte[] { 1, 2, 3, 0 }, buf);
            Assert.Equal(2, q.available());
            buf = new byte[] { 9, 9, 9, 9 };
            q.read(buf, 4);
            Assert.Equal(new byte[] { 4, 5, 9, 9 }, buf);
            Assert.Equal(0, q.available());
        }

        [Fact]
        public void InputEventToAndFromString()
        {
            InputEvent key = new InputEvent("k65#A#b");
            Assert.Equal(InputEvent.EventType.EVENT_KEY, key.type);
            Assert.Equal("A#b", key.ToString());
            Assert.Equal("k65#A#b", key.convertToStringAndName());

            // Only "m4" is kept from this text, and the event compares equal to a MouseButtonEvent
            // for button 4 whatever that event's name.
            InputEvent mouse = new InputEvent("m4#ignored");
            Assert.Equal("m4", mouse.convertToString());
            Assert.Equal("Mouse 4", mouse.ToString());
            Assert.Equal(0, mouse.CompareTo(new InputEvent(new InputEvent.MouseButtonEvent(4, "x"))));
            Assert.NotEqual(0, mouse.CompareTo(key));

            Assert.False(new InputEvent().convertFromString("x1"));
            Assert.False(new InputEvent().convertFromString(""));
            Assert.Equal("none", new InputEvent("").ToString());
        }
    }
}
