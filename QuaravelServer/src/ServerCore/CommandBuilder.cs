/*
 * Turns every reply of the server into one UTF-8 line: a three-digit code followed by zero or more
 * space-separated params, kept as bytes in afu. Each public factory fixes one code and the order
 * of its params and passes them to B. B writes the code and lets Append render each param by its
 * runtime type. The record helpers at the end flatten a channel, voice group, virtual channel or
 * subscription into an object array that Append unrolls in place, so several lines share one field
 * order. Many factories share a name and differ only in parameter types, so the compiler's
 * overload choice decides which code goes out.
 */
using System;
using System.Globalization;
using System.Text;
using Quaravel.API;

namespace ServerCore
{
    /// <summary>
    /// Builds the server's reply lines, "&lt;3-digit code&gt; &lt;params&gt;", for voice clients and the hoster
    /// interface. Params are separated by spaces: text quoted and urlencoded (Tools.encode, as CommandLineParser and
    /// CommandTree read it back), numbers as digits, flags as 1/0, dates as yyyyMMddHHmmss. afu holds the line
    /// without terminator: the hoster interface writes afs after it, a client package carries its own length.
    /// Codes: 1xx success/info, 2xx and 5xx errors, 3xx list markers and data lines, 4xx notifications.
    /// </summary>
    public sealed class CommandBuilder
    {
        /// <summary>
        /// Two bytes, CR and LF. afu never contains them, so a hoster interface reply written
        /// without them after afu is left unterminated.
        /// </summary>
        public const string afs = "\r\n";

        /// <summary>
        /// Set once by the constructor to the UTF-8 bytes of the whole line. A length taken from it
        /// counts bytes, and for non-ASCII text that is more than the character count.
        /// </summary>
        public byte[] afu;

        /// <summary>
        /// Private, so instances come only from the factories, and every afu begins with a code.
        /// </summary>
        private CommandBuilder(string line) { afu = Encoding.UTF8.GetBytes(line); }

        /// <summary>
        /// B(402, 7, 3) starts with "402", and Append adds " 7" and " 3", giving the bytes of "402
        /// 7 3". B(100) with no args gives just "100".
        /// </summary>
        private static CommandBuilder B(int code, params object[] args) { StringBuilder line = new StringBuilder(code.ToString()); Append(line, args); return new CommandBuilder(line.ToString()); }

        /// <summary>
        /// Recursive, so an object[] anywhere in args is expanded in place. A channel line
        /// therefore gets its fields as separate params; otherwise Convert.ToString would write the
        /// array's type name.
        /// </summary>
        private static void Append(StringBuilder line, object[] args)
        {
            // Params keep the order of args, which is the order readers parse them in. Reordering
            // the arguments in a factory changes the wire format.
            foreach (object v in args)
            {
                // The tests run in this order. A nested object[] is unrolled first. Strings go
                // through afw, bools become 1 or 0, and DateTime goes through Tools.dateToString.
                // Anything else uses the invariant culture, so 2.5 is written "2.5" even where the
                // current culture uses a comma. An enum reaching the last branch would be written
                // by its member name, which is why callers below cast enums to int.
                if (v is object[]) Append(line, (object[])v);
                else line.Append(' ').Append(v is string ? afw((string)v) : v is bool ? ((bool)v ? "1" : "0") : v is DateTime ? Tools.dateToString((DateTime)v) : Convert.ToString(v, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>One text param as it goes on the line (DataRecord builds its records with it).</summary>
        public static string afw(string value) { return Tools.encode(value ?? ""); }

        /// <summary>The session id under which a client's pending (blocked) entry is kept.</summary>
        public static int SESSION_ID(int sessionId) { return sessionId; }

        // ---- 1xx: success and information for the receiver ----
        public static CommandBuilder aif() { return B(100); }                                   // ok
        public static CommandBuilder Hello() { return B(101); }                                 // voice server greeting
        public static CommandBuilder CreateGoodbye() { return B(102); }                         // bye
        public static CommandBuilder Handshake() { return B(103); }                             // send login/anonlogin now
        public static CommandBuilder aih() { return B(104); }                                   // logged in
        public static CommandBuilder Info(string text) { return B(105, text); }                 // message of the day, public key
        public static CommandBuilder Redirect(string address) { return B(106, address); }       // use the other server
        /// <summary>
        /// Skips B, so the nonce is neither quoted nor encoded. It follows a single space exactly
        /// as given, and that is what the reader sees.
        /// </summary>
        public static CommandBuilder CreateChallenge(string nonce) { return new CommandBuilder("107 " + nonce); } // raw: svctl hashes it as read
        public static CommandBuilder PING() { return B(108); }
        public static CommandBuilder Disconnect() { return B(109); }                            // you are disconnected
        /// <summary>
        /// Four params in order: token status and max users as digits, then version and platform as
        /// encoded text. For example, afv(1, 50, v, p) gives "110 1 50 " followed by the two
        /// encoded strings.
        /// </summary>
        public static CommandBuilder afv(int tokenStatus, int maxUsers, string version, string platform) { return B(110, tokenStatus, maxUsers, version, platform); }
        /// <summary>
        /// afx is overloaded across many codes: afx("x") builds 111, afx(3) builds 116, afx(3, 4)
        /// builds 334, afx(3, "x") builds 405 and afx() builds 321. The argument types a caller
        /// passes decide the code.
        /// </summary>
        public static CommandBuilder afx(string serverName) { return B(111, serverName); }
        /// <summary>
        /// Shares its name with the public afw(string) helper, which returns encoded text instead
        /// of a CommandBuilder. afw(7) builds "112 7", while afw("7") yields only an encoded string
        /// and never a line.
        /// </summary>
        public static CommandBuilder afw(int serverId) { return B(112, serverId); }
        public static CommandBuilder afz(string homepage) { return B(113, homepage); }
        public static CommandBuilder CreateWelcome() { return B(114); }                         // hoster interface greeting
        /// <summary>
        /// afz(2, 10) builds "115 2 10". A single int, afz(2), builds 233 instead, and afz("x")
        /// builds 113, so dropping an argument silently switches the code.
        /// </summary>
        public static CommandBuilder afz(int instances, int slots) { return B(115, instances, slots); } // licence limits
        public static CommandBuilder afx(int userId) { return B(116, userId); }                 // your user id
        public static CommandBuilder agb(string welcome) { return B(117, welcome); }            // server description
        /// <summary>
        /// afy(5) is 118 and afy(5, 6) is 119. afy() is the 323 marker and afy(D) is the 401
        /// notification.
        /// </summary>
        public static CommandBuilder afy(int channelId) { return B(118, channelId); }           // channel password accepted
        public static CommandBuilder afy(int outgoing, int incoming) { return B(119, outgoing, incoming); } // udp report
        public static CommandBuilder aik() { return B(120); }                                   // measure
        /// <summary>
        /// age(string) builds 121, but age(int) builds 133 and age(int, int) builds 336. A password
        /// made only of digits must be passed as a string, or it turns into a different line.
        /// </summary>
        public static CommandBuilder age(string password) { return B(121, password); }          // temporary password
        /// <summary>
        /// H(int) is 122, H() is 351 and lowercase i(int) is 123. Names that differ only in case or
        /// argument count build unrelated codes.
        /// </summary>
        public static CommandBuilder H(int userId) { return B(122, userId); }                   // muted
        public static CommandBuilder i(int userId) { return B(123, userId); }                   // unmuted
        public static CommandBuilder aip() { return B(124); }                                   // you may register now
        public static CommandBuilder aiq() { return B(125); }                                   // registered
        public static CommandBuilder a(string plugin) { return B(126, plugin); }                // plugin exists
        public static CommandBuilder agd(string text) { return B(127, text); }                  // progress
        /// <summary>
        /// C(int) builds 128, C() the 348 marker and C(int, int) the 406 notification. Likewise
        /// E(int) below is 129 while E() is 302.
        /// </summary>
        public static CommandBuilder C(int serverId) { return B(128, serverId); }               // server created
        public static CommandBuilder E(int serverId) { return B(129, serverId); }               // server started
        public static CommandBuilder D(int serverId) { return B(130, serverId); }               // server modified
        /// <summary>
        /// f(int) is 131. The argumentless f() is the 303 list marker.
        /// </summary>
        public static CommandBuilder f(int serverId) { return B(131, serverId); }               // server stopped
        public static CommandBuilder c(int userId) { return B(132, userId); }                   // user created
        public static CommandBuilder age(int userId) { return B(133, userId); }                 // user modified
        public static CommandBuilder ail() { return B(134); }                                   // your account was deleted
        public static CommandBuilder VoiceGroupNoPassword(int groupId) { return B(135, groupId); }
        public static CommandBuilder Ok() { return B(136); }
        public static CommandBuilder prSuccess() { return B(138); }
        public static CommandBuilder roleCreated(int roleId) { return B(139, roleId); }
        /// <summary>
        /// Builds 140, separate from the 128 that C(int) builds. serverStarted likewise builds 141
        /// rather than E(int)'s 129.
        /// </summary>
        public static CommandBuilder serverCreated(int serverId) { return B(140, serverId); }
        public static CommandBuilder serverStarted(int serverId) { return B(141, serverId); }
        public static CommandBuilder VChannelCreated(int id) { return B(142, id); }
        public static CommandBuilder VChannelModified(int id) { return B(143, id); }
        public static CommandBuilder VChannelStats(int count) { return B(144, count); }
        /// <summary>
        /// SESSION_ID returns its argument unchanged. The key a pending entry is kept under is
        /// therefore the same number this line sends, e.g. "145 42" for session 42.
        /// </summary>
        public static CommandBuilder SessionId(int sessionId) { return B(145, sessionId); } // your session id (send it over UDP)

        // ---- 2xx: errors of the session, the hoster interface and the core commands ----
        public static CommandBuilder V() { return B(200); }                                     // internal error
        /// <summary>
        /// U() is 201 and u() is 202. Likewise V() is 200 and v() is 205, so the case of the name
        /// selects the error.
        /// </summary>
        public static CommandBuilder U() { return B(201); }                                     // log in first
        public static CommandBuilder u() { return B(202); }                                     // permission denied
        public static CommandBuilder Z() { return B(203); }                                     // invalid parameter
        /// <summary>
        /// 204, 206 and 207 take the same three params in the same order: the command as encoded
        /// text, then the expected and given counts as digits. Only the code differs, so the
        /// compiler cannot catch a call to the wrong one of the three.
        /// </summary>
        public static CommandBuilder afw(string command, int expected, int given) { return B(204, command, expected, given); } // too few arguments
        public static CommandBuilder v() { return B(205); }                                     // login failed
        public static CommandBuilder afv(string command, int expected, int given) { return B(206, command, expected, given); } // too many arguments
        public static CommandBuilder INVALID_USAGE_1(string command, int expected, int given) { return B(207, command, expected, given); }
        public static CommandBuilder PARSE_ERROR() { return B(208); }
        public static CommandBuilder NOTIFY_AUTH_FAIL() { return B(209); }                      // command not permitted
        public static CommandBuilder Banned() { return B(210); }                                // address banned
        public static CommandBuilder ServerFull() { return B(211); }
        public static CommandBuilder X() { return B(212); }                                     // user limit reached
        public static CommandBuilder agw() { return B(213); }                                   // client too old
        public static CommandBuilder agl() { return B(214); }                                   // not a member of this server
        public static CommandBuilder ahc() { return B(215); }                                   // nickname in use
        /// <summary>
        /// afw(string, string) is 216. With the same two string types, afv builds 409 and afx
        /// builds 416, so the method name alone picks the code.
        /// </summary>
        public static CommandBuilder afw(string message, string altServer) { return B(216, message, altServer); } // maintenance
        public static CommandBuilder agh() { return B(217); }                                   // server not found
        public static CommandBuilder agg() { return B(218); }                                   // port in use
        public static CommandBuilder ahk() { return B(219); }                                   // port used by another server
        public static CommandBuilder ahs() { return B(220); }                                   // slot limit exceeded
        public static CommandBuilder agj() { return B(221); }                                   // server could not start
        public static CommandBuilder agt() { return B(222); }                                   // server start failed
        public static CommandBuilder agi() { return B(223); }                                   // server not running
        public static CommandBuilder agu() { return B(224); }                                   // server stop failed
        public static CommandBuilder z() { return B(225); }                                     // user name exists
        public static CommandBuilder ahl() { return B(226); }                                   // registration name exists
        public static CommandBuilder y() { return B(227); }                                     // user not found
        public static CommandBuilder agk() { return B(228); }                                   // user is no guest
        public static CommandBuilder ahd() { return B(229); }                                   // password too short
        public static CommandBuilder agz() { return B(230); }                                   // ban not found
        public static CommandBuilder w() { return B(231); }                                     // channel not found
        public static CommandBuilder W() { return B(232); }                                     // cannot join channel
        /// <summary>
        /// Unlike most errors it carries an id, the channel's. The voice group counterpart,
        /// WrongVoiceGroupPassword, carries the group id under 532.
        /// </summary>
        public static CommandBuilder afz(int channelId) { return B(233, channelId); }           // wrong channel password
        public static CommandBuilder agm() { return B(234); }                                   // already in channel
        public static CommandBuilder agx() { return B(235); }                                   // channel full
        public static CommandBuilder aio() { return B(236); }                                   // banned from channel
        public static CommandBuilder agn() { return B(237); }                                   // role not found
        public static CommandBuilder ago() { return B(238); }                                   // role of another server
        public static CommandBuilder ahf() { return B(239); }                                   // plugin not found
        public static CommandBuilder ahg() { return B(240); }                                   // plugin already active
        public static CommandBuilder ahh() { return B(241); }                                   // plugin not active
        public static CommandBuilder ahi() { return B(242); }                                   // no server plugin
        public static CommandBuilder ahj() { return B(243); }                                   // plugin takes no client data
        public static CommandBuilder ahz() { return B(244); }                                   // codec exists
        public static CommandBuilder aia() { return B(245); }                                   // codec not found
        public static CommandBuilder aib() { return B(246); }                                   // codec in use

        // ---- 3xx: list markers and data lines ----
        public static CommandBuilder e() { return B(300); }                                     // server list
        /// <summary>
        /// Ten LoginInfo fields, with ph after pj. The 304 shortlist below sends only pg and pi,
        /// the first two of these.
        /// </summary>
        public static CommandBuilder afv(LoginInfo s) { return B(301, s.pg, s.pi, s.pj, s.ph, s.pm, s.pn, s.po, s.pp, s.pq, s.pr); }
        public static CommandBuilder E() { return B(302); }
        public static CommandBuilder f() { return B(303); }                                     // server shortlist
        public static CommandBuilder afw(LoginInfo s) { return B(304, s.pg, s.pi); }
        public static CommandBuilder F() { return B(305); }
        public static CommandBuilder a() { return B(306); }                                     // server memberships
        /// <summary>
        /// afv(int, int) is 307. The other two-int factories build 115 (afz), 119 (afy), 334 (afx),
        /// 336 (age), 402 (aga), 403 (agb), 406 (C) and 407 (a). All share the int-int shape, so a
        /// wrong name still compiles.
        /// </summary>
        public static CommandBuilder afv(int userId, int serverId) { return B(307, userId, serverId); }
        public static CommandBuilder A() { return B(308); }
        public static CommandBuilder g() { return B(309); }                                     // running servers
        /// <summary>
        /// The name is encoded text, followed by id, max users, users and port as digits. For
        /// example, afv(n, 1, 50, 12, 4000) ends in " 1 50 12 4000".
        /// </summary>
        public static CommandBuilder afv(string name, int id, int maxUsers, int users, int port) { return B(310, name, id, maxUsers, users, port); }
        public static CommandBuilder G() { return B(311); }
        public static CommandBuilder l() { return B(312); }                                     // installed plugins
        /// <summary>
        /// getPluginType() is cast to int so the type goes out as a number; uncast, Append's last
        /// branch would write the enum member's name. The major and minor versions are two separate
        /// params.
        /// </summary>
        public static CommandBuilder afv(Plugin p) { return B(313, p.getID(), p.getName(), p.getDescription(), p.getVersionMajor(), p.getVersionMinor(), (int)p.getPluginType()); }
        public static CommandBuilder L() { return B(314); }
        public static CommandBuilder m() { return B(315); }                                     // plugins of a server
        public static CommandBuilder afv(PluginEntry p) { return B(316, p.oh, p.oi, p.oj, p.ok); }
        public static CommandBuilder M() { return B(317); }
        public static CommandBuilder S() { return B(318); }                                     // codecs
        public static CommandBuilder afv(ChannelToken t) { return B(319, t.mt, t.mv, t.mu); }
        public static CommandBuilder t() { return B(320); }
        public static CommandBuilder afx() { return B(321); }                                   // channels
        /// <summary>
        /// Ch unrolls to 21 params. The ninth is only a flag: 1 when c.ls is non-empty and 0 when
        /// it is null or empty, so the content of ls never goes on the line. The same 21-param
        /// layout is used by 322, 358, 363, 415 and 419.
        /// </summary>
        public static CommandBuilder afw(Channel2 c) { return B(322, Ch(c)); }
        public static CommandBuilder afy() { return B(323); }
        public static CommandBuilder P() { return B(324); }                                     // voice groups
        public static CommandBuilder afv(VoiceGroup2 g) { return B(325, Vg(g)); }
        public static CommandBuilder q() { return B(326); }
        public static CommandBuilder R() { return B(327); }                                     // your voice group keys
        /// <summary>
        /// Key gives three params, which 379 and 381 share.
        /// </summary>
        public static CommandBuilder afv(Subscription k) { return B(328, Key(k)); }
        public static CommandBuilder s() { return B(329); }
        public static CommandBuilder afz() { return B(330); }                                   // users online
        /// <summary>
        /// Starts with the same five user fields as 341 and 401 (qm, qn, qt, qr, qs), then adds the
        /// caller's channel id and status, seven params in all.
        /// </summary>
        public static CommandBuilder afv(D u, int channelId, int status) { return B(331, u.qm, u.qn, u.qt, u.qr, u.qs, channelId, status); }
        public static CommandBuilder aga() { return B(332); }
        public static CommandBuilder Q() { return B(333); }                                     // voice group members
        public static CommandBuilder afx(int groupId, int userId) { return B(334, groupId, userId); }
        public static CommandBuilder r() { return B(335); }
        public static CommandBuilder age(int channelId, int userId) { return B(336, channelId, userId); } // has voice in channel
        public static CommandBuilder n() { return B(337); }                                     // your virtual channels
        /// <summary>
        /// Vc gives five params in a fixed order, shared with 368 and 370.
        /// </summary>
        public static CommandBuilder afv(VirtualChannel v) { return B(338, Vc(v)); }
        public static CommandBuilder N() { return B(339); }
        public static CommandBuilder agb() { return B(340); }                                   // users
        /// <summary>
        /// The five shared user fields plus qv, six params. 344 below sends only qm and qn.
        /// </summary>
        public static CommandBuilder afv(D u) { return B(341, u.qm, u.qn, u.qt, u.qr, u.qs, u.qv); }
        public static CommandBuilder agc() { return B(342); }
        public static CommandBuilder agd() { return B(343); }                                   // user shortlist
        public static CommandBuilder afw(D u) { return B(344, u.qm, u.qn); }
        public static CommandBuilder age() { return B(345); }
        public static CommandBuilder c() { return B(346); }                                     // roles of a user
        public static CommandBuilder afv(Role r) { return B(347, r.oo, r.op, r.oq, r.os); }
        public static CommandBuilder C() { return B(348); }
        public static CommandBuilder h() { return B(349); }                                     // role assignments of a user
        public static CommandBuilder afv(int userId, int roleId, int channelId) { return B(350, userId, roleId, channelId); }
        public static CommandBuilder H() { return B(351); }
        /// <summary>
        /// The permission name is encoded text, followed by value, limit, admin and server id as
        /// digits. 353 closes a run of these.
        /// </summary>
        public static CommandBuilder afw(string permission, int value, int limit, int admin, int serverId) { return B(352, permission, value, limit, admin, serverId); }
        public static CommandBuilder aij() { return B(353); }                                   // end of your permissions
        /// <summary>
        /// The whole export line goes as a single encoded text param.
        /// </summary>
        public static CommandBuilder ben(string line) { return B(354, line); }                  // export data
        public static CommandBuilder p() { return B(355); }
        /// <summary>
        /// The long user record, 13 params. qp and qq sit between qt and qr, so it agrees with the
        /// 331/341/401 prefix only in qm, qn and qt.
        /// </summary>
        public static CommandBuilder afx(D u) { return B(356, u.qm, u.qn, u.qt, u.qp, u.qq, u.qr, u.qs, u.qu, u.qv, u.qw, u.qx, u.qy, u.qz); }
        /// <summary>
        /// 22 LoginInfo params. Unlike 301, po comes before pn here and pv before pu, so a reader
        /// of one line cannot reuse the other's field order.
        /// </summary>
        public static CommandBuilder afx(LoginInfo s) { return B(357, s.pg, s.pi, s.pj, s.ph, s.pm, s.po, s.pn, s.pp, s.pq, s.pr, s.ps, s.pt, s.pv, s.pu, s.pw, s.px, s.py, s.pz, s.qa, s.qb, s.qc, s.qd); }
        public static CommandBuilder afz(Channel2 c) { return B(358, Ch(c)); }                  // channel you joined
        /// <summary>
        /// The 21 channel params are followed by createdBy as a 22nd param, encoded as text.
        /// </summary>
        public static CommandBuilder ChannelDetails(Channel2 c, string createdBy) { return B(363, Ch(c), createdBy); }
        public static CommandBuilder BanListBegin() { return B(364); }
        /// <summary>
        /// Six params in this order. Any bool among them becomes 1/0 and any DateTime goes through
        /// Tools.dateToString, by Append's dispatch.
        /// </summary>
        public static CommandBuilder BanListEntry(ChannelBan b) { return B(365, b.channel_id, b.user_id, b.date, b.banned_by, b.reason, b.endtime); }
        public static CommandBuilder BanListEnd() { return B(366); }
        public static CommandBuilder VChannelListBegin() { return B(367); }
        public static CommandBuilder VChannelListItem(VirtualChannel v) { return B(368, Vc(v)); }
        public static CommandBuilder VChannelListEnd() { return B(369); }
        public static CommandBuilder VChannelInfo(VirtualChannel v) { return B(370, Vc(v)); }
        public static CommandBuilder VChannelMembersBegin() { return B(371); }
        public static CommandBuilder VChannelMember(int id, int kind, int targetId) { return B(372, id, kind, targetId); }
        public static CommandBuilder VChannelMembersEnd() { return B(373); }
        public static CommandBuilder VoiceGroupListBegin() { return B(374); }
        public static CommandBuilder VoiceGroupListItem(VoiceGroup2 g) { return B(375, Vg(g)); }
        public static CommandBuilder VoiceGroupListEnd() { return B(376); }
        public static CommandBuilder VoiceGroupInfo(VoiceGroup2 g) { return B(377, Vg(g)); }
        public static CommandBuilder VoiceGroupKeyListBegin() { return B(378); }
        public static CommandBuilder VoiceGroupKeyListItem(Subscription k) { return B(379, Key(k)); }
        public static CommandBuilder VoiceGroupKeyListEnd() { return B(380); }
        public static CommandBuilder VoiceGroupKeyInfo(Subscription k) { return B(381, Key(k)); }
        public static CommandBuilder prtList() { return B(382); }                               // roles
        /// <summary>
        /// listItem is overloaded by argument type: Role gives 383, RolePermission 387,
        /// PermissionDefinition 390, three ints 393 and Bans 396. The Role form shares its four
        /// fields with 347 and 385.
        /// </summary>
        public static CommandBuilder listItem(Role r) { return B(383, r.oo, r.op, r.oq, r.os); }
        public static CommandBuilder prtList_end() { return B(384); }
        public static CommandBuilder roleInfo(Role r) { return B(385, r.oo, r.op, r.oq, r.os); }
        public static CommandBuilder rolePermissionList() { return B(386); }
        public static CommandBuilder listItem(RolePermission p) { return B(387, p.oy, p.oz, p.pa, p.pb); }
        public static CommandBuilder rolePermissionList_end() { return B(388); }
        public static CommandBuilder svPermList() { return B(389); }                            // permission definitions
        /// <summary>
        /// nr and DataType are cast to int so Append writes numbers rather than enum names. The
        /// eight params end with the minimum and maximum value.
        /// </summary>
        public static CommandBuilder listItem(PermissionDefinition d) { return B(390, d.no, d.np, d.Description, (int)d.nr, (int)d.DataType, d.nt, d.MinValue, d.MaxValue); }
        public static CommandBuilder svPermList_end() { return B(391); }
        public static CommandBuilder prUserRoleList() { return B(392); }
        /// <summary>
        /// 393's three ints are user, server and role, while the three-int afv (350) takes user,
        /// role and channel. Calling one in place of the other still compiles.
        /// </summary>
        public static CommandBuilder listItem(int userId, int serverId, int roleId) { return B(393, userId, serverId, roleId); }
        public static CommandBuilder prUserRoleList_end() { return B(394); }
        public static CommandBuilder prBanList() { return B(395); }                             // server bans
        public static CommandBuilder listItem(Bans b) { return B(396, b.ky, b.kz, b.la, b.lb, b.lc, b.ld); }
        public static CommandBuilder prBanList_end() { return B(397); }

        // ---- 4xx: notifications ----
        public static CommandBuilder DISCONNECTED(int userId) { return B(400, userId); }
        /// <summary>
        /// The five shared user fields, without the channel and status that 331 appends.
        /// </summary>
        public static CommandBuilder afy(D u) { return B(401, u.qm, u.qn, u.qt, u.qr, u.qs); } // logged in
        public static CommandBuilder aga(int userId, int channelId) { return B(402, userId, channelId); } // changed channel
        public static CommandBuilder agb(int userId, int status) { return B(403, userId, status); }
        public static CommandBuilder afw(int userId, string name) { return B(404, userId, name); }
        public static CommandBuilder afx(int userId, string awayMessage) { return B(405, userId, awayMessage); }
        public static CommandBuilder C(int userId, int recording) { return B(406, userId, recording); }
        public static CommandBuilder a(int channelId, int userId) { return B(407, channelId, userId); } // voice taken
        /// <summary>
        /// afv(int, string) is 408, afw(int, string) is 404 and afx(int, string) is 405. The
        /// parameter shape is identical, so the name is the only thing that chooses among them.
        /// </summary>
        public static CommandBuilder afv(int userId, string message) { return B(408, userId, message); } // server message
        public static CommandBuilder afv(string plugin, string data) { return B(409, plugin, data); }
        public static CommandBuilder A(string plugin) { return B(410, plugin); }                // plugin activated
        public static CommandBuilder b(string plugin) { return B(411, plugin); }                // plugin deactivated
        /// <summary>
        /// Sends the same three ChannelToken fields, in the same order, as the 319 list line.
        /// </summary>
        public static CommandBuilder afw(ChannelToken t) { return B(412, t.mt, t.mv, t.mu); }   // codec added
        public static CommandBuilder afv(string codec, int quality) { return B(413, codec, quality); } // codec removed
        /// <summary>
        /// 413's codec and quality come first, then the new codec and quality, four params in all.
        /// </summary>
        public static CommandBuilder afv(string codec, int quality, string newCodec, int newQuality) { return B(414, codec, quality, newCodec, newQuality); }
        public static CommandBuilder afx(Channel2 c) { return B(415, Ch(c)); }                  // channel changed
        public static CommandBuilder afx(string bannerUrl, string linkUrl) { return B(416, bannerUrl, linkUrl); }
        /// <summary>
        /// 417 takes two ids: the affected user first, then the acting user.
        /// </summary>
        public static CommandBuilder CreateCommand(int userId, int byUserId) { return B(417, userId, byUserId); } // removed by an admin
        public static CommandBuilder ChannelDeleted(int channelId) { return B(418, channelId); }
        public static CommandBuilder ChannelCreated(Channel2 c) { return B(419, Ch(c)); }
        /// <summary>
        /// Only three channel fields: ll, lm and A, the first, second and twentieth params of Ch's
        /// layout. A reader must not expect the full 21.
        /// </summary>
        public static CommandBuilder ChannelOrderUpdate(Channel2 c) { return B(421, c.ll, c.lm, c.A); }
        /// <summary>
        /// by is sent as encoded text, unlike the acting user's id in 417, which is digits.
        /// </summary>
        public static CommandBuilder KickUser(int userId, string by) { return B(422, userId, by); }
        public static CommandBuilder VoiceGroupCreated(VoiceGroup2 g) { return B(425, Vg(g)); }
        public static CommandBuilder VoiceGroupDeleted(int groupId) { return B(426, groupId); }
        public static CommandBuilder VoiceGroupModified(VoiceGroup2 g) { return B(427, Vg(g)); }
        public static CommandBuilder VoiceGroupJoined(int groupId, int userId) { return B(428, groupId, userId); }
        public static CommandBuilder VoiceGroupLeft(int groupId, int userId) { return B(429, groupId, userId); }

        // ---- 5xx: errors of the channel, voice group, virtual channel, role and ban commands ----
        public static CommandBuilder InternalError() { return B(501); }
        /// <summary>
        /// Like most 5xx factories it takes no params, so afu holds only the three digits, "502".
        /// </summary>
        public static CommandBuilder InternalServerError() { return B(502); }
        public static CommandBuilder AccessDenied() { return B(505); }
        public static CommandBuilder MissingPermission() { return B(506); }
        public static CommandBuilder ChannelNameExists() { return B(508); }
        public static CommandBuilder ParentSelf() { return B(509); }
        public static CommandBuilder NoSubChannels() { return B(510); }
        public static CommandBuilder UnknownSoundGroup() { return B(511); }
        public static CommandBuilder BanExists() { return B(514); }
        public static CommandBuilder LoginRejectAnonymous() { return B(515); }
        /// <summary>
        /// One of the few 5xx lines with params: the address as encoded text, then the limit as
        /// digits. For example, a limit of 3 ends the line in " 3".
        /// </summary>
        public static CommandBuilder LoginRejectIpLimit(string ip, int maxConnections) { return B(518, ip, maxConnections); }
        public static CommandBuilder VChannelNotFound() { return B(521); }
        public static CommandBuilder VChannelNameInUse() { return B(522); }
        public static CommandBuilder VChannelLimitReached() { return B(523); }
        public static CommandBuilder MemberAlreadyAdded() { return B(524); }
        public static CommandBuilder MemberNotFound() { return B(525); }
        public static CommandBuilder MemberTargetNotFound() { return B(526); }
        public static CommandBuilder VoiceGroupNotFound() { return B(527); }
        public static CommandBuilder VoiceGroupNameInUse() { return B(528); }
        public static CommandBuilder VoiceGroupKeyNotFound() { return B(529); }
        public static CommandBuilder AlreadyInVoiceGroup() { return B(530); }
        public static CommandBuilder NotInVoiceGroup() { return B(531); }
        /// <summary>
        /// The group id is its only param, just as 233 carries only the channel id.
        /// </summary>
        public static CommandBuilder WrongVoiceGroupPassword(int groupId) { return B(532, groupId); }
        public static CommandBuilder InvalidVoiceGroup() { return B(533); }
        public static CommandBuilder InvalidChannel() { return B(534); }
        public static CommandBuilder InvalidCodec() { return B(535); }
        public static CommandBuilder InvalidName() { return B(536); }
        public static CommandBuilder DomainNotFound() { return B(537); }
        public static CommandBuilder RoleNotFound() { return B(538); }
        public static CommandBuilder prErrorIntDatabase() { return B(539); }
        public static CommandBuilder prPermissionDenied() { return B(540); }
        public static CommandBuilder prRoleNotFound() { return B(541); }
        public static CommandBuilder prRoleSourcePermissionDenied() { return B(542); }
        public static CommandBuilder prRevokePermissionDenied() { return B(543); }
        public static CommandBuilder prPermissionTypeNotFound() { return B(544); }
        public static CommandBuilder prUserIdNotFound() { return B(545); }
        public static CommandBuilder prServerIdNotFound() { return B(546); }
        public static CommandBuilder prServerIdAlreadyMember() { return B(547); }
        public static CommandBuilder prServerIdOwnerPermDenied() { return B(548); }
        public static CommandBuilder prServerIdErrNotCreated() { return B(549); }
        public static CommandBuilder prDuplicate() { return B(550); }
        public static CommandBuilder prBadParameter() { return B(551); }
        public static CommandBuilder prAddrAlreadyBanned() { return B(552); }
        public static CommandBuilder svrServerNotFound() { return B(553); }

        // ---- record fields shared by several lines ----
        private static object[] Ch(Channel2 c) { return new object[] { c.ll, c.lm, c.lp, c.lq, c.lr, c.lo, c.lu, c.lv, !string.IsNullOrEmpty(c.ls), c.lw, c.lx, c.ly, c.lz, c.ma, c.mb, c.mc, c.md, c.me, c.a, c.A, c.b }; }
        /// <summary>
        /// Eleven entries. created_by, date_created and the four trailing values are rendered by
        /// Append's type dispatch, so their types decide whether they become digits, 1/0 or a date
        /// string.
        /// </summary>
        private static object[] Vg(VoiceGroup2 g) { return new object[] { g.sv, g.sw, g.sx, !string.IsNullOrEmpty(g.sy), g.sz, g.created_by, g.date_created, g.moderated, g.hidden, g.no_anonymous, g.admin_only }; }
        /// <summary>
        /// Five entries in a fixed order for 338, 368 and 370.
        /// </summary>
        private static object[] Vc(VirtualChannel v) { return new object[] { v.se, v.name, v.owner_id, v.server_id, v.shortcuts }; }
        /// <summary>
        /// Three entries in a fixed order for 328, 379 and 381.
        /// </summary>
        private static object[] Key(Subscription k) { return new object[] { k.tl, k.tm, k.tn }; }
    }
}
