using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// ShareNetWork.session is static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace socketplugin {
    /// <summary>
    /// Plays the game's part in the tests: every callback is kept as a line of text.
    /// </summary>
    public class game : connectListener, loginListenner, seachmatchListener, getscoreListener, usingitemsupportenemyListener,
        behitListener, chatListener, gameoverListener, rankingListener, rewardedrankListener, unavailabletableListener {
        public Session session;
        public string device;
        public double lag = -1;
        List<string> log = new List<string>();

        void add(params object[] v) {
            lock (log) log.Add(string.Join(" ", v.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture))));
        }

        public void doneconnect() { add("connect"); }
        public void donelogin() { add("login", ShareNetWork.survalmodenumberonline, ShareNetWork.timesmodenumberonline); }
        public void doneseachmatch(string country, string name, int weaponid, int hatid, int winrate, int winstreak, double lagtime) {
            lag = lagtime;
            add("match", country, name, weaponid, hatid, winrate, winstreak);
        }
        public void donegetscore(int score, byte idscore) { add("score", score, idscore); }
        public void doneusingitemsupportenemy(byte item, double heath) { add("item", item, heath); }
        public void donebehit(double heath, byte iddamage) { add("hit", heath, iddamage); }
        public void donechat(string text) { add("chat", text); }
        public void donewinlose(string deviceid, int s1, int s2) { add("win", deviceid, s1, s2); }
        public void donedraw(int s1, int s2) { add("draw", s1, s2); }
        public void doneranking() { add("ranking"); }
        public void donerewardedrank(byte id) { add("rewarded", id); }
        public void doneunavailable() { add("unavailable"); }

        /// <summary>
        /// Takes the first callback line that starts with the text, waiting up to five seconds.
        /// </summary>
        public string wait(string start) {
            string line = null;
            net.until(() => {
                lock (log) {
                    line = log.FirstOrDefault(l => l.StartsWith(start));
                    return line != null && log.Remove(line);
                }
            });
            return line;
        }

        public int count(string start) {
            lock (log) return log.Count(l => l.StartsWith(start));
        }
    }

    /// <summary>
    /// Each test gets its own game-server stand-in on a free loopback port.
    /// </summary>
    public class net : IDisposable {
        protected GameServer server = new GameServer(0);
        List<Session> sessions = new List<Session>();

        static net() {
            // Every connect parks a pool thread on Session's receiveDone for good.
            ThreadPool.SetMinThreads(100, 100);
        }

        public net() {
            server.start();
        }

        public void Dispose() {
            foreach (var s in sessions) s.disconnectUDP();
            server.stop();
        }

        public static bool until(Func<bool> done, int ms = 5000) {
            var clock = Stopwatch.StartNew();
            while (!done()) {
                if (clock.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// The next library call is made as this player, the way a game with this session makes it.
        /// </summary>
        protected CennterMessage on(game g) {
            ShareNetWork.session = g.session;
            return ShareNetWork.center;
        }

        /// <summary>
        /// A new Session set up as a game sets it up, connected to the port given; early is called
        /// on it just before the connect.
        /// </summary>
        protected game player(string device = "dev", int port = 0, Action early = null) {
            var g = new game { device = device };
            g.session = ShareNetWork.session = new Session("127.0.0.1", port > 0 ? port : server.port);
            sessions.Add(g.session);
            var m = g.session.itsMessenger;
            m.setScoreListener(g);
            m.setUsingitemEnemyListener(g);
            m.setbehitListener(g);
            m.setChatListener(g);
            m.setGameoverListener(g);
            m.setRankListener(g);
            m.setRewardedRankListener(g);
            m.setUnvaliableListener(g);
            if (early != null) early();
            ShareNetWork.center.callinitialize(g);
            Assert.True(until(() => g.session.iconnectudp == 3));
            return g;
        }

        protected game login(string device, string name, string country) {
            var g = player(device);
            on(g).calllogin(g, device, name, 1, 2, 50, 3, country);
            Assert.NotNull(g.wait("login"));
            Assert.NotNull(g.wait("ranking"));
            return g;
        }

        protected void join(game g, byte mode) {
            on(g).calljoinmatch(g, g.device, mode, 55, 2, 100, 3, 4);
            Assert.True(until(() => g.session.lack.Count == 0));
        }

        protected void match(game a, game b) {
            join(a, 0);
            join(b, 0);
            Assert.NotNull(a.wait("match"));
            Assert.NotNull(b.wait("match"));
        }

        /// <summary>
        /// A session connected to a bare loopback socket that the test answers by hand.
        /// </summary>
        protected game bare(out UdpClient udp, Action early = null) {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return player("dev", ((IPEndPoint)udp.Client.LocalEndPoint).Port, early);
        }

        protected static void send(UdpClient udp, game g, IEnumerable<byte[]> datagrams) {
            foreach (var d in datagrams) udp.Send(d, d.Length, (IPEndPoint)g.session.UDPSocket.LocalEndPoint);
        }

        /// <summary>
        /// The next datagram whose frame starts with cmd, or null when none comes in time.
        /// </summary>
        protected static byte[] datagram(UdpClient udp, byte cmd, int ms = 3000) {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < ms) {
                udp.Client.ReceiveTimeout = Math.Max(1, ms - (int)clock.ElapsedMilliseconds);
                IPEndPoint from = null;
                try {
                    byte[] d = udp.Receive(ref from);
                    if (d[4] == 1 && d[7] == cmd) return d;
                }
                catch (SocketException) {
                }
            }
            return null;
        }
    }
}
