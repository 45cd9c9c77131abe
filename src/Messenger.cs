/*
 * Turns received messages into callbacks and shared state. processMessage picks a handler by
 * command byte. Each handler reads its fields from the message buffer through myIO, in the order
 * the sender wrote them. Some handlers store values in static ShareNetWork fields and others call
 * a listener. Listeners are registered through the setters before the matching reply arrives; an
 * unset listener just skips the callback.
 */
namespace socketplugin {
    public class Messenger {
        private loginListenner login;
        private seachmatchListener seach;
        private getscoreListener score;
        private usingitemsupportenemyListener usingitem;
        private behitListener behit;
        private chatListener chat;
        private gameoverListener gameover;
        private rankingListener ranking;
        private rewardedrankListener rewarded;
        private unavailabletableListener unavailable;

        public Messenger() {
        }

        public void setloginListenner(loginListenner l) {
            login = l;
        }

        public void setSeachMatchListener(seachmatchListener s) {
            seach = s;
        }

        public void setScoreListener(getscoreListener g) {
            score = g;
        }

        public void setUsingitemEnemyListener(usingitemsupportenemyListener u) {
            usingitem = u;
        }

        public void setbehitListener(behitListener b) {
            behit = b;
        }

        public void setChatListener(chatListener c) {
            chat = c;
        }

        public void setGameoverListener(gameoverListener g) {
            gameover = g;
        }

        public void setRankListener(rankingListener r) {
            ranking = r;
        }

        public void setRewardedRankListener(rewardedrankListener r) {
            rewarded = r;
        }

        public void setUnvaliableListener(unavailabletableListener u) {
            unavailable = u;
        }

        /// <summary>
        /// Command numbers are per direction: incoming 2 is the ranking list, while outgoing 2 from
        /// CennterMessage is logout.
        /// </summary>
        public void processMessage(Message message) {
            // A handler that reads past the end of the buffer throws, and the catch swallows it.
            // That message is dropped and any fields already stored stay changed.
            try {
                switch (message.getCmd()) {
                case 2:
                    processmessage_ranking(message);
                    break;
                case 3:
                    processmessage_onlinenumber(message);
                    break;
                case 4:
                    processmessage_rewardedranking(message);
                    break;
                case 5:
                    processmessage_updateonlinenumber(message);
                    break;
                case 10:
                    processmessage_joinmatch(message);
                    break;
                case 50:
                    processMessage_getpointenemy(message);
                    break;
                case 51:
                    processMessage_usingitemenemy(message);
                    break;
                case 52:
                    processMessage_behit(message);
                    break;
                case 53:
                    processMessage_chat(message);
                    break;
                case 54:
                    processMessage_unavailabletable(message);
                    break;
                case 60:
                    processMessage_gameover(message);
                    break;
                // These commands are recognised but ignored. Any number not listed falls through
                // the switch the same way.
                case 6:
                case 7:
                case 8:
                case 9:
                case 55:
                case 56:
                case 57:
                case 58:
                case 59:
                    break;
                }
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// Reads the same two counts as command 3 but signals no listener.
        /// </summary>
        private void processmessage_updateonlinenumber(Message message) {
            ShareNetWork.survalmodenumberonline = myIO.readInt(message);
            ShareNetWork.timesmodenumberonline = myIO.readInt(message);
        }

        private void processMessage_unavailabletable(Message message) {
            if (unavailable != null) {
                unavailable.doneunavailable();
            }
        }

        private void processmessage_rewardedranking(Message message) {
            byte rankid = myIO.readByte(message);
            if (rewarded != null){
                rewarded.donerewardedrank(rankid);
            }
        }

        /// <summary>
        /// A first byte of 0 means a draw followed by two ints. Any other value means a string
        /// followed by two ints. C# evaluates arguments left to right, so the reads happen in
        /// parameter order.
        /// </summary>
        private void processMessage_gameover(Message message) {
            if (gameover != null) {
                if (myIO.readByte(message) == 0) {
                    gameover.donedraw(myIO.readInt(message), myIO.readInt(message));
                }
                else {
                    gameover.donewinlose(myIO.readString(message), myIO.readInt(message), myIO.readInt(message));
                }
            }
        }

        private void processMessage_chat(Message message) {
            string text = myIO.readString(message);
            if (chat != null) {
                chat.donechat(text);
            }
        }

        private void processMessage_behit(Message message) {
            double health = myIO.readDouble(message);
            byte id = myIO.readByte(message);
            if (behit != null) {
                behit.donebehit(health, id);
            }
        }

        private void processMessage_usingitemenemy(Message message) {
            byte item = myIO.readByte(message);
            double health = myIO.readDouble(message);
            if (usingitem != null) {
                usingitem.doneusingitemsupportenemy(item, health);
            }
        }

        /// <summary>
        /// Arguments are evaluated left to right, so the int is read before the byte, which matches
        /// callputscore's layout.
        /// </summary>
        private void processMessage_getpointenemy(Message message) {
            if (score != null) {
                score.donegetscore(myIO.readInt(message), myIO.readByte(message));
            }
        }

        /// <summary>
        /// Command 3 is the login reply: it stores both online counts and then reports that login
        /// has finished.
        /// </summary>
        private void processmessage_onlinenumber(Message message) {
            ShareNetWork.survalmodenumberonline = myIO.readInt(message);
            ShareNetWork.timesmodenumberonline = myIO.readInt(message);
            if (login != null) {
                login.donelogin();
            }
        }

        /// <summary>
        /// The layout is five fixed slots, each with a flag byte, then the caller's index, a count
        /// and that many entries.
        /// </summary>
        private void processmessage_ranking(Message message) {
            for (int i = 0; i < 5; i++) {
                // Only a flag of 1 is followed by name, string and long. Slots with any other flag
                // keep their earlier Ranking, unlike liranking, which is rebuilt in full.
                if (myIO.readByte(message) == 1) {
                    ShareNetWork.historyranking[i] = new Ranking(i, myIO.readString(message), myIO.readString(message), myIO.readLong(message));
                }
            }

            ShareNetWork.yourindexranking = myIO.readInt(message);
            int amount = myIO.readInt(message);
            // Cleared before the refill, so a count of 0 leaves the list empty.
            ShareNetWork.liranking.Clear();
            for (int i = 0; i < amount; i++) {
                ShareNetWork.liranking.Add(new Ranking(myIO.readInt(message), myIO.readString(message), myIO.readString(message), myIO.readLong(message)));
            }
            if (ranking != null) {
                ranking.doneranking();
            }
        }

        public void processmessage_joinmatch(Message message) {
            string name = myIO.readString(message);
            string country_code = myIO.readString(message);
            int weaponID = myIO.readInt(message);
            int hatID = myIO.readInt(message);
            int winrate = myIO.readInt(message);
            int winstreak = myIO.readInt(message);

            // The local milliseconds since sync minus the server milliseconds since sync. For
            // example, if 5000 ms passed locally but the message timestamp is 4800 ms past the
            // server reference, the delay is 200 ms.
            double delay = ((System.DateTime.Now - new System.DateTime(1990, 10, 20, 0, 0, 0)).TotalMilliseconds - ShareNetWork.session.systemtime) - (message.timestamp - ShareNetWork.session.timeserver);
            // A negative result means the message looks early against the local clock, so the
            // delay is clamped to 0.
            if (delay < 0) {
                delay = 0;
            }

            if (seach != null) {
                seach.doneseachmatch(country_code, name, weaponID, hatID, winrate, winstreak, delay);
            }
        }
    }
}
