/*
 * Holds static state shared across the plugin: one Session created when the type loads, whose
 * constructor starts its timer, plus a message center, ranking lists, mode counts, the player and
 * a login flag. TimerSession reads session.ispause and player.userid from here.
 */
using System.Collections.Generic;

namespace socketplugin
{
    public static class ShareNetWork
    {
        public static Session session = new Session("203.0.113.10", 9999);//session khoi tao ket noi udp
        public static CennterMessage center = new CennterMessage();
        public static List<Ranking> liranking = new List<Ranking>();
        //so luong nguoi choi trong mode
        public static int survalmodenumberonline = 0;
        public static int timesmodenumberonline = 0;
        public static int yourindexranking;
        public static Ranking[] historyranking = new Ranking[5];

        public static Player player = new Player();
        public static bool isLogin = false;

    }
}
