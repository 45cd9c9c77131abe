/*
 * Records a message id together with its send time and timeout, as doubles.
 */
namespace socketplugin {
    public class messagetimeout {
        public double timesent;
        public double timeout;
        public int idmessage;

        public messagetimeout(int id, double time, double tout) {
            idmessage = id;
            timesent = time;
            timeout = tout;
        }
    }
}
