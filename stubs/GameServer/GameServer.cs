// A plain stand-in for the game's server, which this repo does not have. It speaks the library's
// wire format over UDP on 127.0.0.1 and keeps players, waiting seats and matches in a few
// dictionaries; it prints one line for each message it takes in and each it sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace socketplugin {
    public class GameServer {
        class player {
            public string device, name, country;
            public int weapon, hat, winrate, winstreak, matchscore, mode = -1;
            public long total;
            public IPEndPoint endpoint;
            public player opponent;
        }

        // The fields of each client command, in the order CennterMessage and TimerSession write them.
        static readonly Dictionary<byte, string> formats = new Dictionary<byte, string> {
            { 1, "ssiiiis" }, { 2, "s" }, { 10, "siilbii" }, { 11, "sb" }, { 12, "ss" }, { 50, "sib" },
            { 51, "sbd" }, { 52, "sdb" }, { 53, "ss" }, { 97, "i" }, { 105, "di" } };
        static int idpacket = 0;
        int idack = 0;
        UdpClient udp;
        Dictionary<string, player> players = new Dictionary<string, player>();
        Dictionary<int, player> waiting = new Dictionary<int, player>();
        Dictionary<string, byte[][]> parts = new Dictionary<string, byte[][]>();
        Dictionary<string, HashSet<int>> seen = new Dictionary<string, HashSet<int>>();

        public GameServer(int port) {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }

        public int port {
            get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; }
        }

        public static void Main(string[] args) {
            var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 9999);
            Console.WriteLine("game server stand-in on 127.0.0.1:" + server.port);
            server.run();
        }

        public void start() {
            new Thread(run) { IsBackground = true }.Start();
        }

        public void stop() {
            udp.Close();
        }

        void run() {
            while (true) {
                IPEndPoint from = null;
                byte[] d;
                try {
                    d = udp.Receive(ref from);
                }
                catch (Exception) {
                    return;
                }
                try {
                    if (d.Length != 51) continue;
                    string key = from + "/" + myIO.bytes2Int(d);
                    byte[][] p;
                    if (!parts.TryGetValue(key, out p)) parts[key] = p = new byte[d[5]][];
                    p[d[4] - 1] = d.Skip(7).Take(d[6]).ToArray();
                    if (p.Any(x => x == null)) continue;
                    parts.Remove(key);
                    handle(from, p.SelectMany(x => x).ToArray());
                }
                catch (Exception e) {
                    Console.WriteLine(from + " dropped: " + e.Message);
                }
            }
        }

        static int intat(byte[] b, int offset) {
            return myIO.bytes2Int(b.Skip(offset).Take(4).ToArray());
        }

        // Client frame: cmd, compression flag, ack id, body length, body, idsecret.
        void handle(IPEndPoint from, byte[] frame) {
            byte cmd = frame[0];
            int ack = intat(frame, 2);
            byte[] body = frame.Skip(10).Take(intat(frame, 6)).ToArray();
            var message = new Message(cmd, frame[1] == 1 ? QuickLZ.decompress(body) : body, ack, 0, 0, false, 0);
            var f = new List<object>();
            foreach (char c in formats.ContainsKey(cmd) ? formats[cmd] : "") {
                if (c == 's') f.Add(myIO.readString(message));
                else if (c == 'i') f.Add(myIO.readInt(message));
                else if (c == 'l') f.Add(myIO.readLong(message));
                else if (c == 'b') f.Add(myIO.readByte(message));
                else f.Add(myIO.readDouble(message));
            }
            Console.WriteLine(from + " -> " + cmd + " ack " + ack + ": " + string.Join(" ", f));
            if (ack >= 0) {
                send(from, 97, ack);
                HashSet<int> ids;
                if (!seen.TryGetValue(from.ToString(), out ids)) seen[from.ToString()] = ids = new HashSet<int>();
                if (!ids.Add(ack)) return;
            }
            if (cmd == 105) send(from, 127);
            if (cmd == 1) {
                player n;
                if (!players.TryGetValue((string)f[0], out n)) players[(string)f[0]] = n = new player { device = (string)f[0] };
                n.name = (string)f[1]; n.weapon = (int)f[2]; n.hat = (int)f[3]; n.winrate = (int)f[4]; n.winstreak = (int)f[5]; n.country = (string)f[6];
                n.endpoint = from;
                send(from, 3, count(0), count(1));
                send(from, 2, ranking(n));
                return;
            }
            player p;
            if (!formats.ContainsKey(cmd) || cmd == 97 || cmd == 105 || !players.TryGetValue((string)f[0], out p)) {
                if (cmd == 10) send(from, 54);
                return;
            }
            p.endpoint = from;
            if (cmd == 12) p.name = (string)f[1];
            else if (cmd == 2) {
                leave(p);
                players.Remove(p.device);
            }
            else if (cmd == 10) join(p, f);
            else if (cmd == 11) leave(p);
            else if (p.opponent != null) {
                if (cmd == 50) {
                    p.matchscore += (int)f[1];
                    p.total += (int)f[1];
                }
                send(p.opponent.endpoint, cmd, f.Skip(1).ToArray());
            }
        }

        int count(int mode) {
            return players.Values.Count(x => x.mode == mode);
        }

        void join(player p, List<object> f) {
            byte mode = (byte)f[4];
            if (mode > 1) {
                send(p.endpoint, 54);
                return;
            }
            p.winrate = (int)f[1]; p.winstreak = (int)f[2]; p.weapon = (int)f[5]; p.hat = (int)f[6];
            p.mode = mode;
            p.matchscore = 0;
            player o;
            if (waiting.TryGetValue(mode, out o) && o != p) {
                waiting.Remove(mode);
                p.opponent = o;
                o.opponent = p;
                send(p.endpoint, 10, o.name, o.country, o.weapon, o.hat, o.winrate, o.winstreak);
                send(o.endpoint, 10, p.name, p.country, p.weapon, p.hat, p.winrate, p.winstreak);
            }
            else waiting[mode] = p;
            counts();
        }

        void leave(player p) {
            if (p.mode < 0) return;
            player o = p.opponent;
            if (o == null) waiting.Remove(p.mode);
            p.mode = -1;
            p.opponent = null;
            if (o != null) {
                o.mode = -1;
                o.opponent = null;
                if (p.matchscore == o.matchscore) {
                    send(p.endpoint, 60, (byte)0, p.matchscore, o.matchscore);
                    send(o.endpoint, 60, (byte)0, o.matchscore, p.matchscore);
                }
                else {
                    player win = p.matchscore > o.matchscore ? p : o, lose = win == p ? o : p;
                    send(p.endpoint, 60, (byte)1, win.device, win.matchscore, lose.matchscore);
                    send(o.endpoint, 60, (byte)1, win.device, win.matchscore, lose.matchscore);
                    send(win.endpoint, 4, (byte)(order().IndexOf(win) + 1));
                }
                send(p.endpoint, 2, ranking(p));
                send(o.endpoint, 2, ranking(o));
            }
            counts();
        }

        void counts() {
            foreach (var q in players.Values) send(q.endpoint, 5, count(0), count(1));
        }

        List<player> order() {
            return players.Values.OrderByDescending(x => x.total).ToList();
        }

        // Five history slots, the receiver's place, then every known player by total.
        object[] ranking(player p) {
            var all = order();
            var v = new List<object>();
            for (int i = 0; i < 5; i++) {
                if (i < all.Count) v.AddRange(new object[] { (byte)1, all[i].name, all[i].country, all[i].total });
                else v.Add((byte)0);
            }
            v.Add(all.IndexOf(p) + 1);
            v.Add(all.Count);
            for (int i = 0; i < all.Count; i++) v.AddRange(new object[] { i + 1, all[i].name, all[i].country, all[i].total });
            return v.ToArray();
        }

        void send(IPEndPoint to, byte cmd, params object[] values) {
            int ack = cmd == 97 || cmd == 127 ? -1 : idack++;
            Console.WriteLine(to + " <- " + cmd + " ack " + ack + ": " + string.Join(" ", values));
            foreach (var d in datagrams(cmd, ack, values)) udp.Send(d, d.Length, to);
        }

        // The 51-byte datagrams of one server frame: cmd, timestamp, compression flag, ack id,
        // body length, body; the body is compressed as the client does, when that is not longer.
        public static List<byte[]> datagrams(byte cmd, int ack, params object[] values) {
            var m = new Message(cmd);
            foreach (var v in values) {
                if (v is string) myIO.writeString((string)v, m);
                else if (v is int) myIO.writeInt((int)v, m);
                else if (v is long) myIO.writeLong((long)v, m);
                else if (v is byte) myIO.writeByte((byte)v, m);
                else myIO.writeDouble((double)v, m);
            }
            byte[] body = m.getBuffer().getData().Take(m.getBuffer().getLength()).ToArray();
            byte[] packed = QuickLZ.compress(body, 3);
            bool quicklz = packed.Length <= body.Length;
            if (quicklz) body = packed;
            var frame = new Message(cmd);
            myIO.writeByte(cmd, frame);
            myIO.writeLong(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), frame);
            myIO.writeBoolean(quicklz, frame);
            myIO.writeInt(ack, frame);
            myIO.writeInt(body.Length, frame);
            frame.getBuffer().ensureAvail(body.Length);
            frame.getBuffer().writeBytes(body, 0, body.Length);
            byte[] b = frame.getBuffer().getData();
            int id = Interlocked.Increment(ref idpacket), count = (b.Length + 43) / 44;
            var list = new List<byte[]>();
            for (int i = 0; i < count; i++) {
                var d = new byte[51];
                Buffer.BlockCopy(myIO.int2Bytes(id), 0, d, 0, 4);
                d[4] = (byte)(i + 1);
                d[5] = (byte)count;
                d[6] = (byte)Math.Min(44, b.Length - i * 44);
                Buffer.BlockCopy(b, i * 44, d, 7, d[6]);
                list.Add(d);
            }
            return list;
        }
    }
}
