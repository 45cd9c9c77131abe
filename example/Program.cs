// The library's one short example: a console client that plays the game's part. It implements the
// listeners, prints each callback, and turns each typed line into one call of the library.
// Start: dotnet run --project example -- [HOST] [PORT] DEVICE
using System;
using System.Globalization;
using System.Linq;

namespace socketplugin {
    /// <summary>
    /// One instance serves as every listener. Main registers it on the messenger for the in-match
    /// callbacks, and passes it to callinitialize, calllogin and calljoinmatch for the connect,
    /// login and match callbacks.
    /// </summary>
    public class Program : connectListener, loginListenner, seachmatchListener, getscoreListener, usingitemsupportenemyListener,
        behitListener, chatListener, gameoverListener, rankingListener, rewardedrankListener, unavailabletableListener {
        /// <summary>
        /// Each upper-case word is one positional argument, read by index in Main. For example,
        /// "join 0 55 2 100 3 4" calls calljoinmatch with mode 0, win rate 55, win streak 2, coins
        /// 100 (a long), weapon 3 and hat 4.
        /// </summary>
        const string usage = "commands: connect | login NAME WEAPON HAT WINRATE WINSTREAK COUNTRY | rename NAME | logout"
            + " | join MODE WINRATE WINSTREAK COINS WEAPON HAT | leave MODE | score SCORE IDSCORE | item ITEM HEALTH"
            + " | hit IDDAMAGE HEALTH | chat TEXT... | timeout CMD MS | pause | resume | disconnect | status | quit";
        /// <summary>
        /// Set by the first doneconnect and cleared by each connect command, so one connect prints
        /// at most one "doneconnect" line.
        /// </summary>
        bool connected;

        public void doneconnect() {
            if (connected) return;
            connected = true;
            Console.WriteLine("doneconnect");
        }

        public void donelogin() {
            Console.WriteLine("donelogin: online in mode 0 " + ShareNetWork.survalmodenumberonline + ", mode 1 " + ShareNetWork.timesmodenumberonline);
        }

        public void doneseachmatch(string country, string name, int weaponid, int hatid, int winrate, int winstreak, double lagtime) {
            Console.WriteLine("doneseachmatch: " + country + " " + name + " weapon " + weaponid + " hat " + hatid + " winrate " + winrate + " winstreak " + winstreak + " lag " + lagtime + " ms");
        }

        public void donegetscore(int score, byte idscore) {
            Console.WriteLine("donegetscore: " + score + " " + idscore);
        }

        public void doneusingitemsupportenemy(byte item, double heath) {
            Console.WriteLine("doneusingitemsupportenemy: " + item + " " + heath);
        }

        public void donebehit(double heath, byte iddamage) {
            Console.WriteLine("donebehit: " + heath + " " + iddamage);
        }

        public void donechat(string text) {
            Console.WriteLine("donechat: " + text);
        }

        public void donewinlose(string deviceid, int s1, int s2) {
            Console.WriteLine("donewinlose: winner " + deviceid + " " + s1 + " to " + s2);
        }

        public void donedraw(int s1, int s2) {
            Console.WriteLine("donedraw: " + s1 + " " + s2);
        }

        public void doneranking() {
            // Slots of historyranking can be null and print as "-", so two filled slots and three
            // empty ones print as "ann VN 30, bob US 10, -, -, -".
            Console.WriteLine("doneranking: history " + string.Join(", ", ShareNetWork.historyranking.Select(r => r == null ? "-" : r.name + " " + r.countrycode + " " + r.score)));
            Console.WriteLine("  your place " + ShareNetWork.yourindexranking);
            foreach (var r in ShareNetWork.liranking) Console.WriteLine("  " + r.i + ". " + r.name + " " + r.countrycode + " " + r.score);
        }

        public void donerewardedrank(byte id) {
            Console.WriteLine("donerewardedrank: " + id);
        }

        public void doneunavailable() {
            Console.WriteLine("doneunavailable");
        }

        public static void Main(string[] args) {
            if (args.Length < 1) {
                Console.WriteLine("usage: example [HOST] [PORT] DEVICE");
                return;
            }
            // Lets double.Parse and the printed doubles use '.' on any machine locale, so "item 2
            // 75.5" reads 75.5.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string device = args[args.Length - 1];
            // Host and port go on the one shared static session before any connect command runs;
            // every later command acts on it.
            var session = ShareNetWork.session;
            session.hostname = args.Length > 1 ? args[0] : "127.0.0.1";
            session.port = args.Length > 2 ? int.Parse(args[1]) : 9999;
            var game = new Program();
            // Only the in-match listeners are registered here; the others go in as the first
            // argument of the center calls below.
            session.itsMessenger.setScoreListener(game);
            session.itsMessenger.setUsingitemEnemyListener(game);
            session.itsMessenger.setbehitListener(game);
            session.itsMessenger.setChatListener(game);
            session.itsMessenger.setGameoverListener(game);
            session.itsMessenger.setRankListener(game);
            session.itsMessenger.setRewardedRankListener(game);
            session.itsMessenger.setUnvaliableListener(game);
            var center = ShareNetWork.center;
            Console.WriteLine(usage);
            string line;
            while ((line = Console.ReadLine()) != null) {
                // Repeated spaces make no empty arguments; a blank line switches on "" and prints
                // the usage.
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try {
                    switch (w.Length > 0 ? w[0] : "") {
                    case "connect":
                        game.connected = false;
                        center.callinitialize(game);
                        break;
                    case "login":
                        // Example: "login ann 1 2 50 3 VN" sends name ann, weapon 1, hat 2, win
                        // rate 50, win streak 3 and country VN for the command-line device.
                        center.calllogin(game, device, w[1], int.Parse(w[2]), int.Parse(w[3]), int.Parse(w[4]), int.Parse(w[5]), w[6]);
                        break;
                    case "rename":
                        center.changename(w[1], device);
                        break;
                    case "logout":
                        center.calllogout(device);
                        break;
                    case "join":
                        // MODE is a byte, so 256 or more throws OverflowException and prints the
                        // usage without calling the library.
                        center.calljoinmatch(game, device, byte.Parse(w[1]), int.Parse(w[2]), int.Parse(w[3]), long.Parse(w[4]), int.Parse(w[5]), int.Parse(w[6]));
                        break;
                    case "leave":
                        center.callleavematch(device, byte.Parse(w[1]));
                        break;
                    case "score":
                        center.callputscore(device, int.Parse(w[1]), byte.Parse(w[2]));
                        break;
                    case "item":
                        center.callusingitem(device, byte.Parse(w[1]), double.Parse(w[2]));
                        break;
                    case "hit":
                        center.callbehit(device, byte.Parse(w[1]), double.Parse(w[2]));
                        break;
                    case "chat":
                        // Cut from the raw line so inner spacing survives: "  chat hi  there"
                        // sends "hi  there", and a bare "chat" sends "".
                        string text = line.TrimStart();
                        center.callchat(device, text.Length > 5 ? text.Substring(5) : "");
                        break;
                    case "timeout":
                        // The tests show the session reaching iconnectudp 4 when no reply to
                        // command CMD comes within MS milliseconds.
                        session.addmessagetimeout(int.Parse(w[1]), double.Parse(w[2]));
                        break;
                    case "pause":
                        session.ispause = true;
                        break;
                    case "resume":
                        session.ispause = false;
                        break;
                    case "disconnect":
                        session.disconnectUDP();
                        break;
                    case "status":
                        Console.WriteLine("status: iconnectudp " + session.iconnectudp + ", online in mode 0 " + ShareNetWork.survalmodenumberonline
                            + ", mode 1 " + ShareNetWork.timesmodenumberonline + ", awaiting ack " + session.lack.Count);
                        break;
                    case "quit":
                        return;
                    default:
                        Console.WriteLine(usage);
                        break;
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException) {
                    Console.WriteLine(usage);
                }
            }
        }
    }
}
