/*
 * Checks that native packages built through NPackage and PackageProcessor give the same frames as
 * the managed Package and AudioPackage, that PackageProcessor rebuilds frames from a stream cut
 * inside a frame, and that NativeAES encrypts and decrypts packages. Native packages are ulong
 * handles from allocPackage that each test hands back to freePackage at its end; nextPackage gives
 * 0 while no whole frame is queued.
 */
using System;
using System.Linq;
using System.Text;
using Quaravel.Tools;
using Xunit;

namespace Quaravel.Tests
{
    public class NativePackageTests
    {
        static byte[] Frame(ulong p)
        {
            // A frame is the package length plus three header bytes, and package_getFrame must
            // report exactly that size.
            byte[] frame = new byte[NPackage.package_getLength(p) + 3];
            uint size = 0;
            NPackage.package_getFrame(p, frame, ref size);
            Assert.Equal((uint)frame.Length, size);
            return frame;
        }

        [Fact]
        public void PackagesMatchManagedLayoutAndSurviveSplitStream()
        {
            PackageProcessor pp = new PackageProcessor(), rx = new PackageProcessor();
            Package text = new Package(null, "login alice");
            ulong t = pp.allocPackage(0);
            NPackage.setMessage(t, "login alice");
            // The type is copied from the managed package, so both frames carry the same type
            // byte.
            NPackage.package_setType(t, (uint)text.getType());
            byte[] textFrame = Frame(t);
            Assert.Equal(text.getFrame(), textFrame);

            AudioPackage audio = new AudioPackage(null, 3, 2);
            audio.setRunNumber(7);
            audio.setAudioSource(42);
            audio.setAudioCodec("spx1");
            audio.setAudioQuality(5);
            audio.setAudioDest(0, 10);
            audio.setAudioDest(1, 11);
            audio.setAudioDestType(1, (AudioPackage.DestType)2);
            audio.setAudioData(new byte[] { 1, 2, 3 }, 3);
            ulong a = pp.allocPackage(0);
            NPackage.package_setType(a, (uint)audio.getType());
            NPackage.package_setAudioRunNumber(a, 7);
            NPackage.package_setAudioSource(a, 42);
            // The codec name is passed as the uint read from its four ASCII bytes in the machine's
            // byte order.
            NPackage.package_setAudioCodec(a, BitConverter.ToUInt32(Encoding.ASCII.GetBytes("spx1"), 0));
            NPackage.package_setAudioQuality(a, 5);
            NPackage.package_setAudioDestCount(a, 2);
            NPackage.package_setAudioDest(a, 0, 10);
            // The managed package never sets a type for destination 0; the frames are expected to
            // match with 0 set here.
            NPackage.package_setAudioDestType(a, 0, 0);
            NPackage.package_setAudioDest(a, 1, 11);
            NPackage.package_setAudioDestType(a, 1, 2);
            NPackage.package_setAudioData(a, new byte[] { 1, 2, 3 }, 3);
            byte[] audioFrame = Frame(a);
            Assert.Equal(audio.getFrame(), audioFrame);

            // cut inside the audio frame's length field
            byte[] stream = textFrame.Concat(audioFrame).ToArray();
            // Two bytes into the audio frame, its length field is split: the first call can only
            // complete the text package, and the second call must finish the audio one.
            int cut = textFrame.Length + 2;
            rx.incoming(stream, cut);
            ulong p1 = rx.nextPackage();
            Assert.Equal("login alice", NPackage.getMessage(p1));
            Assert.Equal(0UL, rx.nextPackage());
            rx.incoming(stream.Skip(cut).ToArray(), stream.Length - cut);
            ulong p2 = rx.nextPackage();
            Assert.Equal(0UL, rx.nextPackage());
            Assert.Equal((uint)audio.getType(), NPackage.package_getType(p2));
            Assert.Equal(2u, NPackage.package_getAudioDestCount(p2));
            Assert.Equal(11u, NPackage.package_getAudioDest(p2, 1));
            Assert.Equal(2u, NPackage.package_getAudioDestType(p2, 1));
            Assert.Equal(42u, NPackage.package_getAudioSource(p2));
            // The call returns the number of data bytes; the 16-byte buffer is larger than the 3
            // bytes expected.
            byte[] data = new byte[16];
            Assert.Equal(3u, NPackage.package_getAudioData(p2, data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data.Take(3));
            foreach (ulong p in new[] { t, a, p1, p2 })
                pp.freePackage(p);
        }

        [Fact]
        public void NativeAesRoundTripsPackageAndWrongKeyFails()
        {
            PackageProcessor pp = new PackageProcessor();
            NativeAES sender = new NativeAES(), receiver = new NativeAES(), stranger = new NativeAES();
            receiver.setKey(sender.getKey());
            const string msg = "login alice secret";
            ulong p = pp.allocPackage(0);
            NPackage.setMessage(p, msg);
            NPackage.package_setType(p, 1);
            sender.encode(p);
            byte[] frame = Frame(p);
            // Three header bytes plus 32 bytes of payload: the 18-byte message grows to a multiple
            // of the 16-byte AES block.
            Assert.Equal(3 + 32, frame.Length);
            Assert.DoesNotContain("alice", Encoding.ASCII.GetString(frame));

            // The same encrypted frame is queued twice: one copy is decoded with the sender's key,
            // the other with an unrelated key, which must not give back the message.
            pp.incoming(frame.Concat(frame).ToArray(), 2 * frame.Length);
            ulong good = pp.nextPackage(), bad = pp.nextPackage();
            receiver.decode(good);
            Assert.Equal(msg, NPackage.getMessage(good));
            stranger.decode(bad);
            Assert.NotEqual(msg, NPackage.getMessage(bad));

            // relayed as SendPackage does: cleared, then encrypted under the next client's key
            NPackage.package_clearEncrypted(p);
            // After clearing, p is encrypted again under the stranger's key, and a new NativeAES
            // given that key must recover the message.
            stranger.encode(p);
            // frame.Length still fits, since the same message under another key gives a frame of
            // the same size.
            pp.incoming(Frame(p), frame.Length);
            ulong relayed = pp.nextPackage();
            NativeAES next = new NativeAES();
            next.setKey(stranger.getKey());
            next.decode(relayed);
            Assert.Equal(msg, NPackage.getMessage(relayed));
            foreach (ulong q in new[] { p, good, bad, relayed })
                pp.freePackage(q);
        }
    }
}
