/*
 * Runs each center call end to end against the GameServer that the net base class starts on a free
 * loopback port for every test. A test logs players in through the login helper, then points
 * ShareNetWork.session at one player with on() before each call. It then takes that player's
 * recorded callback lines with wait, which removes each line it returns. Tests run one at a time
 * because the session and the ranking fields are static.
 */
using System.Linq;
using Xunit;

namespace socketplugin {
    /// <summary>
    /// Each job through ShareNetWork.center, as a game calls it, against the game-server stand-in.
    /// </summary>
    public class jobs : net {
        [Fact]
        public void connect_and_login_report_the_online_counts() {
            // Bob waits in mode 1 before Ann logs in, so Ann's donelogin sees 0 players in mode 0
            // and 1 in mode 1.
            var b = login("devB", "bob", "US");
            join(b, 1);
            var a = player("devA");
            on(a).calllogin(a, "devA", "ann", 1, 2, 50, 3, "VN");
            Assert.Equal("login 0 1", a.wait("login"));
            Assert.NotNull(a.wait("connect"));
        }

        [Fact]
        public void a_match_gives_each_player_the_other_country_first() {
            var a = login("devA", "ann", "VN");
            var b = login("devB", "bob", "US");
            join(a, 0);
            // Bob sends win rate 40, win streak 1, weapon 5 and hat 6. Ann sees them after country
            // and name, as "US bob 5 6 40 1".
            on(b).calljoinmatch(b, "devB", 0, 40, 1, 50, 5, 6);
            Assert.Equal("match US bob 5 6 40 1", a.wait("match"));
            Assert.Equal("match VN ann 3 4 55 2", b.wait("match"));
            // lag starts at -1, so this passes only once doneseachmatch has stored a lag time.
            Assert.True(a.lag >= 0);
            // Both players are waiting in mode 0, so the counts read 2 and 0.
            Assert.True(until(() => ShareNetWork.survalmodenumberonline == 2 && ShareNetWork.timesmodenumberonline == 0));
        }

        [Fact]
        public void a_mode_the_server_lacks_is_an_unavailable_table() {
            var a = login("devA", "ann", "VN");
            // Mode 7 is above the 0 and 1 that GameServer accepts, so it answers with command 54,
            // which reaches doneunavailable.
            on(a).calljoinmatch(a, "devA", 7, 55, 2, 100, 3, 4);
            Assert.NotNull(a.wait("unavailable"));
        }

        [Fact]
        public void score_item_hit_and_chat_reach_the_opponent() {
            var a = login("devA", "ann", "VN");
            var b = login("devB", "bob", "US");
            match(a, b);
            on(a).callputscore("devA", 10, 1);
            Assert.Equal("score 10 1", b.wait("score"));
            on(a).callusingitem("devA", 2, 75.5);
            Assert.Equal("item 2 75.5", b.wait("item"));
            // callbehit takes the damage id before the health, but donebehit gives health first,
            // hence "hit 60.25 3".
            on(b).callbehit("devB", 3, 60.25);
            Assert.Equal("hit 60.25 3", a.wait("hit"));
            on(b).callchat("devB", "hi");
            Assert.Equal("chat hi", a.wait("chat"));
            // Long enough to go compressed both ways, and to span several packets.
            string text = string.Concat(Enumerable.Repeat("good game, well played ", 20));
            on(b).callchat("devB", text);
            Assert.Equal("chat " + text, a.wait("chat"));
        }

        [Fact]
        public void leaving_a_match_ends_it_with_a_win_or_a_draw() {
            var a = login("devA", "ann", "VN");
            var b = login("devB", "bob", "US");
            match(a, b);
            // Ann has 10 and Bob 0 when Bob leaves. Both hear that devA won 10 to 0, and Ann,
            // first by total, is rewarded place 1.
            on(a).callputscore("devA", 10, 1);
            Assert.NotNull(b.wait("score"));
            on(b).callleavematch("devB", 0);
            Assert.Equal("win devA 10 0", a.wait("win"));
            Assert.Equal("win devA 10 0", b.wait("win"));
            Assert.Equal("rewarded 1", a.wait("rewarded"));
            Assert.NotNull(a.wait("ranking"));
            Assert.NotNull(b.wait("ranking"));

            match(a, b);
            on(a).callputscore("devA", 5, 1);
            on(b).callputscore("devB", 5, 2);
            Assert.NotNull(a.wait("score"));
            Assert.NotNull(b.wait("score"));
            on(a).callleavematch("devA", 0);
            Assert.Equal("draw 5 5", a.wait("draw"));
            Assert.Equal("draw 5 5", b.wait("draw"));
            Assert.NotNull(a.wait("ranking"));
            // The first reward was already taken by wait, so any "rewarded" line left here would
            // have come from the draw.
            Assert.Equal(0, a.count("rewarded") + b.count("rewarded"));
        }

        [Fact]
        public void ranking_lists_players_by_total_and_keeps_an_empty_slot() {
            // A fresh five-slot array keeps other tests' entries out. Slot 4 is preset to show
            // that a slot the server sends as empty keeps its old entry.
            ShareNetWork.historyranking = new Ranking[5];
            var kept = ShareNetWork.historyranking[4] = new Ranking(4, "old", "FR", 1);
            var a = login("devA", "ann", "VN");
            var b = login("devB", "bob", "US");
            match(a, b);
            on(a).callputscore("devA", 30, 1);
            on(b).callputscore("devB", 10, 1);
            Assert.NotNull(b.wait("score"));
            Assert.NotNull(a.wait("score"));
            on(b).callleavematch("devB", 0);
            Assert.NotNull(a.wait("ranking"));
            Assert.NotNull(b.wait("ranking"));
            // Cat logs in last with total 0, behind Ann's 30 and Bob's 10, so her place is 3.
            login("devC", "cat", "JP");
            Assert.Equal(3, ShareNetWork.yourindexranking);
            Assert.Equal(new[] { "1 ann VN 30", "2 bob US 10", "3 cat JP 0" },
                ShareNetWork.liranking.Select(r => r.i + " " + r.name + " " + r.countrycode + " " + r.score));
            Assert.Equal(new[] { "ann", "bob", "cat" }, ShareNetWork.historyranking.Take(3).Select(r => r.name));
            Assert.Null(ShareNetWork.historyranking[3]);
            Assert.Same(kept, ShareNetWork.historyranking[4]);
        }

        [Fact]
        public void a_new_name_shows_in_the_next_ranking() {
            var a = login("devA", "ann", "VN");
            on(a).changename("anna", "devA");
            // An empty lack means the rename was acknowledged, so it reached the server before
            // Bob's login asks for the ranking.
            Assert.True(until(() => a.session.lack.Count == 0));
            login("devB", "bob", "US");
            Assert.Equal(new[] { "anna", "bob" }, ShareNetWork.liranking.Select(r => r.name));
        }

        [Fact]
        public void logout_leaves_the_match_and_the_ranking() {
            var a = login("devA", "ann", "VN");
            var b = login("devB", "bob", "US");
            match(a, b);
            on(a).calllogout("devA");
            // Ann's logout ends the match with no scores, so Bob gets a draw at 0 to 0. The names
            // are sorted because both remaining totals are 0.
            Assert.Equal("draw 0 0", b.wait("draw"));
            login("devC", "cat", "JP");
            Assert.Equal(new[] { "bob", "cat" }, ShareNetWork.liranking.Select(r => r.name).OrderBy(n => n));
        }
    }
}
