/*
 * Holds one ranking entry: a position i, a player name, a country code and a 64-bit score, all set
 * by the constructor.
 */
using System;

namespace socketplugin
{
    public class Ranking
    {
        public string name;
        public string countrycode;
        public Int64 score;
        public int i;//xep hang
        public Ranking(int i, string name, string countrycode, Int64 score)
        {
            this.i = i;
            this.name = name;
            this.countrycode = countrycode;
            this.score = score;
        }
    }
}
