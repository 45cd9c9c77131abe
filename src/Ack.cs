/*
 * Pairs an outgoing Message with its id and a time; time and timemain start out equal.
 */
using System;

namespace socketplugin {
    public class Ack {
        public DateTime time;
        public DateTime timemain;
        public int ID;
        public Message message;

        public Ack(Message message, DateTime time, int id) {
            this.message = message;
            this.time = timemain = time;
            ID = id;
        }
    }
}
