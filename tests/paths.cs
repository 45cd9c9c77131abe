/*
 * Checks the layers under the center calls: the myIO codec, the splitting of frames into 51-byte
 * datagrams, acks and resends through the session's lack table, duplicate ack ids, reassembly,
 * reply timeouts and heartbeats. Most tests connect a session to a bare loopback socket from
 * bare(). They read its datagrams by hand and feed it frames built with GameServer.datagrams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace socketplugin {
    /// <summary>
    /// The rules the jobs rest on: the codec, packets, acks, resends, timeouts and heartbeats.
    /// </summary>
    public class paths : net {
        [Fact]
        public void every_type_reads_back_as_written() {
            var m = new Message(0);
            // Over 255 characters long, with two non-ASCII characters.
            string text = new string('x', 300) + "é€";
            myIO.writeByte(200, m);
            myIO.writeBoolean(true, m);
            myIO.writeShort(-240, m);
            myIO.writeChar('€', m);
            myIO.writeInt(-123456789, m);
            myIO.writeLong(-1234567890123L, m);
            myIO.writeDouble(-2.5e-3, m);
            myIO.writeString(text, m);
            myIO.writeString(null, m);
            myIO.writeArrayString(new[] { "a", "" }, m);
            myIO.writeArrayInt(new[] { -1, 70000 }, m);
            myIO.writeArrayByte(new[] { 0, 255 }, m);
            myIO.write(new byte[] { 9, 8, 7, 6 }, 1, 2, m);
            // Reads start from the position set here, so it must go back to the start after the
            // writes.
            m.getBuffer().setPosition(0);
            Assert.Equal(200, myIO.readByte(m));
            Assert.True(myIO.readBoolean(m));
            Assert.Equal(-240, myIO.readShort(m));
            Assert.Equal('€', myIO.readChar(m));
            Assert.Equal(-123456789, myIO.readInt(m));
            Assert.Equal(-1234567890123L, myIO.readLong(m));
            Assert.Equal(-2.5e-3, myIO.readDouble(m));
            Assert.Equal(text, myIO.readString(m));
            // A string written as null reads back as an empty string.
            Assert.Equal("", myIO.readString(m));
            Assert.Equal(new[] { "a", "" }, myIO.readArrayString(m));
            Assert.Equal(new[] { -1, 70000 }, myIO.readArrayInt(m));
            Assert.Equal(new[] { 0, 255 }, myIO.readArrayByte(m));
            // write took two bytes from offset 1 of {9, 8, 7, 6}, so readBytes returns {8, 7}.
            Assert.Equal(new byte[] { 8, 7 }, myIO.readBytes(m));
            Assert.Equal(-5, myIO.bytes2Int(myIO.int2Bytes(-5)));
        }

        [Fact]
        public void connect_reaches_state_3_and_a_login_goes_out_in_51_byte_packets() {
            UdpClient udp;
            var g = bare(out udp);
            on(g).calllogin(g, "devA", "a name long enough for two packets", 1, 2, 50, 3, "VN");
            byte[] first = datagram(udp, 1);
            Assert.NotNull(first);
            // Byte 5 is the packet count, byte 4 the 1-based index and byte 6 the payload length.
            // A 100-byte frame makes (100 + 43) / 44 = 3 packets with lengths 44, 44 and 12.
            int count = first[5];
            Assert.True(count > 1);
            var all = new List<byte[]> { first };
            while (all.Count < count) {
                IPEndPoint from = null;
                byte[] d = udp.Receive(ref from);
                // Datagrams of other messages are skipped by comparing the packet id in the first
                // four bytes.
                if (d.Take(4).SequenceEqual(first.Take(4))) all.Add(d);
            }
            Assert.All(all, d => Assert.Equal(51, d.Length));
            Assert.Equal(Enumerable.Range(1, count), all.Select(d => (int)d[4]));
            Assert.All(all.Take(count - 1), d => Assert.Equal(44, d[6]));
        }
        [Fact]
        public void an_unacked_message_is_resent_until_its_ack_comes() {
            UdpClient udp;
            // Sent before the connect, it waits in lack and goes out with the resends.
            var g = bare(out udp, () => ShareNetWork.center.callchat("devA", "hi"));
            int id = g.session.lack.Keys.Single();
            byte[] first = datagram(udp, 53);
            byte[] again = datagram(udp, 53);
            // A resend gets a new packet id but keeps every byte after it, including the same ack
            // id.
            Assert.NotEqual(first.Take(4), again.Take(4));
            Assert.Equal(first.Skip(4), again.Skip(4));
            // A command 97 frame with ack -1 is itself not acknowledged. It carries the id of the
            // message it clears from lack.
            send(udp, g, GameServer.datagrams(97, -1, id));
            Assert.True(until(() => g.session.lack.Count == 0));
            Assert.Null(datagram(udp, 53, 1500));
            // The game keeps sending while the timer resends, each on its own thread.
            for (int i = 0; i < 1000; i++) {
                ShareNetWork.center.callchat("devA", "hi");
                Thread.Sleep(2);
            }
            // None of the 1000 unacknowledged chats is lost while the timer resends on its own
            // thread.
            Assert.Equal(1000, g.session.lack.Count);
        }

        [Fact]
        public void a_server_message_repeated_with_one_ack_id_is_acked_twice_and_handled_once() {
            UdpClient udp;
            var g = bare(out udp);
            send(udp, g, GameServer.datagrams(53, 7, "hi"));
            send(udp, g, GameServer.datagrams(53, 7, "hi"));
            send(udp, g, GameServer.datagrams(53, 8, "end"));
            // Waiting for "end" makes sure both earlier frames were handled first.
            Assert.NotNull(g.wait("chat end"));
            Assert.Equal(1, g.count("chat hi"));
            // One command 97 comes back for each of the three frames, the repeat included.
            for (int i = 0; i < 3; i++) Assert.NotNull(datagram(udp, 97));
        }

        [Fact]
        public void packets_out_of_order_are_joined_and_other_sizes_dropped() {
            UdpClient udp;
            var g = bare(out udp);
            var random = new Random(1);
            // The fixed seed gives the same 150 characters, in the range 33 to 999, on every run.
            string text = new string(Enumerable.Range(0, 150).Select(i => (char)random.Next(33, 1000)).ToArray());
            var packets = GameServer.datagrams(53, -1, text);
            Assert.True(packets.Count > 2);
            packets.Reverse();
            // These 50-byte datagrams are dropped, so the only chat delivered is the long text.
            send(udp, g, GameServer.datagrams(53, -1, "cut").Select(d => d.Take(50).ToArray()));
            send(udp, g, packets);
            Assert.Equal("chat " + text, g.wait("chat"));
            Assert.Equal(0, g.count("chat"));
        }

        [Fact]
        public void a_message_timeout_disconnects_only_when_no_reply_comes() {
            var a = player("devA");
            // Login's reply arrives within 1000 ms, so the session stays in state 3. Command 60
            // gets no reply here, so the next deadline ends in state 4.
            a.session.addmessagetimeout(3, 1000);
            on(a).calllogin(a, "devA", "ann", 1, 2, 50, 3, "VN");
            Assert.NotNull(a.wait("login"));
            Thread.Sleep(1500);
            Assert.Equal(3, a.session.iconnectudp);
            a.session.addmessagetimeout(60, 300);
            Assert.True(until(() => a.session.iconnectudp == 4));
        }

        [Fact]
        public void heartbeats_keep_the_link_stop_while_paused_and_drop_it_past_eight() {
            var a = player("devA");
            UdpClient udp;
            var b = bare(out udp);
            // Ann's counter falls to 0 because the server answers each heartbeat. Bob's bare
            // socket never answers, and from 9 his session drops to state 4.
            a.session.numbsendudp105 = 5;
            b.session.numbsendudp105 = 9;
            Assert.True(until(() => a.session.numbsendudp105 == 0 && b.session.iconnectudp == 4, 6000));
            Assert.Equal(0, a.session.numbreceiveudp105);
            Assert.Equal(3, a.session.iconnectudp);

            ShareNetWork.session = a.session;
            a.session.ispause = true;
            a.session.numbsendudp105 = 1;
            Thread.Sleep(4500);
            // While paused, the counter stays at 1 for 4.5 seconds.
            Assert.Equal(1, a.session.numbsendudp105);
        }
    }
}
