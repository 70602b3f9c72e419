/*
 * Drives the voice server end to end. VoiceClient speaks its line protocol over TCP and sends and
 * receives audio packages over UDP. VoiceClientTests creates server, channel and user rows in the
 * database, starts a TestServer, and checks logins, channel lists and switches, audio relay,
 * encryption and ping timeouts. Each client has a background thread that queues every received
 * line, and Expect, Until and List consume that queue in order, so a test reads replies in the
 * order the server sent them. Test rows are cleared before and after each run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quaravel.Database;
using Quaravel.Tools;
using Quaravel.Server.Library.Commands;
using ServerCore;
using Xunit;

namespace Quaravel.Tests
{
    /// <summary>
    /// A voice client for the tests: lines over TCP and audio over UDP, framed by QuaravelTools' PackageProcessor/NPackage
    /// over the libsvserver stand-in, AES through NativeAES once it has sent "encrypt".
    /// </summary>
    public sealed class VoiceClient : IDisposable
    {
        readonly TcpClient tcp;
        readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// The receive thread feeds incoming with raw TCP bytes, while outgoing only allocates the
        /// packages built by Send and SendAudio.
        /// </summary>
        readonly PackageProcessor incoming = new PackageProcessor(), outgoing = new PackageProcessor();
        /// <summary>
        /// The receive thread fills this queue and marks it complete when the connection ends, and
        /// WaitClosed waits for that mark.
        /// </summary>
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly int port;
        /// <summary>
        /// Null until Encrypt runs; once set, every outgoing line is encoded with it and every
        /// incoming package is decoded with it.
        /// </summary>
        NativeAES aes;
        public readonly int SessionId;
        readonly string publicKey;

        /// <summary>Connects and reads the greeting up to the session id.</summary>
        public VoiceClient(int port)
        {
            this.port = port;
            tcp = new TcpClient("127.0.0.1", port);
            // The receive thread must be running before the greeting is read, because Expect only
            // takes lines that are already queued.
            new Thread(Receive) { IsBackground = true }.Start();
            Expect("101");
            Expect("103");
            // Until stops at the session id line and leaves it pushed back. The public key, which
            // Encrypt needs, is the last "105 " line before it, url-decoded after its
            // four-character prefix with its quotes stripped.
            List<string> info = Until("145 ");
            publicKey = Quaravel.API.Tools.urldecode(info.Last(l => l.StartsWith("105 ")).Substring(4).Trim('"'));
            SessionId = int.Parse(Expect("145 ").Substring(4));
        }

        void Receive()
        {
            byte[] buffer = new byte[4096];
            try
            {
                // A zero-byte read means the server closed the stream. A chunk can hold part of a
                // package or several packages, so every complete package is drained before the
                // next read, and the loop's third clause frees each one after its message is
                // queued.
                for (int n; (n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0;)
                {
                    incoming.incoming(buffer, n);
                    for (ulong p; (p = incoming.nextPackage()) != 0; incoming.freePackage(p))
                    {
                        aes?.decode(p);
                        lines.Add(NPackage.getMessage(p));
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            // This runs on a normal close and after either caught exception, so WaitClosed and any
            // blocked TryTake stop waiting.
            lines.CompleteAdding();
        }

        static byte[] Frame(ulong p)
        {
            // The buffer is three bytes longer than the reported package length; getFrame fills
            // it, and the size it returns is not used.
            byte[] frame = new byte[NPackage.package_getLength(p) + 3];
            uint size = 0;
            NPackage.package_getFrame(p, frame, ref size);
            return frame;
        }

        public void Send(string command, params object[] args)
        {
            // Each argument follows a space: a string goes through Tools.encode, a bool becomes 1
            // or 0, and anything else uses its ToString. For example, Send("channel_switch", 7)
            // sends "channel_switch 7".
            string line = command + string.Concat(args.Select(a => " " + (a is string ? Quaravel.API.Tools.encode((string)a) : a is bool ? ((bool)a ? "1" : "0") : a.ToString())));
            ulong p = outgoing.allocPackage(0);
            NPackage.setMessage(p, line);
            NPackage.package_setType(p, (uint)Package.Type.MESSAGE);
            // Encoding comes after the message and type are set and before framing, so once aes is
            // set the whole line goes out encrypted.
            aes?.encode(p);
            byte[] frame = Frame(p);
            outgoing.freePackage(p);
            tcp.GetStream().Write(frame, 0, frame.Length);
        }

        /// <summary>The lines before the first that starts with prefix (which stays unread).</summary>
        public List<string> Until(string prefix)
        {
            var before = new List<string>();
            string line;
            // TryTake returns false after 10 s with no line, or once the queue is complete and
            // empty; both cases end in the exception, which lists the skipped lines.
            while (lines.TryTake(out line, 10000))
            {
                // The matching line is kept for the next Expect instead of being consumed.
                if (line.StartsWith(prefix)) { pushedBack = line; return before; }
                before.Add(line);
            }
            throw new Xunit.Sdk.XunitException("no '" + prefix + "' line; got: " + string.Join(" | ", before));
        }

        string pushedBack;

        /// <summary>Skips lines up to the first that starts with prefix and returns it.</summary>
        public string Expect(string prefix)
        {
            // A line already pushed back by an earlier Until is checked against this prefix
            // without reading on; for example, the constructor's Until("145 ") is answered by
            // Expect("145 "). Otherwise Until either pushes back a matching line or throws.
            if (pushedBack == null) Until(prefix);
            string line = pushedBack;
            pushedBack = null;
            Assert.StartsWith(prefix, line);
            return line;
        }

        /// <summary>The lines of a list reply: after the begin line, before the end line.</summary>
        public List<string> List(string begin, string end)
        {
            Expect(begin);
            List<string> items = Until(end);
            Expect(end);
            return items;
        }

        /// <summary>True when the server closes the connection within 10 s.</summary>
        public bool WaitClosed()
        {
            string line;
            // Lines are taken and dropped because IsCompleted becomes true only once adding has
            // ended and the queue is empty.
            for (DateTime until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !lines.IsCompleted;)
                lines.TryTake(out line, 100);
            return lines.IsCompleted;
        }

        /// <summary>Sends "encrypt" with a fresh AES key under the server's public RSA key; AES from then on.</summary>
        public void Encrypt()
        {
            Encryption rsa = Encryption.create("rsa");
            rsa.setKey(publicKey);
            NativeAES key = new NativeAES();
            // The encrypt line goes out before aes is set, so it is sent in clear with the AES key
            // wrapped under the server's RSA key, and every later line is AES encoded.
            Send("encrypt", true, Convert.ToBase64String(rsa.encode(Encoding.UTF8.GetBytes(key.getKey()))));
            aes = key;
        }

        /// <summary>Makes this client's UDP endpoint known: its session id as text.</summary>
        public void RegisterUdp()
        {
            byte[] id = Encoding.ASCII.GetBytes(SessionId.ToString());
            // The datagram goes to the TCP port number and holds only the session id digits, so
            // session 42 is sent as two ASCII bytes.
            udp.Send(id, id.Length, "127.0.0.1", port);
        }

        public void SendAudio(byte[] data, AudioPackage.DestType destType = AudioPackage.DestType.CHANNEL, uint dest = 0)
        {
            ulong p = outgoing.allocPackage(0);
            NPackage.package_setType(p, (uint)Package.Type.BINARY);
            NPackage.package_setAudioDestCount(p, 1);
            NPackage.package_setAudioDestType(p, 0, (uint)destType);
            NPackage.package_setAudioDest(p, 0, dest);
            NPackage.package_setAudioData(p, data, (uint)data.Length);
            byte[] frame = Frame(p);
            outgoing.freePackage(p);
            udp.Send(frame, frame.Length, "127.0.0.1", port);
        }

        /// <summary>The audio data of the next UDP package and its source user, or null after 2 s.</summary>
        public byte[] ReceiveAudio(out uint source)
        {
            source = 0;
            // On timeout, Receive throws a SocketException, which becomes the null result.
            udp.Client.ReceiveTimeout = 2000;
            IPEndPoint from = null;
            byte[] datagram;
            try { datagram = udp.Receive(ref from); }
            catch (SocketException) { return null; }
            PackageProcessor pp = new PackageProcessor();
            pp.incoming(datagram, datagram.Length);
            ulong p = pp.nextPackage();
            // The datagram length is an upper bound for the audio data, and the buffer is cut down
            // to the byte count that package_getAudioData returns.
            byte[] data = new byte[datagram.Length];
            Array.Resize(ref data, (int)NPackage.package_getAudioData(p, data));
            source = NPackage.package_getAudioSource(p);
            pp.freePackage(p);
            return data;
        }

        public void Dispose()
        {
            tcp.Close();
            udp.Close();
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these tests, which share database
    /// rows and start servers, never overlap each other.
    /// </summary>
    [Collection("server")]
    public class VoiceClientTests
    {
        internal const int Version = 3000;

        internal static void RemoveTestServers(DbConn db)
        {
            // Entries are matched by the "voice test" prefix that AddServer gives every entry it
            // creates, so leftovers from a failed run are cleared as well.
            foreach (LoginInfo s in LoginInfo.bdx(db).Where(s => s.pi.StartsWith("voice test")))
            {
                D.rk(db, s.pg);
                Channel2.mg(db, s.pg);
                s.qh(s.pg);
            }
        }

        internal static LoginInfo AddServer(DbConn db, string name, bool noAnonymous)
        {
            // The value from TestServer.FreePort() is what LoggedIn later passes to VoiceClient as
            // the port.
            LoginInfo s = new LoginInfo(db) { pi = "voice test " + name, pm = TestServer.FreePort(), ph = 10, pn = true, po = noAnonymous };
            s.pg = s.qh();
            return s;
        }

        internal static int AddChannel(DbConn db, LoginInfo server, string name)
        {
            // type 1: a registered channel, which stays when empty
            return new Channel2(db) { ln = server.pg, lp = name, lo = 10, me = 1 }.mi();
        }

        internal static int AddUser(DbConn db, LoginInfo server, string name, string password, bool admin = false)
        {
            // The password is stored as its Crypt.md5 hash. The returned id is what the tests
            // compare with audio sources and 402 lines.
            return new D(db) { qn = name, qo = Crypt.md5(password), qt = name, qv = server.pg, qx = true, qr = admin }.rn();
        }

        /// <summary>A client logged in as a registered user, or anonymously when password is null; moved into the
        /// channel when one is given.</summary>
        internal static VoiceClient LoggedIn(LoginInfo server, string name, string password, int channel = 0)
        {
            VoiceClient c = new VoiceClient(server.pm);
            // anonlogin sends an empty first argument before the name; both commands end with
            // Version and false, and the reply must start with 104.
            if (password == null) c.Send("anonlogin", "", name, Version, false);
            else c.Send("login", name, password, name, Version, false);
            c.Expect("104");
            if (channel > 0) { c.Send("channel_switch", channel); c.Expect("100"); }
            return c;
        }

        [Fact]
        public void ClientsLogInSwitchChannelsRelayAudioAndEncrypt()
        {
            DbConn db = TestServer.Database();
            RemoveTestServers(db);
            LoginInfo open = AddServer(db, "open", false), closed = AddServer(db, "closed", true);
            int lobby = AddChannel(db, open, "lobby"), side = AddChannel(db, open, "side");
            int alice = AddUser(db, open, "alice", "secret");
            try
            {
                using (TestServer server = new TestServer())
                {
                    server.WaitStarted();
                    // Before login, channel_list is answered with 201. A wrong password gets 205
                    // and the connection closes, as does anonlogin on the server created with
                    // noAnonymous, which answers 515.
                    using (VoiceClient wrong = new VoiceClient(open.pm), guest = new VoiceClient(closed.pm))
                    {
                        Assert.True(wrong.SessionId >= 0);
                        wrong.Send("channel_list");
                        wrong.Expect("201");
                        wrong.Send("login", "alice", "wrong", "alice", Version, false);
                        wrong.Expect("205");
                        Assert.True(wrong.WaitClosed());
                        guest.Send("anonlogin", "", "guest", Version, false);
                        guest.Expect("515");
                        Assert.True(guest.WaitClosed());
                    }
                    using (VoiceClient a = LoggedIn(open, "alice", "secret"), b = LoggedIn(open, "bob", null), c = LoggedIn(open, "carol", null))
                    {
                        a.Send("channel_list");
                        List<string> channels = a.List("321", "323");
                        // Only the code and the channel id of each 322 line are compared, in the
                        // order lobby then side.
                        Assert.Equal(new[] { "322 " + lobby, "322 " + side }, channels.Select(l => string.Join(" ", l.Split(' ').Take(2))));
                        Assert.Contains("\"lobby\"", channels[0]);

                        a.Send("channel_switch", lobby);
                        a.Expect("100");
                        // Once alice switches, b receives a 402 line carrying alice's user id and
                        // the lobby id.
                        b.Expect("402 " + alice + " " + lobby);
                        b.Send("channel_switch", lobby);
                        b.Expect("100");
                        c.Send("channel_switch", side);
                        c.Expect("100");

                        // All three clients register by UDP before a sends. b shares lobby with a
                        // and gets the audio tagged with alice's id, while c in side gets nothing
                        // within 2 s.
                        foreach (VoiceClient v in new[] { a, b, c })
                            v.RegisterUdp();
                        a.SendAudio(new byte[] { 1, 2, 3, 4 });
                        uint source;
                        Assert.Equal(new byte[] { 1, 2, 3, 4 }, b.ReceiveAudio(out source));
                        Assert.Equal((uint)alice, source);
                        Assert.Null(c.ReceiveAudio(out source));
                        // The udp_report replies of the sender a and the receiver b must differ as
                        // shown.
                        a.Send("udp_report");
                        a.Expect("119 1 0");
                        b.Send("udp_report");
                        b.Expect("119 0 1");

                        // measure goes out AES encoded and its 120 reply is read through the same
                        // key, which checks both directions after Encrypt.
                        a.Encrypt();
                        a.Send("measure");
                        a.Expect("120");
                    }
                }
            }
            finally
            {
                RemoveTestServers(db);
            }
        }

        [Fact]
        public void ProtocolDefinitionListsExactlyTheCommandsInTheBuild()
        {
            var protocol = new ProtocolDef(File.ReadAllText(Path.Combine(TestServer.OutDir, "protocol.xml")));
            // Only direct subclasses of Command are counted, each created through its
            // parameterless constructor. Their sorted names must equal the sorted protocol
            // commands, duplicates included.
            var commands = typeof(Command).Assembly.GetTypes().Where(t => t.BaseType == typeof(Command))
                .Select(t => ((Command)Activator.CreateInstance(t)).__n5feceb66ffc86f38d952786c());
            Assert.Equal(commands.OrderBy(n => n), protocol.Commands.Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void SilentClientIsDroppedAfterPingKickTimeAndLogoutEndsSession()
        {
            DbConn db = TestServer.Database();
            RemoveTestServers(db);
            LoginInfo open = AddServer(db, "ping", false);
            AddChannel(db, open, "lobby");
            try
            {
                using (TestServer server = new TestServer("pinginterval", "1", "pingkickinterval", "2"))
                {
                    server.WaitStarted();
                    using (VoiceClient silent = LoggedIn(open, "silent", null), live = LoggedIn(open, "live", null))
                    {
                        // For six seconds, live answers every 108 line with ping_response while
                        // silent sends nothing. silent's lines queue up meanwhile, so its Expect
                        // calls below read them from the start.
                        for (DateTime until = DateTime.Now.AddSeconds(6); DateTime.Now < until;)
                        {
                            live.Expect("108");
                            live.Send("ping_response");
                        }
                        silent.Expect("108");
                        // After its first 108, silent must receive 109 and then be disconnected,
                        // with PING TIMEOUT in the server log.
                        silent.Expect("109");
                        Assert.True(silent.WaitClosed());
                        Assert.Contains("PING TIMEOUT", server.Log);

                        // logout is also answered by 109, and then the server closes the
                        // connection.
                        live.Send("logout");
                        live.Expect("109");
                        Assert.True(live.WaitClosed());
                    }
                }
            }
            finally
            {
                RemoveTestServers(db);
            }
        }
    }
}
